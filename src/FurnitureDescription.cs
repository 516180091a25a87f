/*
 * Defines one piece of furniture as read from JSON data, and builds live objects from it. The raw
 * module objects feed three things: Init caches wall-part flags from them, GetModules turns them
 * into fresh Module instances for each new piece, and CanBePartOfRoom reads their names directly.
 * CreateFurniture loads or creates the model, hides renderers, adds box or mesh colliders and
 * nav-mesh markers, and then attaches the modules. The cost methods treat costResources and
 * costCounts as parallel arrays and read and change the player's resources through GameState.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;


public class FurnitureDescription : BuildDescription, RequiredTechDescription {
    public string name = "none";
    /// <summary>
    /// Only used when multipleModels is true; it is the exclusive upper bound for the random model
    /// suffix in CreateFurniture.
    /// </summary>
    public int multipleModelCount = 1;
    public bool multipleModels = false;
    public string buildPanelSection;
    public int wealth;
    public int beauty;
    /// <summary>
    /// Parallel to costCounts: the resource name at index i costs costCounts[i].
    /// </summary>
    public string[] costResources = new string[0];
    public int[] costCounts = new int[0];
    public bool onlyInRoom;
    public bool needsUpdate = false;
    public string[] requiredTech = new string[0];
    public bool hasModel = true;
    public bool clickable = true;
    public bool movable = true;
    public bool hasShadow = true;
    public bool collisionInGame = true;
    public bool visibleInGame = true;
    public bool inEarth = false;
    public string constructionType = "hammer";
    /// <summary>
    /// Read as x, y, z by GetInteractionOffset, so it needs at least three elements.
    /// </summary>
    public float[] interactionOffset = new float[3];
    public InteractionTransform[] interactionTransforms = new InteractionTransform[0];
    public ColliderDescription collider;
    public int dimensionsX = 1;
    public int dimensionsZ = 1;
    public Dictionary<string, InteractionSound> interactionSounds = new Dictionary<string, InteractionSound>();
    public SeasonalDescription seasonalDescription;
    public float buildHeight = 0;
    public bool displayDirectionMarker = false;
    public bool isPillar = false;
    public WishDescription wishDescription;
    public JObject[] modules;

    /// <summary>
    /// These cached fields are filled by Init from the wallPart module, not from the JSON fields.
    /// </summary>
    [NonSerialized]
    List<Module> modulesCached = new List<Module>();
    [NonSerialized]
    public bool isWallPartCached = false;
    [NonSerialized]
    public bool isDoorOrWindowCached = false;
    [NonSerialized]
    public string wallSuffixCached = null;

    /// <summary>
    /// Collision setup that AddColliderToGameObject applies. useMesh selects a child named
    /// "collider" as a convex mesh collider; otherwise one box collider is added for each entry in
    /// boxes.
    /// </summary>
    public class ColliderDescription {
        public bool isTrigger;
        public bool useMesh;
        public BoxDescription[] boxes = new BoxDescription[0];
        public bool doesCharacterCollide = true;
        /// <summary>
        /// When true, CreateFurniture also looks up a description for each direct child by the
        /// child's name and applies that description's collider to the child.
        /// </summary>
        public bool childrenHaveCollisionDescriptions = false;

        public class BoxDescription {
            public float[] center = new float[3];
            public float[] size = new float[3];

            public BoxDescription() { }

            /// <summary>
            /// Copies an existing BoxCollider's center and size into the three-element arrays,
            /// component by component.
            /// </summary>
            public BoxDescription(BoxCollider boxCollider) {
                center[0] = boxCollider.center.x;
                center[1] = boxCollider.center.y;
                center[2] = boxCollider.center.z;
                size[0] = boxCollider.size.x;
                size[1] = boxCollider.size.y;
                size[2] = boxCollider.size.z;
            }

            public Vector3 GetCenter() {
                return new Vector3(center[0], center[1], center[2]);
            }

            public Vector3 GetSize() {
                return new Vector3(size[0], size[1], size[2]);
            }

            public Bounds GetBounds() {
                return new Bounds(GetCenter(), GetSize());
            }
        }

        /// <summary>
        /// Returns the union of all box bounds and, when useMesh is set and go has a "collider"
        /// child with a MeshCollider, that collider's bounds. With no boxes and no mesh, the result
        /// is a default Bounds: zero center and zero size.
        /// </summary>
        public Bounds GetBounds(GameObject go) {
            Bounds bounds = new Bounds();
            // The first flag makes the first bounds replace the default instead of being merged
            // into it, so the result doesn't always stretch to include the origin.
            bool first = true;
            foreach (var d in boxes) {
                if (first) {
                    bounds = d.GetBounds();
                    first = false;
                } else {
                    bounds.Encapsulate(d.GetBounds());
                }
            }
            if (useMesh && go != null) {
                var mesh = go.transform.Find("collider");
                if (mesh != null) {
                    var meshCollider = mesh.gameObject.GetComponent<MeshCollider>();
                    if (meshCollider != null) {
                        if (first) {
                            bounds = meshCollider.bounds;
                            first = false;
                        } else {
                            bounds.Encapsulate(meshCollider.bounds);
                        }
                    }
                }
            }

            return bounds;
        }

        /// <summary>
        /// Shrinks X and Z by 0.2 with a floor of 0.05 and leaves Y unchanged, so nav obstacles are
        /// slightly smaller than the colliders. For example, (1, 2, 0.2) becomes (0.8, 2, 0.05).
        /// </summary>
        public static Vector3 ToNavObstacleSize(Vector3 size) {
            return new Vector3(Mathf.Max(0.05f, size[0] - 0.2f), size[1], Mathf.Max(0.05f, size[2] - 0.2f));
        }
    }

    /// <summary>
    /// Called once per description while loading, before it is stored. The modules array must be
    /// non-null here. If several wallPart modules exist, the last one sets the cached values.
    /// </summary>
    public void Init() {
        if (wishDescription != null) {
            wishDescription.Init(name);
        }

        foreach (var obj in modules) {
            var moduleType = GetModuleType((string)obj.GetValue("name"));
            if (moduleType == typeof(WallPartModule)) {
                isWallPartCached = true;
                // The wallPart JSON is deserialized into a throwaway WallPartModule just to read
                // its door/window flag and model suffix.
                WallPartModule wallPart = (WallPartModule)obj.ToObject(moduleType);
                isDoorOrWindowCached = wallPart.IsDoorOrWindow();
                wallSuffixCached = wallPart.wallModelSuffix;
            }
        }
    }

    public Vector3 GetInteractionOffset() {
        return new Vector3(interactionOffset[0], interactionOffset[1], interactionOffset[2]);
    }

    public string GetDisplayName() {
        return Localization.GetText(name);
    }

    public string GetDescriptionInGame() {
        return Localization.GetText(name + "Description");
    }

    /// <summary>
    /// This is a lazy iterator, so the length-mismatch exception is thrown on the first
    /// enumeration, not when the method is called.
    /// </summary>
    public IEnumerable<ResourceCost> GetResourceCosts() {
        if (costResources.Length != costCounts.Length) {
            throw new Exception(name + ": costResources doesn't match costCounts!");
        }
        for (int i = 0; i < costResources.Length; i++) {
            yield return new ResourceCost(GameState.GetResourceByString(costResources[i]), costCounts[i]);
        }
    }

    /// <summary>
    /// Deserializes a new Module instance from each JSON entry on every call, so each created
    /// furniture gets its own module objects. Entries whose name GetModuleType doesn't recognise
    /// are skipped without error.
    /// </summary>
    List<Module> GetModules() {
        var modules = new List<Module>();
        foreach (var obj in this.modules) {
            var moduleType = GetModuleType((string)obj.GetValue("name"));
            if (moduleType != null) {
                modules.Add((Module)obj.ToObject(moduleType));
            }
        }
        return modules;
    }

    /// <summary>
    /// Maps a module's JSON "name" value to its class. It returns null for any name not listed, and
    /// callers use that null to skip the entry.
    /// </summary>
    public static Type GetModuleType(string name) {
        switch (name) {
            case "foodContainer": return typeof(FoodContainerModule);
            case "medicalContainer": return typeof(MedicalContainerModule);
            case "soil": return typeof(SoilModule);
            case "education": return typeof(EducationModule);
            case "light": return typeof(LightModule);
            case "effects": return typeof(EffectsModule);
            case "sleep": return typeof(SleepModule);
            case "sit": return typeof(SitModule);
            case "grave": return typeof(GraveModule);
            case "boat": return typeof(BoatModule);
            case "production": return typeof(ProductionModule);
            case "attention": return typeof(AttentionModule);
            case "resource": return typeof(ResourceModule);
            case "wallPart": return typeof(WallPartModule);
            case "positionControl": return typeof(PositionControlModule);
            case "tower": return typeof(TowerModule);
            case "enemyHome": return typeof(EnemyHomeModule);
            case "enemyCenter": return typeof(EnemyCenterModule);
            case "destroyable": return typeof(DestroyableModule);
            case "removable": return typeof(RemovableModule);
            case "interactionIcon": return typeof(InteractionIconModule);
            case "changeProfession": return typeof(ChangeProfessionModule);
            case "particles": return typeof(ParticleModule);
            case "sound": return typeof(SoundModule);
            case "timeControl": return typeof(TimeControlModule);
            case "weatherControl": return typeof(WeatherControlModule);
            case "grow": return typeof(GrowModule);
            case "inventoryReplenishment": return typeof(InventoryReplenishmentModule);
            case "designatable": return typeof(DesignatableModule);
            case "ownership": return typeof(OwnershipModule);
            case "table": return typeof(TableModule);
            case "equipmentStorage": return typeof(EquipmentStorageModule);
            case "supporter": return typeof(SupporterModule);
            case "factionOwned": return typeof(FactionOwnedModule);
            case "beerContainer": return typeof(BeerContainerModule);
            case "party": return typeof(PartyModule);
            case "fire": return typeof(FireModule);
            case "genericInteraction": return typeof(GenericInteractionModule);
        }
        return null;
    }

    /// <summary>
    /// Only "digging" selects the shovel sound; every other value, including null, gives "hammer".
    /// </summary>
    public string GetConstructionSoundName() {
        switch (constructionType) {
            case "digging": return "SFX_dirt_shovel";
            default: return "hammer";
        }
    }

    /// <summary>
    /// Looks in Resources under FurnitureIcons first and falls back to the asset bundles under the
    /// same "IconBig" name; GetSprite does the same with the "Icon" suffix.
    /// </summary>
    public Sprite GetBigSprite() {
        Sprite sprite = Resources.Load<Sprite>("FurnitureIcons/" + name + "IconBig");
        if (sprite == null) {
            sprite = AssetBundleLoader.GetSprite(name + "IconBig");
        }
        return sprite;
    }

    public Sprite GetSprite() {
        Sprite sprite = Resources.Load<Sprite>("FurnitureIcons/" + name + "Icon");
        if (sprite == null) {
            sprite = AssetBundleLoader.GetSprite(name + "Icon");
        }
        return sprite;
    }

    /// <summary>
    /// Builds the scene object and its Furniture wrapper. The result isn't registered anywhere;
    /// FurnitureFactory.GetFurniture does that.
    /// </summary>
    public Furniture CreateFurniture() {

        GameObject model;
        if (hasModel) {
            string loadName = name;
            if (multipleModels) {
                // Random.Range with ints excludes the upper bound. With name "chair" and a count
                // of 3, loadName becomes "chair_0", "chair_1" or "chair_2".
                int random = UnityEngine.Random.Range(0, multipleModelCount);
                loadName += "_" + random;
            }
            // Tries Resources/Furniture first, then the asset bundles, and throws only when
            // neither has the model.
            GameObject asset = (GameObject)Resources.Load("Furniture/" + loadName);
            if (asset == null) {
                asset = AssetBundleLoader.GetGameObject(loadName);
                if (asset == null) {
                    throw new Exception("Couldn't load model named '" + loadName + "'");
                }
            }
            model = UnityEngine.Object.Instantiate(asset, Vector3.zero, Quaternion.identity);
        } else {
            // Descriptions without a model still get an empty GameObject at the origin, so
            // colliders and the MonoBehaviour have something to attach to.
            model = new GameObject();
            model.transform.position = Vector3.zero;
            model.transform.rotation = Quaternion.identity;
        }
        
        // God mode keeps hidden furniture visible. Only the root's and direct children's
        // MeshRenderers are disabled; deeper descendants keep rendering.
        if (!visibleInGame && !GodMode.GodModeActive) {
            if (model.GetComponent<MeshRenderer>() != null) {
                model.GetComponent<MeshRenderer>().enabled = false;
            }
            foreach (Transform child in model.transform) {
                if (child.gameObject.GetComponent<MeshRenderer>() != null) {
                    child.gameObject.GetComponent<MeshRenderer>().enabled = false;
                }
            }
        }

        if (collider != null) {
            if (collisionInGame || GodMode.GodModeActive) {
                AddColliderToGameObject(model, this);
                if (collider.childrenHaveCollisionDescriptions) {
                    foreach (Transform child in model.transform) {
                        string childName = child.gameObject.name;
                        // Strips a Unity-style instance suffix before the lookup. The Substring
                        // also drops the character before '(', so "wall (1)" (with '(' at 5)
                        // becomes "wall". The pos > 0 check skips names that start with '('.
                        int pos = childName.IndexOf('(');
                        if (pos > 0) {
                            childName = childName.Substring(0, pos - 1);
                        }
                        FurnitureDescription childDescription = FurnitureFactory.GetFurnitureDescription(childName);
                        if (childDescription != null) {
                            if (childDescription.collider != null) {
                                if (childDescription.collisionInGame || GodMode.GodModeActive) {
                                    AddColliderToGameObject(child.gameObject, childDescription);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Modules get their parent set before AddModule, so they already refer to the furniture
        // when they are added.
        var furniture = new Furniture(model.AddComponent<FurnitureMonoBehaviour>());
        furniture.furnitureName = this.name;
        foreach (var module in GetModules()) {
            module.parent = furniture;
            furniture.AddModule(module);
        }

        return furniture;
    }

    /// <summary>
    /// With useMesh, the "collider" child must exist, because it is used without a null check. Its
    /// MeshRenderer is destroyed so it acts only as an invisible collision shape, and convex is set
    /// on its MeshCollider.
    /// </summary>
    static void AddColliderToGameObject(GameObject go, FurnitureDescription desc) {
        if (desc.collider.useMesh) {
            var mesh = go.transform.Find("collider");
            MonoBehaviour.Destroy(mesh.GetComponent<MeshRenderer>());
            MeshCollider collider = mesh.gameObject.AddComponent<MeshCollider>();
            collider.isTrigger = desc.collider.isTrigger;
            collider.convex = true;
        } else {
            // Each box becomes its own BoxCollider on go, using the box's local center and size.
            foreach (var d in desc.collider.boxes) {
                BoxCollider collider = go.AddComponent<BoxCollider>();
                collider.center = d.GetCenter();
                collider.size = d.GetSize();
                collider.isTrigger = desc.collider.isTrigger;
            }
        }

        // Characters route around this object: the NavMeshModifier overrides the area to index 1,
        // Unity's built-in Not Walkable area. The NavMeshSourceTag gets the mesh filter (for mesh
        // colliders) and the boxes shrunk by ToNavObstacleSize. The boxes are passed even when
        // useMesh is set.
        if (desc.collider.doesCharacterCollide) {
            go.AddComponent<NavMeshModifier>().overrideArea = true;
            go.GetComponent<NavMeshModifier>().area = 1;
            var tag = go.AddComponent<NavMeshSourceTag>();
            if (desc.collider.useMesh) {
                tag.meshFilter = go.transform.Find("collider").GetComponent<MeshFilter>();
            }
            tag.boxDescriptions = desc.collider.boxes.Select(x => new NavMeshSourceTag.BoxDescription(x.GetCenter(), FurnitureDescription.ColliderDescription.ToNavObstacleSize(x.GetSize()), go.transform)).ToList();
            tag.CustomUpdate();
        }
    }

    /// <summary>
    /// A null costResources counts as free. Each resource is checked on its own against its count,
    /// and the first shortfall returns false.
    /// </summary>
    public bool CanPlayerAfford() {
        if (costResources == null) {
            return true;
        }
        for (int i = 0; i < costResources.Length; i++) {
            if (GameState.Instance.GetResource(GameState.GetResourceByString(costResources[i])) < costCounts[i]) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the first resource whose stock is below its cost. When nothing is short it returns
    /// Resource.FoodRaw, so the result only means something after CanPlayerAfford returned false.
    /// </summary>
    public Resource GetMissingResource() {
        for (int i = 0; i < costResources.Length; i++) {
            var res = GameState.GetResourceByString(costResources[i]);
            if (GameState.Instance.GetResource(res) < costCounts[i]) {
                return res;
            }
        }
        return Resource.FoodRaw;
    }

    /// <summary>
    /// Affordability is checked before anything is deducted, so a purchase either takes every cost
    /// or takes nothing.
    /// </summary>
    public bool BuyFurniture() {
        if (!CanPlayerAfford()) {
            return false;
        }
        if (costResources == null) {
            return true;
        }
        for (int i = 0; i < costResources.Length; i++) {
            var res = GameState.GetResourceByString(costResources[i]);
            // Costs are deducted by adding the negative count through AddResource.
            GameState.Instance.AddResource(res, -costCounts[i]);
        }
        return true;
    }

    /// <summary>
    /// Pillars and anything with a wallPart module can't belong to a room. This reads the raw
    /// module names, so it doesn't depend on Init having filled isWallPartCached.
    /// </summary>
    public bool CanBePartOfRoom() {
        if (isPillar) {
            return false;
        }
        foreach (var module in modules) {
            if ((string)module.GetValue("name") == "wallPart") {
                return false;
            }
        }
        return true;
    }

    public IEnumerable<string> GetRequiredTech() {
        return requiredTech;
    }
}
