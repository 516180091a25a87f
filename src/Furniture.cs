/*
 * A piece of furniture's state in the world is tracked by two flags: placed and built. Furniture
 * that is placed but not built is shown as a ghost copy. Building it removes the ghost, adds to
 * the shared wealth, starts modules and fires the factory's built event. Start, SetIsPlaced and
 * SetIsBuilt all try StartModules, which runs once after Start. CustomUpdate then ticks the
 * modules. Placing and removing also update the grid point, the room membership and the
 * interactable. Destroying the furniture undoes the build or refunds its cost.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Furniture : InteractableHolder, Referenceable, ITransformObject
{
    /// <summary>
    /// This total is shared by all furniture. A piece adds its description's wealth when it becomes
    /// built and subtracts it when it stops being built, and only a real change of state alters the
    /// total.
    /// </summary>
    public static int totalWealth = 0;

    private FurnitureMonoBehaviour monoBehaviour;

    /// <summary>
    /// -1 means no ID yet. Start draws a new ID from GameState unless SetID has already set one.
    /// </summary>
    private long ID = -1;
    public string furnitureName;
    public List<Module> modules = new List<Module>();
    public Faction faction { get; private set; }
    public Room room { get; private set; }
    /// <summary>
    /// isStarted gates StartModules, so modules never start before Start has run, even if the
    /// furniture was placed and built earlier.
    /// </summary>
    private bool isStarted = false;
    private bool isPlaced = false;
    private bool isBuilt = false;
    private GameObject ghostObject = null;
    public Interactable interactable = null;
    /// <summary>
    /// This stays negative until the first CustomUpdate, which therefore uses a fixed step of 0.016
    /// s.
    /// </summary>
    private float lastUpdateTime = -1f;
    public GridPoint gridPoint = null;

    //This is set once per object type, and it applies to all instances of that.
    public Module[] mod;

    /// <summary>
    /// Init receives this wrapper. All transform and GameObject access in this class goes through
    /// monoBehaviour.
    /// </summary>
    public Furniture( FurnitureMonoBehaviour monoBehaviour )
    {
        this.monoBehaviour = monoBehaviour;
        monoBehaviour.Init( this );
    }

    public void Start()
    {
        if( ID < 0 )
            ID = GameState.Instance.GetNextID();

        SetSeason( SeasonManager.GetCurrentSeason() );

        // This re-applies the current built state. With the value unchanged, wealth is left alone,
        // but the nav-mesh tag, modules, interactable and built or not-built events are refreshed.
        // Modules are not started here because isStarted is still false.
        SetIsBuilt( isBuilt );

        if ( !GetDescription().hasShadow ) 
        {
            foreach ( GameObject child in monoBehaviour.gameObject.GetAllChildren() ) 
            {
                if ( child.GetComponent<MeshRenderer>() != null ) 
                {
                    child.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }
        }

        // Placed but unbuilt furniture is shown as a ghost. Each direct child with a MeshRenderer
        // is copied under a "ghost" object with every material slot set to GhostMaterial. The
        // original child is hidden until SetIsBuilt(true).
        if( isPlaced && !isBuilt )
        {
            if( ghostObject != null )
                Object.Destroy( ghostObject );
            ghostObject = new GameObject( "ghost" );
            ghostObject.transform.parent = monoBehaviour.transform;
            ghostObject.transform.localPosition = Vector3.zero;
            ghostObject.transform.localRotation = Quaternion.identity;
            ghostObject.transform.localScale = Vector3.one;

            Material newMat = Resources.Load<Material>( "Furniture/Materials/GhostMaterial" );

            foreach( Transform child in monoBehaviour.transform )
            {
                if( child.gameObject.GetComponent<MeshRenderer>() != null )
                {
                    GameObject copy = Object.Instantiate( child.gameObject );

                    copy.transform.parent = ghostObject.transform;
                    copy.transform.localPosition = child.localPosition;
                    copy.transform.localRotation = child.localRotation;
                    copy.transform.localScale = child.localScale;

                    child.gameObject.SetActive( false );

                    //Setting ghost material
                    int size = copy.GetComponent<MeshRenderer>().materials.Length;
                    // Renderer.materials returns a copy of the array, so the copy is edited and
                    // then assigned back. Editing it without the assignment would leave the
                    // renderer unchanged.
                    Material[] mats = copy.GetComponent<MeshRenderer>().materials;
                    for( int i = 0; i < size; i++ )
                        mats[i] = newMat;
                    copy.GetComponent<MeshRenderer>().materials = mats;
                }
            }
        }

        isStarted = true;

        // Start may run after the furniture is already placed and built, so modules are started
        // here as well.
        if( isPlaced && isBuilt )
            StartModules();
    }

    public void SetRoom( Room room )
    {
        this.room = room;
        if( isBuilt )
        {
            GameObject go = GameObject.FindWithTag( "WorldScripts" );
            if( go != null )
                go.GetComponent<FurnitureFactory>().MarkForPublishRoomChange( this );
        }
    }

    private bool modulesStarted = false;
    /// <summary>
    /// This runs at most once per furniture and only after Start. Each module is registered before
    /// its Start is called.
    /// </summary>
    private void StartModules()
    {
        if( !isStarted || modulesStarted )
            return;
        SetSeason( SeasonManager.GetCurrentSeason() );
        modulesStarted = true;

        foreach( Module module in modules )
        {
            module.RegisterModule();
            module.Start();
        }
    }

    public void CustomUpdate()
    {
        if( isPlaced && isBuilt && isStarted )
        {
            StartModules();

            // Delta time is measured from the previous call. For example, calls at 10.00 s and
            // 10.05 s give 0.05. The first call uses 0.016.
            float deltaTime = 0.016f;
            if( lastUpdateTime > 0 )
                deltaTime = Time.time - lastUpdateTime;
            lastUpdateTime = Time.time;
            foreach( Module module in modules )
            {
                module.Update( deltaTime );
            }
        }
    }

    public void AddModule( Module module )
    {
        modules.Add( module );
    }

    /// <summary>
    /// This matches with "is", so a subclass of T counts. The Type overloads below need the exact
    /// runtime type. All of them return the first match, or null or false when there is none.
    /// </summary>
    public T GetModule<T>() where T : Module
    {
        foreach( Module module in modules )
        {
            if( module is T )
                return (T)module;
        }
        return null;
    }

    public Module GetModule( System.Type type )
    {
        foreach( Module module in modules )
        {
            if( module.GetType() == type )
                return module;
        }
        return null;
    }

    public bool HasModule<T>() where T : Module
    {
        foreach( Module module in modules )
        {
            if( module is T )
                return true;
        }
        return false;
    }

    public bool HasModule( System.Type type )
    {
        foreach( Module module in modules )
        {
            if( module.GetType() == type )
                return true;
        }
        return false;
    }

    /// <summary>
    /// Built furniture with a SupporterModule takes its title from that module; otherwise the
    /// description's name is used.
    /// </summary>
    public string GetDisplayName()
    {
        if( isBuilt && HasModule<SupporterModule>() )
            return GetModule<SupporterModule>().GetDisplayTitle();
        return GetDescription().GetDisplayName();
    }

    public string GetCustomText()
    {
        if( isBuilt && HasModule<SupporterModule>() )
            return GetModule<SupporterModule>().GetCustomText();
        return null;
    }

    public string GetDisplayIconName()
    {
        if( GetModule<InteractionIconModule>() != null )
            return GetModule<InteractionIconModule>().icon;
        return furnitureName;
    }

    public FurnitureDescription GetDescription()
    {
        return FurnitureFactory.GetFurnitureDescription( furnitureName );
    }

    public bool IsPlaced()
    {
        return isPlaced;
    }

    /// <summary>
    /// The order matters. Modules are started (if built) before being told the new placement. The
    /// interactable and grid point are updated next. Room membership comes last because the room is
    /// looked up from the new gridPoint.
    /// </summary>
    public void SetIsPlaced( bool isPlaced )
    {
        this.isPlaced = isPlaced;

        if( isPlaced && isBuilt )
            StartModules();

        foreach( Module module in modules )
            module.SetIsPlaced( isPlaced );
            
        if( isPlaced )
        {
            SetupInteractable();

            var myNavMeshSourceTag = monoBehaviour.GetComponent<NavMeshSourceTag>();
            if(myNavMeshSourceTag != null)
                myNavMeshSourceTag.CustomUpdate();
        }

        // The grid point is swapped through FurnitureFactory on both placement and removal.
        gridPoint = FurnitureFactory.ReplaceFurnitureGridPoint( gridPoint, this );

        if( GetDescription().CanBePartOfRoom() )
        {
            // Only descriptions that can be part of a room join or leave rooms. The room comes
            // from ConstructionManager using the grid point and may be null.
            if( !isPlaced && room != null )
            {
                //Remove from room
                room.RemoveFurniture( this );
            }
            else if( isPlaced )
            {
                //Add to new room
                ConstructionManager cm = GameObject.FindWithTag( "WorldScripts" ).GetComponent<ConstructionManager>();
                if( cm != null )
                {
                    SetRoom( cm.GetRoomOfPoint( gridPoint ) );

                    if( room != null )
                        room.AddFurniture( this );
                }
            }
        }
    }

    public bool IsBuilt()
    {
        return isBuilt;
    }

    /// <summary>
    /// Wealth and the ghost removal change only when the value actually changes. The nav-mesh tag,
    /// factory events, modules and movable interactable are updated on every call, even when the
    /// value is the same.
    /// </summary>
    public void SetIsBuilt( bool isBuilt )
    {
        if( isBuilt != this.isBuilt )
        {
            if( isBuilt )
            {
                totalWealth += FurnitureFactory.GetFurnitureDescription( furnitureName ).wealth;

                if( ghostObject != null )
                {
                    Object.Destroy( ghostObject );

                    foreach( Transform child in monoBehaviour.transform )
                        child.gameObject.SetActive( true );
                }

                SetSeason( SeasonManager.GetCurrentSeason() );
            }
            else
            {
                totalWealth -= FurnitureFactory.GetFurnitureDescription( furnitureName ).wealth;
            }
        }

        NavMeshSourceTag nMShT = monoBehaviour.GetComponent<NavMeshSourceTag>();
        if( nMShT != null )
            nMShT.enabled = isBuilt;
        
        this.isBuilt = isBuilt;
        // Furniture that is both placed and built starts its modules and fires the factory's
        // onFurnitureBuilt event.
        if( isPlaced & isBuilt )
        {
            StartModules();

            GameObject factory = GameObject.FindWithTag( "WorldScripts" );
            factory.GetComponent<FurnitureFactory>().onFurnitureBuilt.Invoke( this );
        }

        if( !isBuilt )
        {
            GameObject factory = GameObject.FindWithTag( "WorldScripts" );
            if( factory != null )
                factory.GetComponent<FurnitureFactory>().onFurnitureNotBuilt.Invoke( this );
        }

        foreach( Module module in modules )
            module.SetIsBuilt( isBuilt );

        // Only movable furniture passes the state to its interactable, and GetInteractable creates
        // that interactable if needed.
        if( GetDescription().movable )
            ( GetInteractable() as FurnitureInteractable ).SetIsBuilt( isBuilt );
    }

    public void Destroy()
    {
        if( monoBehaviour != null )
            Object.Destroy( monoBehaviour.gameObject );
    }

    public void DestroyImmediate()
    {
        Object.DestroyImmediate( monoBehaviour.gameObject );
    }

    /// <summary>
    /// Built furniture is unbuilt first, so wealth is subtracted and onFurnitureNotBuilt fires.
    /// Placed but unbuilt furniture refunds its full resource cost, with floating text, when the
    /// costs add up to more than zero. After that it is unplaced, its modules are unregistered and
    /// destroyed, and its interactable is notified.
    /// </summary>
    public void OnDestroy()
    {
        if( isBuilt )
        {
            SetIsBuilt( false );
        }
        else if( isPlaced && !isBuilt )
        {
            //Give back resources
            IEnumerable<ResourceCost> resourceCosts = GetDescription().GetResourceCosts();
            if( resourceCosts.Sum( x => x.cost ) > 0 )
            {
                FloatingTextManager.ShowText( Helper.GetResourceCostString( resourceCosts ), GetPosition(), 3f, Vector3.up, Color.white, FloatingTextTemplate.Ascending );

                foreach( ResourceCost res in resourceCosts )
                    GameState.Instance.AddResource( res.resource, res.cost );
            }
        }

        SetIsPlaced( false );

        foreach( Module module in modules )
        {
            module.UnregisterModule();
            module.OnDestroy();
        }

        if( interactable != null )
            interactable.GameObjectDestroyed();
    }

    /// <summary>
    /// FurnitureFactory is told both the old and the new owner before the field changes. The old
    /// owner may be null.
    /// </summary>
    public void SetOwner( Faction newOwner )
    {
        FurnitureFactory.UpdateOwnership( this, faction, newOwner );
        this.faction = newOwner;
    }

    /// <summary>
    /// This is the saved form. The faction is stored as its ID, with 0 meaning none, and modules
    /// whose GetModuleSerializable returns null are left out.
    /// </summary>
    [System.Serializable]
    public class Serializable
    {
        public long ID;
        public string furnitureName;
        public bool isPlaced;
        public bool isBuilt;
        public long factionOwner;
        public Vector3Serializable position;
        public QuaternionSerializable rotation;
        public Vector3Serializable localScale;
        public List<Module.Serializable> modules;

        public Serializable( Furniture furniture )
        {
            ID = furniture.ID;
            furnitureName = furniture.furnitureName;
            isPlaced = furniture.IsPlaced();
            isBuilt = furniture.IsBuilt();
            factionOwner = furniture.faction == null ? 0 : furniture.faction.GetID();
            position = new Vector3Serializable( furniture.GetPosition() );
            rotation = new QuaternionSerializable( furniture.GetRotation() );
            localScale = new Vector3Serializable( furniture.monoBehaviour.transform.localScale );
            modules = furniture.modules.Select( x => x.GetModuleSerializable() ).Where( x => x != null ).ToList();
        }
    }

    /// <summary>
    /// The faction ID must be a key in references, or the dictionary indexer throws. Saved module
    /// data is matched to modules by name, so each entry reaches every module with that name.
    /// </summary>
    public void InitReferencesFromSerializable( Furniture.Serializable serial, Dictionary<long, Referenceable> references )
    {
        if( serial.factionOwner != 0 )
            SetOwner( references[serial.factionOwner] as Faction );

        foreach( Module.Serializable modSer in serial.modules )
            foreach( Module module in modules )
                if( modSer.name == module.name )
                    module.InitReferencesFromSerializable( modSer, references );
    }

    public void SetSeason( Season season )
    {
        if( IsPlaced() && !IsBuilt() ) //Optimization. Ghost of not built items doesn't need season set
            return;

        monoBehaviour.gameObject.SetSeasonToObject( GetDescription().seasonalDescription, season);
    }

    /// <summary>
    /// The FurnitureInteractable is created on first use. Later calls refresh its position before
    /// returning it.
    /// </summary>
    public Interactable GetInteractable()
    {
        SetupInteractable();
        return interactable;
    }

    private void SetupInteractable()
    {
        if( interactable == null )
            interactable = new FurnitureInteractable(this);
        else
            interactable.UpdatePosition();
    }

    public long GetID()
    {
        return ID;
    }

    public void SetID( long ID )
    {
        this.ID = ID;
    }

    public bool IsValid()
    {
        // Unity's == reports a destroyed object as null, so this becomes false once the
        // furniture's GameObject is destroyed.
        return monoBehaviour != null;
    }

    public Vector3 GetPosition()
    {
        return monoBehaviour.transform.position;
    }

    public Quaternion GetRotation()
    {
        return monoBehaviour.transform.rotation;
    }

    public void SetPosition( Vector3 pos )
    {
        monoBehaviour.transform.position = pos;
    }

    public void SetRotation( Quaternion rot )
    {
        monoBehaviour.transform.rotation = rot;
    }

    public void SetLocalScale( Vector3 localScale )
    {
        monoBehaviour.transform.localScale = localScale;
    }

    public Bounds GetBounds()
    {
        return GetDescription().collider.GetBounds( monoBehaviour.gameObject ); 
    }

    public void SetCollisionEnabled( bool enabled )
    {
        foreach( BoxCollider collider in monoBehaviour.GetComponents<BoxCollider>() )
            collider.enabled = enabled;

        Transform colliderTranform = GetTransform().Find( "collider" );
        if( colliderTranform != null )
            colliderTranform.GetComponent<MeshCollider>().enabled = false;
    }

    public void SetActive( bool active )
    {
        monoBehaviour.gameObject.SetActive( active );
    }

    public bool IsActive()
    {
        return monoBehaviour.gameObject.activeInHierarchy;
    }

    public Transform GetTransform()
    {
        return monoBehaviour.transform;
    }

    public GameObject GetGameObject()
    {
        return monoBehaviour.gameObject;
    }
}
