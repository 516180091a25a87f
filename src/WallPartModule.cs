using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

[Serializable]
public class WallPartModule : Module
{
	public Wall wall { get; private set; }

	/** suffix for model name in Resources/Furniture, in case the model changes from a wall to a door or window,
	 * which will make following parts have a suffix, too
	 */
	public string wallModelSuffix = "";

	/** wall parts that don't have this flag can exist independently from the walls (e.g. a window for view purposes) */
	public bool buildWithWall;

	/** Whether this doesn't completely block people from walking by it. */
	public bool isDoor;
	/** "Start" and "End" object for which the nav mesh off mesh link is. */
	private GameObject startObject, endObject;
	/** Nav mesh "link" to allow pathfinding through doors using an off mesh link */
	private OffMeshLink offMeshLink;


	public bool IsDoorOrWindow()
	{
		return wallModelSuffix != null && wallModelSuffix != "";
	}

	public void SetWall(Wall wall)
	{
		if(wall == this.wall)
			return;

		if(this.wall != null)
			this.wall.RemoveWallPart(parent);

		this.wall = wall;
		if(wall != null)
			wall.AddWallPart(parent);

	}


	/// <summary>
	/// Door links need the wall already set, since its thickness places the link ends 0.45 beyond
	/// each face.
	/// </summary>
	public override void Start()
	{
		if(isDoor)
		{
			float wallThickness = wall.GetDescription().GetWallThickness();
			startObject = new GameObject();
			startObject.transform.parent = parent.GetTransform();
			startObject.transform.localPosition = new Vector3(0, 0, 0.45f + wallThickness / 2);

			endObject = new GameObject();
			endObject.transform.parent = parent.GetTransform();
			endObject.transform.localPosition = new Vector3(0, 0, -0.45f - wallThickness / 2);

			offMeshLink = parent.GetGameObject().AddComponent<OffMeshLink>();
			offMeshLink.startTransform = startObject.transform;
			offMeshLink.endTransform = endObject.transform;
			offMeshLink.costOverride = 1.0f;
			offMeshLink.area = (int)NavMeshArea.Furniture;
			offMeshLink.autoUpdatePositions = true;

			UpdateOffMeshLink();
		}
	}

	public override void Update(float updateDeltaTime)
	{
		base.Update(updateDeltaTime);
	}

	public override void SetIsBuilt(bool isBuilt)
	{
		UpdateOffMeshLink();
	}

	/* Gets called when its parent gets (un)built or (de)placed */
	private void UpdateOffMeshLink()
	{
		if(offMeshLink != null)
		{
			// An OffMeshLink can't be dynamically deactivated, but it needs to be, so that the door can be built.
			offMeshLink.enabled = false;
			// Only if not being built can it be enabled again to allow pathfinding when the door exists.
			offMeshLink.enabled = parent.IsPlaced() && parent.IsBuilt();
		}
	}

	public void CheckBuildWithWall()
	{
		if(wall == null)
			return;
		if(!buildWithWall)
			return;

		parent.SetIsBuilt(wall.IsBuilt());
	}


	public override void OnDestroy()
	{
		if(wall != null)
			wall.RemoveWallPart(parent);

		GameObject.Destroy(startObject);
		GameObject.Destroy(endObject);
	}


	public override Module.Serializable GetModuleSerializable()
	{
		Serializable s = new Serializable();

		s.name = this.name;
		// 0 stands for no wall in saves; loading treats it as no wall.
		s.wallID = this.wall == null ? 0 : this.wall.GetID();

		return s;
	}

	public override void InitReferencesFromSerializable(Module.Serializable serial,
		Dictionary<long, Referenceable> references)
	{
		if(!(serial is Serializable))
			return;
		Serializable m = (Serializable)serial;

		this.SetWall(m.wallID == 0 ? null : (Wall)references[m.wallID]);
	}

	[Serializable]
	public class Serializable : Module.Serializable
	{
		public long wallID;
	}
}
