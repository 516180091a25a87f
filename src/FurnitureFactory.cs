/*
 * Keeps static, process-wide registries of furniture descriptions and of created furniture,
 * grouped in several ways: all pieces, movable ones, ones needing updates, seasonal ones, by grid
 * point, by owning faction, modules by exact type, and designatables by designation. Descriptions
 * load lazily, once, from the base resource and then from the asset bundles. GetFurniture builds
 * pieces from them and registers each one. Most getters first remove invalid entries and then
 * return the live collection. Update runs once per frame, publishes queued room changes, spreads
 * CustomUpdate calls over about 30 frames and runs high-frequency modules.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json;

public class FurnitureBuiltEvent : UnityEvent<Furniture> { }
public class FurnitureRoomEvent : UnityEvent<Furniture> { }

public class FurnitureFactory : MonoBehaviour {
    public FurnitureBuiltEvent onFurnitureBuilt = new FurnitureBuiltEvent();
    public FurnitureRoomEvent onFurnitureRoomChange = new FurnitureRoomEvent();
    public FurnitureBuiltEvent onFurnitureNotBuilt = new FurnitureBuiltEvent();
    /// <summary>
    /// Room-change notifications are queued here and fired in the next Update; a piece queued twice
    /// is published twice.
    /// </summary>
    List<Furniture> furnitureToBePublishedForRoomChange = new List<Furniture>();

    public void MarkForPublishRoomChange(Furniture furniture) {
        furnitureToBePublishedForRoomChange.Add(furniture);
    }

    void Start() {
    }

    /// <summary>
    /// These registries are static and shared by every FurnitureFactory instance. Only the events
    /// and the room-change queue are per instance.
    /// </summary>
    static List<Furniture> furnitures = new List<Furniture>();
    static List<Furniture> constructableFurniture = new List<Furniture>();
    static List<Furniture> furnituresToUpdate = new List<Furniture>();
    /// <summary>
    /// Pieces that need updates wait here until the next Update merges them into
    /// furnituresToUpdate.
    /// </summary>
    static List<Furniture> furnituresToUpdateBuffer = new List<Furniture>();
    static List<Furniture> seasonalFurniture = new List<Furniture>();
    /// <summary>
    /// Keyed by faction ID; kept current only through UpdateOwnership.
    /// </summary>
    static Dictionary<long, HashSet<Furniture>> ownedFurniture = new Dictionary<long, HashSet<Furniture>>();
    static HashSet<Module> highFrequencyUpdatedModules = new HashSet<Module>();
    static List<Module> modulesToRemoveFromHighFrequencyUpdate = new List<Module>();
    /// <summary>
    /// Set while the high-frequency set is being iterated, so that unregistering during that loop
    /// is deferred instead of changing the set mid-loop.
    /// </summary>
    static bool isUpdatingHighFrequencyModules = false;
    static Dictionary<Type, HashSet<Module>> modules = new Dictionary<Type, HashSet<Module>>();
    static Dictionary<Designation, HashSet<DesignatableModule>> designatableModules = new Dictionary<Designation, HashSet<DesignatableModule>>();
    static List<WishDescription> wishDescriptions = null;

    /// <summary>
    /// Moves furniture from its old grid bucket to the bucket for its current position and deletes
    /// the old bucket once it is empty. The caller keeps the returned point to pass back as
    /// oldGridPoint next time; passing null only adds.
    /// </summary>
    public static GridPoint ReplaceFurnitureGridPoint(GridPoint oldGridPoint, Furniture furniture) {
        if (oldGridPoint != null && furnituresByGridPoint.ContainsKey(oldGridPoint)) {
            furnituresByGridPoint[oldGridPoint].Remove(furniture);
            if (furnituresByGridPoint[oldGridPoint].Count == 0) {
                furnituresByGridPoint.Remove(oldGridPoint);
            }
        }
        GridPoint gp = new GridPoint(furniture.GetPosition(), true);
        if (!furnituresByGridPoint.ContainsKey(gp)) {
            furnituresByGridPoint[gp] = new List<Furniture>();
        }
        furnituresByGridPoint[gp].Add(furniture);
        return gp;
    }

    /// <summary>
    /// Returns null when no bucket exists. Otherwise it prunes null and invalid entries and returns
    /// the live list itself.
    /// </summary>
    public static List<Furniture> GetFurnitureOnGridPoint(GridPoint gp) {
        if (!furnituresByGridPoint.ContainsKey(gp)) {
            return null;
        }
        furnituresByGridPoint[gp].RemoveAll(x => x == null || !x.IsValid());
        return furnituresByGridPoint[gp];
    }

    /// <summary>
    /// GridPointComparer decides key equality, so a newly constructed GridPoint for the same spot
    /// finds an existing bucket.
    /// </summary>
    static Dictionary<GridPoint, List<Furniture>> furnituresByGridPoint = new Dictionary<GridPoint, List<Furniture>>(new GridPointComparer());

    public static List<Furniture> GetFurnitures() {
        furnitures.RemoveAll(x => !x.IsValid());
        return furnitures;
    }

    /// <summary>
    /// Prunes invalid entries and yields only placed pieces. The Where is lazy, so placement is
    /// checked during enumeration.
    /// </summary>
    public static IEnumerable<Furniture> GetConstructableFurniture() {
        constructableFurniture.RemoveAll(x => x == null || !x.IsValid());
        return constructableFurniture.Where(x => x.IsPlaced());
    }

    public static IEnumerable<Furniture> GetConstructedFurniture() {
        return GetConstructableFurniture().Where(x => x.IsBuilt());
    }

    public static List<WishDescription> GetWishDescriptions() {
        if (wishDescriptions == null) {
            // Asking for wish descriptions forces the full furniture data load.
            LoadFurnitureData();
        }
        return wishDescriptions;
    }

    /// <summary>
    /// Guarded by the description dictionary, so loading happens once. The base "furniture"
    /// resource goes first, then each asset-bundle file, and a name already used in any earlier
    /// file throws.
    /// </summary>
    public static void LoadFurnitureData() {
        if (furnitureDescriptions != null) {
            return;
        }
        furnitureDescriptions = new Dictionary<string, FurnitureDescription>();
        furnitureDescriptionsWithCustomBuildPanelSection = new List<FurnitureDescription>();
        wishDescriptions = new List<WishDescription>();

        LoadFurnitureDataFromTextAsset(Resources.Load("furniture") as TextAsset);
        foreach (var textAsset in AssetBundleLoader.GetFurnitures()) {
            LoadFurnitureDataFromTextAsset(textAsset);
        }
    }

    static void LoadFurnitureDataFromTextAsset(TextAsset asset) {
        var furnitureDescriptions = JsonConvert.DeserializeObject<FurnitureDescriptions>(asset.text);
        foreach (var furniture in furnitureDescriptions.furniture) {
            // The duplicate check runs before Init, so a repeated name throws without initialising
            // the second entry.
            if (FurnitureFactory.furnitureDescriptions.ContainsKey(furniture.name)) {
                throw new Exception("Furniture " + furniture.name + " already exists in furniture.json");
            }
            furniture.Init();
            FurnitureFactory.furnitureDescriptions.Add(furniture.name, furniture);
            if (furniture.buildPanelSection != null) {
                furnitureDescriptionsWithCustomBuildPanelSection.Add(furniture);
            }
            // Wish effects are refused for wall parts and pillars, the same kinds that
            // CanBePartOfRoom excludes.
            if (furniture.wishDescription != null) {
                if (furniture.modules.Any(x => (string)x.GetValue("name") == "wallPart")) {
                    throw new Exception("Furniture that is part of a wall can not influence wishes: " + furniture.name);
                }
                if (furniture.isPillar) {
                    throw new Exception("Pillars can not influence wishes: " + furniture.name);
                }
                wishDescriptions.Add(furniture.wishDescription);
            }
        }
    }

    /// <summary>
    /// Throws for an unknown name. It creates the piece, applies any override transform and
    /// registers it in the matching lists. Every piece goes into the all-furniture list; only
    /// movable ones become constructable.
    /// </summary>
    public static Furniture GetFurniture(string name, TransformClass overrideTransform = null) {
        LoadFurnitureData();
        if (!furnitureDescriptions.ContainsKey(name)) {
            throw new Exception("Furniture name not found in furniture.json: " + name);
        }
        FurnitureDescription description = furnitureDescriptions[name];
        if (description == null) {
            return null;
        }
        var furniture = description.CreateFurniture();
        if (overrideTransform != null) {
            furniture.SetPosition(overrideTransform.position);
            furniture.SetRotation(overrideTransform.rotation);
        }
        if (description.needsUpdate) {
            // Added to the buffer, not the live list, so the piece starts updating from the next
            // Update's merge.
            furnituresToUpdateBuffer.Add(furniture);
        }
        if (description.seasonalDescription != null) {
            seasonalFurniture.Add(furniture);
        }
        furnitures.Add(furniture);
        if (description.movable) {
            constructableFurniture.Add(furniture);
        }
        return furniture;
    }

    /// <summary>
    /// Builds from the name (which also registers the piece), then restores the ID unless
    /// createNewID, the transform, scale and module state. References to other objects are restored
    /// later by InitReferencesFromSerializable.
    /// </summary>
    public static Furniture GetFurniture(Furniture.Serializable serial, TransformClass overrideTransform = null, bool createNewID = false) {
        var furniture = GetFurniture(serial.furnitureName);
        if (!createNewID) {
            furniture.SetID(serial.ID);
        }
        if (overrideTransform == null) {
            furniture.SetPosition(serial.position.toVector3());
            furniture.SetRotation(serial.rotation.toQuaternion());
        } else {
            furniture.SetPosition(overrideTransform.position);
            furniture.SetRotation(overrideTransform.rotation);
        }
        furniture.SetLocalScale(serial.localScale.toVector3());
        // Modules are matched by name: each saved module initialises every module on the piece
        // that has the same name, and saved modules with no match are ignored.
        foreach (var moduleSerial in serial.modules) {
            foreach (var module in furniture.modules) {
                if (module.name == moduleSerial.name) {
                    module.InitWithModuleSerializable(moduleSerial);
                }
            }
        }
        furniture.SetIsPlaced(serial.isPlaced);
        furniture.SetIsBuilt(serial.isBuilt);
        return furniture;
    }

    /// <summary>
    /// A second pass, run after every piece exists in references. Each saved ID must map to a
    /// Furniture, or the lookup or the cast throws.
    /// </summary>
    public static void InitReferencesFromSerializable(List<Furniture.Serializable> serials, Dictionary<long, Referenceable> references) {
        foreach (var furnitureSerial in serials) {
            ((Furniture)references[furnitureSerial.ID]).InitReferencesFromSerializable(furnitureSerial, references);
        }
    }

    static Dictionary<string, FurnitureDescription> furnitureDescriptions;
    static List<FurnitureDescription> furnitureDescriptionsWithCustomBuildPanelSection;

    /// <summary>
    /// Unlike GetFurniture, an unknown name returns null here instead of throwing.
    /// </summary>
    public static FurnitureDescription GetFurnitureDescription(string name) {
        LoadFurnitureData();
        if (!furnitureDescriptions.ContainsKey(name)) {
            return null;
        }
        return furnitureDescriptions[name];
    }

    public static IEnumerable<FurnitureDescription> GetFurnitureDescriptions() {
        LoadFurnitureData();
        return furnitureDescriptions.Values;
    }

    public static IEnumerable<FurnitureDescription> GetFurnitureDescriptionsWithCustomBuildSection() {
        LoadFurnitureData();
        return furnitureDescriptionsWithCustomBuildPanelSection;
    }

    static int furnitureUpdateIndex = 0;
    /// <summary>
    /// Starting far in the past makes the first Update run the cleanup at once.
    /// </summary>
    static float lastCleanTime = -1000f;

    /// <summary>
    /// Order matters: queued room events fire first, then buffered pieces are merged before the
    /// time-sliced update, so newly created pieces are counted in this frame's slice size.
    /// </summary>
    public void Update() {
        foreach (var furniture in furnitureToBePublishedForRoomChange) {
            onFurnitureRoomChange.Invoke(furniture);
        }
        furnitureToBePublishedForRoomChange.Clear();
        furnituresToUpdate.AddRange(furnituresToUpdateBuffer);
        furnituresToUpdateBuffer.Clear();
        // Only update some furniture per frame
        int maxUpdates = Mathf.CeilToInt((float)furnituresToUpdate.Count / 30.0f);
        if (furnitureUpdateIndex >= furnituresToUpdate.Count) {
            furnitureUpdateIndex = 0;
        }
        int max = Mathf.Min(furnitureUpdateIndex + maxUpdates, furnituresToUpdate.Count);
        while (furnitureUpdateIndex < max) {
            if (furnituresToUpdate[furnitureUpdateIndex].IsValid()) {
                furnituresToUpdate[furnitureUpdateIndex].CustomUpdate();
            }
            furnitureUpdateIndex++;
        }
        // Modules whose furniture is invalid are collected during the loop and removed only after
        // it, because changing the HashSet while enumerating it would throw.
        isUpdatingHighFrequencyModules = true;
        foreach (var module in highFrequencyUpdatedModules) {
            if (module.parent.IsValid()) {
                module.HighFrequencyUpdate();
            } else {
                modulesToRemoveFromHighFrequencyUpdate.Add(module);
            }
        }
        isUpdatingHighFrequencyModules = false;
        foreach (var module in modulesToRemoveFromHighFrequencyUpdate) {
            highFrequencyUpdatedModules.Remove(module);
        }
        modulesToRemoveFromHighFrequencyUpdate.Clear();

        // Invalid pieces are skipped each frame but only removed from the update list once per 60
        // seconds of unscaled time.
        if (Time.unscaledTime - lastCleanTime > 60.0f) {
            furnituresToUpdate.RemoveAll(x => !x.IsValid());
            lastCleanTime = Time.unscaledTime;
        }
    }

    public static List<Furniture> GetSeasonalFurniture() {
        seasonalFurniture.RemoveAll(x => !x.IsValid());
        return seasonalFurniture;
    }

    /// <summary>
    /// Either owner may be null, which allows plain assignment or plain removal. An owner's empty
    /// set stays in the dictionary.
    /// </summary>
    public static void UpdateOwnership(Furniture furniture, Faction previousOwner, Faction newOwner) {
        if (previousOwner != null && ownedFurniture.ContainsKey(previousOwner.GetID())) {
            ownedFurniture[previousOwner.GetID()].Remove(furniture);
        }
        if (newOwner != null) {
            if (!ownedFurniture.ContainsKey(newOwner.GetID())) {
                ownedFurniture[newOwner.GetID()] = new HashSet<Furniture>();
            }
            ownedFurniture[newOwner.GetID()].Add(furniture);
        }
    }

    /// <summary>
    /// Returns a new empty list for factions with no entry. Otherwise it prunes invalid pieces and
    /// returns the live set.
    /// </summary>
    public static IEnumerable<Furniture> GetFurnitureOwnedBy(Faction faction) {
        if (!ownedFurniture.ContainsKey(faction.GetID())) {
            return new List<Furniture>();
        }
        ownedFurniture[faction.GetID()].RemoveWhere(x => !x.IsValid());
        return ownedFurniture[faction.GetID()];
    }

    public static void RegisterForHighFrequencyUpdates(Module module) {
        highFrequencyUpdatedModules.Add(module);
    }

    /// <summary>
    /// During the high-frequency loop, removal is queued and done after the loop finishes.
    /// </summary>
    public static void UnregisterFromHighFrequencyUpdates(Module module) {
        if (isUpdatingHighFrequencyModules) {
            modulesToRemoveFromHighFrequencyUpdate.Add(module);
        } else {
            highFrequencyUpdatedModules.Remove(module);
        }
    }

    /// <summary>
    /// Keyed by exact runtime type, so a subclass instance is not found under its base type by
    /// GetModules&lt;T&gt;.
    /// </summary>
    public static void RegisterModule(Module module) {
        var type = module.GetType();
        if (!modules.ContainsKey(type)) {
            modules[type] = new HashSet<Module>();
        }
        modules[type].Add(module);
    }

    public static void UnregisterModule(Module module) {
        var type = module.GetType();
        if (modules.ContainsKey(type)) {
            modules[module.GetType()].Remove(module);
        }
    }

    /// <summary>
    /// Stays true after every module of T has been unregistered, because the emptied set is kept.
    /// </summary>
    public static bool HasModules<T>() {
        return modules.ContainsKey(typeof(T));
    }

    /// <summary>
    /// Returns a lazy projection over the live set, or a new empty set when nothing of type T was
    /// ever registered.
    /// </summary>
    public static IEnumerable<T> GetModules<T>() where T : Module {
        if (!modules.ContainsKey(typeof(T))) {
            return new HashSet<T>();
        }
        return modules[typeof(T)].Select(x => x as T);
    }

    public static void RegisterDesignatable(DesignatableModule module) {
        if (!designatableModules.ContainsKey(module.GetDesignation())) {
            designatableModules[module.GetDesignation()] = new HashSet<DesignatableModule>();
        }
        designatableModules[module.GetDesignation()].Add(module);
    }

    /// <summary>
    /// Looks up the module's current designation, so it must match the designation it was
    /// registered under or the entry stays.
    /// </summary>
    public static void UnregisterDesignatable(DesignatableModule module) {
        if (!designatableModules.ContainsKey(module.GetDesignation())) {
            return;
        }
        designatableModules[module.GetDesignation()].Remove(module);
    }

    /// <summary>
    /// Returns the live set for the designation, or a new empty set that isn't stored.
    /// </summary>
    public static HashSet<DesignatableModule> GetDesignatables(Designation designation) {
        if (!designatableModules.ContainsKey(designation)) {
            return new HashSet<DesignatableModule>();
        }
        return designatableModules[designation];
    }
}
