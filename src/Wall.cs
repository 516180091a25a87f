using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Grid wall segment between two cells, shown as a ghost or a finished model, with a nav mesh
/// source box and an off-mesh link for crossing it. Its position-dependent updates are queued
/// through the wall updater rather than done here.
/// </summary>
public class Wall : MonoBehaviour, Referenceable, InteractableHolder
{
    /// <summary>
    /// Stays -1 until Init or Start assigns one, so an ID passed to Init survives the later Start.
    /// </summary>
    private long ID = -1;
    public GridPoint gridPoint;
    public bool xDirection;
    public string buildName {get; private set;} //serialize using the name in the description
    public float health {get; private set;}
    public Room leftRoom {get; private set;} // rooms on the left and the right
    public Room rightRoom {get; private set;} // must be a room or null
    private bool isBuilt;
    private Vector3 position;
    private List<Furniture> wallParts = new List<Furniture>();
    private WallInteractable interactable;

    private string currentSuffix = ""; // suffix for current wall style. Windows or doors set this."" for normal walls
    private string tempSuffixOverride; // only set this value when you want to override the current model style for a moment and then reset it to the current suffix

    private GameObject ghostWall; 
    private GameObject normalWall;
    private GameObject shadowWall; // this is a simple wall without holes that is used to cast shadows from wall parts row windows or anything else. it helps with performance
    private BoxCollider clickCollider; // just the middle of the wall for clicking
    private BoxCollider wallPartClickCollider; // the entire wall for clicking when wallparts are selected
    private BoxCollider physicsCollider; // this one is removed when the wall has windows for example
    private ConstructionManager constructionManager;

    private void Start()
    {
        if(this.ID < 0){
            this.ID = GameState.Instance.GetNextID();
        }
        this.SetupInteractable();
    }

    public long GetID()
    {
        return ID;
    }

    public ConstructionDescription GetDescription()
    {
        return ConstructionDescription.GetDescription(this.buildName);
    }

    public GridPoint GetFrontGridPoint()
    {
        return this.gridPoint;
    }
    /// <summary>
    /// The cell on the far side of the wall, one step along x for x-direction walls and one step
    /// along z otherwise.
    /// </summary>
    public GridPoint GetBackGridPoint()
    {
        if (xDirection)
        {
            return this.gridPoint.Added(1, 0, 0);
        }

        return this.gridPoint.Added(0, 0, 1);
    }
    /// <summary>
    /// Left and right are the two cells the wall separates. For x-direction walls the right cell
    /// sits one step back in z, otherwise the left cell sits one step back in x.
    /// </summary>
    public GridPoint GetLeftGridPoint()
    {
        if (xDirection)
        {
            return this.gridPoint;
        }
        else
        {
            return this.gridPoint.Added(-1, 0, 0);
        }
    }
    public GridPoint GetRightGridPoint()
    {
        if (xDirection)
        {
            return this.gridPoint.Added(0, 0, -1);
        }
        else
        {
            return this.gridPoint;
        }
    }

    /// <summary>
    /// Any side other than Right is treated as Left.
    /// </summary>
    public void SetRoom(WallSide.Side side, Room room)
    {
        if (side == WallSide.Side.Right)
        {
            this.rightRoom = room;
        }
        else
        {
            this.leftRoom = room;
        }
    }

    /// <summary>
    /// Builds colliders, nav data and models for a new or loaded wall. Only an ID above zero is
    /// kept, so 0 and -1 both draw a fresh ID.
    /// </summary>
    public void Init(GridPoint gridPoint, bool xDirection, ConstructionDescription constructionDesc, ConstructionManager constructionManager, long ID = -1) {
        if(ID > 0){
            this.ID = ID;
        }else{
            this.ID = GameState.Instance.GetNextID();
        }

        this.gridPoint = gridPoint;
        this.xDirection = xDirection;
        this.buildName = constructionDesc.name;
        this.health = constructionDesc.GetHealth();
        this.constructionManager = constructionManager;

        float height = constructionDesc.GetWallHeight();
        float thickness = constructionDesc.GetWallThickness();

        // The nav mesh box is 0.05 thinner than the wall and raised 0.1, matching the click and
        // physics colliders apart from thickness.
        this.gameObject.AddComponent<NavMeshSourceTag>().boxDescriptions = new List<NavMeshSourceTag.BoxDescription>() { new NavMeshSourceTag.BoxDescription(new Vector3(0f, height / 2 + 0.1f, 0f), new Vector3(1f, height, thickness - 0.05f), this.gameObject.transform) };

        // Link endpoints sit 0.45 beyond each face. With thickness 0.2 they land at z = ±0.55, so
        // agents can path through only at this link's cost and area.
        GameObject offMeshLinkStart = new GameObject();
        offMeshLinkStart.transform.parent = this.gameObject.transform;
        offMeshLinkStart.transform.localPosition = new Vector3(0f, 0f, 0.45f + thickness / 2f);

        GameObject offMeshLinkEnd = new GameObject();
        offMeshLinkEnd.transform.parent = this.gameObject.transform;
        offMeshLinkEnd.transform.localPosition = new Vector3(0f, 0f, -0.45f - thickness / 2f);

        this.gameObject.AddComponent<OffMeshLink>().startTransform = offMeshLinkStart.transform;
        this.gameObject.GetComponent<OffMeshLink>().endTransform = offMeshLinkEnd.transform;
        this.gameObject.GetComponent<OffMeshLink>().costOverride = 10f;
        this.gameObject.GetComponent<OffMeshLink>().area = 3;
        this.gameObject.GetComponent<OffMeshLink>().autoUpdatePositions = true;

        // The 0.1 lift must match the nav box above and the click collider center reset in
        // UpdatePositions (1.1 = height/2 + 0.1 for a 2.0 wall).
        Vector3 offset = new Vector3(0f, height / 2f + 0.1f, 0f);
        Vector3 size = new Vector3(1f, height, thickness);
        this.clickCollider = this.gameObject.AddComponent<BoxCollider>();
        this.clickCollider.center = offset;
        this.clickCollider.size = size;
        this.clickCollider.isTrigger = true;

        // Same box as the click collider but solid. SetIsBuilt turns it off when the wall is not
        // built or has a door or window.
        this.physicsCollider = this.gameObject.AddComponent<BoxCollider>();
        this.physicsCollider.center = offset;
        this.physicsCollider.size = size;

        this.wallPartClickCollider = this.gameObject.AddComponent<BoxCollider>();
        this.wallPartClickCollider.center = offset;
        this.wallPartClickCollider.size = size;
        this.wallPartClickCollider.isTrigger = true;

        this.InitWallModels();

        // Walls sit on cell edges, so a wall is moved half a cell along its axis, and z-direction
        // walls are turned 90 degrees to face along z.
        this.transform.position = new Vector3(this.gridPoint.x, 0, this.gridPoint.z);
        if (this.xDirection)
        {
            this.transform.Translate(0.5f, 0f, 0f);
        }
        else
        {
            this.transform.Translate(0f, 0f, 0.5f);
            this.transform.Rotate(0f, 90f, 0f);
        }

        // first time updates
        this.SetIsBuilt(false);
        this.constructionManager.wallUpdater.UpdateWallVisibility(this.GetID());
        this.constructionManager.wallUpdater.UpdateWallModel(this.GetID());
    }

    /// <summary>
    /// Rebuilds every model from the description and the current suffix. It is called whenever a
    /// door or window changes the suffix, so old models must be destroyed first.
    /// </summary>
    public void InitWallModels(){
        // destroy the old model if there are any
        if (this.normalWall != null)
        {
           GameObject.Destroy(normalWall);
        }

        if (this.ghostWall != null)
        {
            GameObject.Destroy(ghostWall);
        }

        if (this.shadowWall != null)
        {
            GameObject.Destroy(this.shadowWall);
        }
        
        ConstructionDescription desc = ConstructionDescription.GetDescription(this.buildName);
        float rotation = desc.GetRotationAt(this.gridPoint);
        // create wall

        if (!desc.isFortification)
        {
            string modelPathWall = desc.GetModelPathWall(this.gridPoint, this.currentSuffix);

            // HACK: load wall prefab which is a poor mans prefab system.
            GameObject wall = (GameObject)UnityEngine.Resources.Load(modelPathWall);
            if (wall == null)
            {
                throw new Exception("Couldn't load wall model from path 'Resources/" + modelPathWall);
            }

            this.normalWall = Instantiate(wall);
            this.normalWall.name = "wall";
            this.normalWall.transform.SetParent(this.transform);
            this.normalWall.transform.localRotation = Quaternion.identity;
            this.normalWall.transform.Rotate(0f, rotation, 0f);

            // don't let walls cast any shadows as we have a special model for that
            foreach (GameObject child in Helper.GetAllChildren(normalWall))
            {
                if (child.GetComponent<MeshRenderer>() != null)
                {
                    child.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }


            // The ghost is a second copy of the same prefab, so the ghost and finished shapes
            // always match.
            this.ghostWall = Instantiate(wall);
            this.ghostWall.name = "wallGhost";
            this.ghostWall.transform.SetParent(this.transform);
            this.ghostWall.transform.localRotation = Quaternion.identity;
            this.ghostWall.transform.Rotate(0f, rotation, 0f);

            // ghost it!
            Material ghostMaterial = Resources.Load<Material>("Furniture/Materials/GhostMaterial");
            foreach (GameObject child in Helper.GetAllChildren(ghostWall))
            {
                if (child.GetComponent<MeshRenderer>() != null)
                {
                    // Every material slot is replaced, because assigning fewer materials than
                    // submeshes would leave parts unghosted.
                    Material[] array = new Material[child.GetComponent<MeshRenderer>().materials.Length];
                    for (int i = 0; i < array.Length; i++)
                    {
                        array[i] = ghostMaterial;
                    }
                    child.GetComponent<MeshRenderer>().materials = array;

                    // don't cast shadows for ghosted walls
                    child.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }
        }

        // create shadow wall
        this.shadowWall = Instantiate(Resources.Load<GameObject>("Construction/wallShadow"));
        this.shadowWall.transform.SetParent(this.transform);
        this.shadowWall.transform.localRotation = Quaternion.Euler(90, 0, 0);
        this.shadowWall.transform.Rotate(0f, rotation, 0f);
        // The slab is scaled from a 2.2-high, 0.1-thick base mesh. With height 2.2 and thickness
        // 0.2 that gives scale (1, 1, 1) at y = 1.0.
        this.shadowWall.transform.localPosition = new Vector3(0, (desc.GetWallHeight() - 0.2f) / 2f, 0);
        this.shadowWall.transform.localScale = new Vector3(1f, 0.5f * desc.GetWallThickness() / 0.1f, desc.GetWallHeight() / 2.2f);
        this.shadowWall.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
        
        // Reapplies the built state so that only the right freshly made model is active.
        this.SetIsBuilt(this.isBuilt);
    }

    /// <summary>
    /// Switches the wall between ghost and built. Fence posts and fortifications are refreshed only
    /// when the state actually changes, but particles play on every call with true.
    /// </summary>
    public void SetIsBuilt(bool isBuilt)
    {
        bool builtStateChanged = this.isBuilt != isBuilt;

        this.isBuilt = isBuilt;
        var description = this.GetDescription();

        // hide or show wall collider for pathfind
        this.GetComponent<NavMeshSourceTag>().enabled = isBuilt;

        // hide or show wall collider for enemies or people
        this.physicsCollider.enabled = isBuilt && !this.HasDoorOrWindow();
        
        // hide or show wall
        if (this.normalWall != null)
        {
            this.normalWall.SetActive(isBuilt);
            this.ghostWall.SetActive(!isBuilt);
        }
        
        // construct wallParts if no longer needed and destroy them if still needed
        foreach (var part in this.wallParts)
        {
            part.GetModule<WallPartModule>().CheckBuildWithWall();
        }
        
        // play particles
        if (isBuilt && this.constructionManager.wallBuildParticleSystem != null)
        {
            var wallPartSystem = Instantiate(this.constructionManager.wallBuildParticleSystem.gameObject);
            wallPartSystem.transform.position = this.transform.position;
            wallPartSystem.transform.rotation = this.transform.rotation;
            wallPartSystem.GetComponent<ParticleSystem>().Play();
            Destroy(wallPartSystem, 1);

            // and the other side of the wall
            GameObject otherSideSystem = Instantiate(this.constructionManager.wallBuildParticleSystem.gameObject);
            otherSideSystem.transform.position = this.transform.position;
            otherSideSystem.transform.rotation = this.transform.rotation * Quaternion.AngleAxis(180, Vector3.up);
            otherSideSystem.GetComponent<ParticleSystem>().Play();
            Destroy(otherSideSystem, 1);
        }

        (this.GetInteractable() as WallInteractable).SetIsBuilt(isBuilt);

        // update models
        this.SetSeason(SeasonManager.GetCurrentSeason());

        // update fence pillars
        if (builtStateChanged)
        {
            if (description.isFence)
            {
                this.constructionManager.UpdateFencePost(this.GetFrontGridPoint());
                this.constructionManager.UpdateFencePost(this.GetBackGridPoint());
            }

            if(description.isFortification){
                this.constructionManager.UpdateFortification(this.GetFrontGridPoint());
                this.constructionManager.UpdateFortification(this.GetBackGridPoint());
            }
        }
    }

    public bool IsBuilt()
    {
        return this.isBuilt;
    }

    public void CustomUpdate()
    {
    }

    public bool IsPhysicsCollider(Collider collider)
    {
        return this.physicsCollider == collider;
    }

    public bool IsNotClickBlockingCollider(Collider collider)
    {
        return IsPhysicsCollider(collider) || this.wallPartClickCollider == collider;
    }

    /* you can manually add health.*/
    public void AddHealth(float healthAdditive)
    {
        this.health += healthAdditive;

        if (this.health <= 0f)
        {
            this.Destroy();
        }
    }

    // is called by the Wall Updater and provides the current off position of the wall.
    // Ideally this would be done by shaders, but shaders can't check if there's an opening or close walls when calculated from the wald origin like we do
    public void UpdatePositions(Vector3 heightOffset, Vector3 offset)
    {
        this.normalWall.transform.localPosition = heightOffset + offset;
        this.ghostWall.transform.localPosition = heightOffset;
        this.clickCollider.center = heightOffset + Vector3.up * 1.1f;
    }

    /// <summary>
    /// Unbuilt walls keep the ghost material, so seasons apply only once built. Inside or outside
    /// is judged by the left cell alone.
    /// </summary>
    public void SetSeason(Season season)
    {
        if (!this.IsBuilt())
        {
            return;
        }

        bool isInside = this.constructionManager.IsInRoom(this.GetLeftGridPoint());

        Helper.SetSeasonToObject(this.normalWall, this.GetDescription().seasonalDescription, season, isInside);

        // if it's a fence, update the pillars.
        if (this.GetDescription().isFence)
        {
            this.constructionManager.UpdateFencePost(this.GetFrontGridPoint());
            this.constructionManager.UpdateFencePost(this.GetBackGridPoint());
        }
    }

    public void Destroy()
    {
        this.constructionManager.DestroyWallAt(this.gridPoint, this.xDirection);
    }

    /// <summary>
    /// Wall parts do not survive their wall. Null entries are skipped because parts may already be
    /// gone.
    /// </summary>
    private void OnDestroy()
    {
        foreach (var part in this.wallParts)
        {
            if (part != null)
            {
                part.Destroy();
            }
        }

        this.interactable.GameObjectDestroyed();
    }

    public ulong getHash()
    {
        return Wall.GetHash(this.gridPoint, this.xDirection);
    }

    /// <summary>
    /// The two walls at one grid point differ by 1 in their hash, so this relies on neighbouring
    /// grid point hashes never being 1 apart.
    /// </summary>
    public static ulong GetHash(GridPoint gridPoint, bool xDirection)
    {
        if (xDirection)
        {
            return gridPoint.getHash() + 1;
        }
        return gridPoint.getHash();
    }

    public void GetAttacked(Vector3 attackerPosition)
    {
        if (this.gameObject == null)
        {
            return;
        }

        Vector3 dif = this.gameObject.transform.position - attackerPosition;
        dif.y = 0;

        this.constructionManager.wallUpdater.SetOffsetSpeed(this.GetID(), new Vector3());
    }

    /// <summary>
    /// At most one door or window per wall; other wall parts are unlimited.
    /// </summary>
    public bool CanAddWallPart(FurnitureDescription desc)
    {
        if (desc.isDoorOrWindowCached && this.wallParts.Any(x => x.GetDescription().isDoorOrWindowCached))
        {
            return false;
        }

        return true;
    }

    // update the currentSuffix. Updates given the row constructio information.
    private void UpdateSuffixModel()
    {
        // set from tempSuffixOverride in case someone wants to show something like only show a wall part (door, window etc) model next to the wall.
        if (this.tempSuffixOverride != null)
        {
            this.currentSuffix = tempSuffixOverride;
        }
        else if(this.wallParts.Count > 0){
            string newSuffix = this.wallParts.Select(x => x.GetModule<WallPartModule>().wallModelSuffix).FirstOrDefault(x => x != null && x != "");
            if(newSuffix == null){
                newSuffix = "";
            }
            
            this.currentSuffix = newSuffix;
        } else {
            this.currentSuffix = ""; // no more wall parts
            this.constructionManager.wallUpdater.UpdateWallModel(this.GetID());
        }

        this.constructionManager.wallUpdater.UpdateWallModel(this.GetID());
    }

    // set the temp suffix for previews. you can reset it to null to do it undone.
    public void SetTempSuffixOverride(string suffix)
    {
        if (this.tempSuffixOverride == suffix)
        {
            // don't reset it the same time in order to avoid an endless revocery
            return;
        }

        this.tempSuffixOverride = suffix;
        this.UpdateSuffixModel();
    }

    /// <summary>
    /// Duplicate adds are ignored. The collider check uses currentSuffix, so it must run after
    /// UpdateSuffixModel.
    /// </summary>
    public void AddWallPart(Furniture furniture)
    {
        if (this.wallParts.Contains(furniture))
        {
            return;
        }

        this.wallParts.Add(furniture);
        this.UpdateSuffixModel();

        // update wall part if it's built in
        furniture.GetModule<WallPartModule>().CheckBuildWithWall();

        this.physicsCollider.enabled = !this.HasDoorOrWindow();
    }

    public void RemoveWallPart(Furniture furniture)
    {
        this.wallParts.Remove(furniture);
        this.UpdateSuffixModel();
    }

    /// <summary>
    /// Any non-empty suffix counts as a door or window.
    /// </summary>
    public bool HasDoorOrWindow()
    {
        return this.currentSuffix != "";
    }

    public Interactable GetInteractable()
    {
        this.SetupInteractable();
        return this.interactable;
    }

    private void SetupInteractable(){
        if (this.interactable == null)
        {
            this.interactable = new WallInteractable(this);
        }
    }
    
    [Serializable]
    public class Serializable{
        public long ID;
        public GridPoint gridPoint;
        public bool xDirection;
        public string buildName;
        public float health;
        public bool isBuilt;

        public List<long> wallPartIDs;
        

        public Serializable(Wall wall){
            this.ID = wall.GetID();
            this.gridPoint = wall.gridPoint;
            this.xDirection = wall.xDirection;
            this.buildName = wall.buildName;
            this.health = wall.health;
            this.isBuilt = wall.isBuilt;

            this.wallPartIDs = wall.wallParts.Select(x => x.GetID()).ToList();
        }
    }
}

/// <summary>
/// Per-wall animation state kept by value in WallUpdater's list. Changes are lost unless written
/// back to the list.
/// </summary>
struct WallData
{
    public long ID;

    // wall itself
    public Wall wall;

    // wall position
    public Vector3 position;

    // the animation position (e.g. for ringing walls)
    public Vector3 offset;

    // dynamic offset 
    public Vector3 offsetSpeed;
    public Vector3 lastFinalPosition;

    public bool hasDoorOrWindow;

    public WallData(Wall wall)
    {
        this.ID = wall.GetID();
        this.wall = wall;
        this.position = wall.gridPoint.worldPos();
        this.offset = Vector3.zero;
        this.offsetSpeed = Vector3.zero;
        this.lastFinalPosition = Vector3.zero;
        this.hasDoorOrWindow = false;
    }
}

/// <summary>
/// Walls are kept in an index-stable list. Removed slots get ID -1 and are reused, so indices never
/// shift during iteration.
/// </summary>
public class WallUpdater
{
    // class containing all the wall updating logic.
    // Since there can be many walls and searching thorugh them can be slow, we keep the filled
    // information in an array and update the walls inside of that.

    private List<WallData> walls = new List<WallData>();

    private Dictionary<long, Vector3> offsetSpeedsToSet = new Dictionary<long, Vector3>();
    private HashSet<long> shouldUpdateWallModel = new HashSet<long>();
    private HashSet<long> visibilitiesToUpdate = new HashSet<long>();

    // maintain a list of walls that were removed from the list such that we can recylce their indexes when new walls need to be added.
    private Queue<int> avaialableIndices = new Queue<int>();

    private bool cinematicWallMovementToggled = false; // useful for cinematic cameras

    /// <summary>
    /// Refills a freed slot first, so the list grows only when no slot is free.
    /// </summary>
    public void AddWall(Wall wall)
    {
        if (avaialableIndices.Count > 0)
        {            
            this.walls[avaialableIndices.Dequeue()] = new WallData(wall);
        }
        else
        {
            this.walls.Add(new WallData(wall));
        }
    }

    public void CustomUpdate() 
    {
        // toggle
        if (Camera.main.GetComponent<CinematicCamera>() != null && Input.GetButtonDown("cinematicWallToggle"))
        {
            this.cinematicWallMovementToggled = !this.cinematicWallMovementToggled;
        }

        // Queued requests for walls not in the list stay queued forever, so AddWall must come
        // before queued updates can apply.
        for(int i = 0; i < this.walls.Count; i++)
        {
            var wall = this.walls[i];
            if (wall.ID < 0)
            {
                continue;
            }

            var updateVisiblity = false;

            if (this.shouldUpdateWallModel.Contains(wall.ID))
            {
                wall.hasDoorOrWindow = wall.wall.HasDoorOrWindow();
                wall.wall.InitWallModels();
                shouldUpdateWallModel.Remove(wall.ID);
                updateVisiblity = true;
            }
            
            bool isOutside = this.cinematicWallMovementToggled;
            Vector3 cameraPosition = Camera.main.transform.position;

            float distanceSquared = Vector3.SqrMagnitude(cameraPosition - wall.position);
            
            const float tallWallHeight = 2f;

            // Walls without openings lower fully within 6 units of the camera, rise linearly up to
            // 10, and stand full beyond. At distance 8 the drop is -(1 - 2/4)·2 = -1.
            float deltaHeight = (wall.hasDoorOrWindow || isOutside) ? 0 : ((distanceSquared < 36f) ? -tallWallHeight : (distanceSquared < 100f
                    ? -(1f - (Vector3.Magnitude(cameraPosition - wall.position) - 6f) / 4f) * tallWallHeight
                    : 0));
        
            if (this.offsetSpeedsToSet.ContainsKey(wall.ID))
            {
                wall.offsetSpeed = this.offsetSpeedsToSet[wall.ID];
                this.offsetSpeedsToSet.Remove(wall.ID);
            }

            // Update wall offset
            wall.offset += wall.offsetSpeed / 3f;
            wall.offsetSpeed -= wall.offset / 2f;
            wall.offset *= 0.7f;

            Vector3 finalPos = wall.offset + Vector3.up * deltaHeight;

            // Positions are pushed only on visible change (over 0.01 units) or on request. A
            // destroyed wall is noticed only here, and its slot is then freed.
            if (Vector3.SqrMagnitude(finalPos - wall.lastFinalPosition) > 1.0E-4f || updateVisiblity || this.visibilitiesToUpdate.Contains(wall.ID))
            {
                if (wall.wall == null)
                {
                    wall.ID = -1;
                    this.avaialableIndices.Enqueue(i);
                }
                else
                {
                    wall.wall.UpdatePositions(new Vector3(0f, deltaHeight, 0f), wall.offset);
                    this.visibilitiesToUpdate.Remove(wall.ID);

                    wall.lastFinalPosition = finalPos;
                }
            }

            this.walls[i] = wall;
        }
    }

    public void SetOffsetSpeed(long ID, Vector3 offsetSpeed)
    {
        this.offsetSpeedsToSet[ID] = offsetSpeed;
    }

    public void UpdateWallVisibility(long ID)
    {
        this.visibilitiesToUpdate.Add(ID);
    }

    public void UpdateWallModel(long ID)
    {
        this.shouldUpdateWallModel.Add(ID);
    }
}
