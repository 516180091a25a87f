/*
 * Marks furniture as designated and shows a disc on it while it is both designated and visible.
 * Start creates the disc hidden, as a child of the parent's transform, and registers the module
 * with FurnitureFactory. OnDestroy unregisters it. Only the designated flag is saved, so the disc
 * appears again only after SetDesignatableVisible is called.
 */
using UnityEngine;

[System.Serializable]
public class DesignatableModule : Module
{
	public string designationName;
	private Designation designation;
	public bool isDesignated { get; private set; }
	private GameObject designationDisc;

	public Designation GetDesignation()
	{
		// The value is parsed lazily from designationName while the field still holds None. A name
		// that itself parses to None is therefore parsed again on every call.
		if (designation == Designation.None)
		{
			designation = (Designation)System.Enum.Parse(typeof(Designation), designationName, true);
		}

		return designation;
	}

	public override void Start()
	{
		designationDisc = Object.Instantiate(Resources.Load<GameObject>("misc/designationDisc"), parent.GetTransform());
		// Places the disc 0.05 units above the parent's origin.
		designationDisc.transform.localPosition = new Vector3(0, 0.05f, 0);
		designationDisc.SetActive(false);
		FurnitureFactory.RegisterDesignatable(this);
	}

	public override void OnDestroy()
	{
		FurnitureFactory.UnregisterDesignatable(this);
	}

	public void SetIsDesignated(bool isDesignated)
	{
		this.isDesignated = isDesignated;
	}

	public void SetDesignatableVisible(bool visible)
	{
		// Changing the designation through SetIsDesignated does not refresh the disc; the new
		// state shows on the next call here.
		designationDisc.SetActive(isDesignated && visible);
	}

	#region ModuleSerializable
	
	public override Module.Serializable GetModuleSerializable()
	{
		return new Serializable
		{
			name = name,
			isDesignated = isDesignated
		};
	}

	public override void InitWithModuleSerializable(Module.Serializable serial)
	{
		if (!(serial is Serializable))
		{
			return;
		}
		Serializable serializable = (Serializable)serial;
		SetIsDesignated(serializable.isDesignated);
	}

	[System.Serializable]
	private class Serializable : Module.Serializable
	{
		public bool isDesignated;
	}
	
	#endregion
}
