/*
 * Spawns, tracks, saves and restores decorative foliage on grid cells. It uses prefab templates
 * from Resources and descriptions read from the foliage JSON asset. Initialize must run before
 * AddFoliage, because templates are only filled there, while descriptions are static and loaded
 * once for every instance. Each plant is keyed by grid point plus foliage name, so RemoveFoliage
 * and the obstruction pass find all plants on a cell by trying each known name. Obstruction is
 * rechecked lazily: invalidations queue grid points, Update raycasts them after a frame's delay
 * and hides plants under anything that is not terrain or ocean, and seasonal plants sit in a
 * second list that SeasonUpdated restyles.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FoliageManager : MonoBehaviour, SeasonChangeObserver {
    public static FoliageManager Instance;
    /// <summary>
    /// Names whose LOD distance offset gets an extra 20 subtracted in AddFoliage.
    /// </summary>
    public static readonly string[] farLOD = { "bush", "bush_01", "bush_02", "farn" };

    private HashSet<Foliage> foliageList = new HashSet<Foliage>();
    private List<Foliage> seasonalFoliage = new List<Foliage>();
    /// <summary>
    /// Keyed by grid point plus name, so one cell can hold several kinds but only one of each;
    /// lookups build fresh keys, so they rely on FoliageDataSaveable comparing by value.
    /// </summary>
    private Dictionary<FoliageDataSaveable, Foliage> foliageGridPointMap = new Dictionary<FoliageDataSaveable, Foliage>();
    /// <summary>
    /// Grid points awaiting an obstruction recheck in Update; being a set, repeated invalidations
    /// of one cell are checked once.
    /// </summary>
    private HashSet<GridPoint> invalidatedObstructionGridPoints = new HashSet<GridPoint>();
    private Dictionary<string, GameObject> templates = new Dictionary<string, GameObject>();

    /// <summary>
    /// Each invalidation resets this to false; the next Update only flips it to true and the one
    /// after processes the queue, so raycasts run at least one Update after the latest
    /// invalidation.
    /// </summary>
    private bool updateObstructionInNextFrame = false;

    private bool initialized = false;

    /// <summary>
    /// The guard makes repeated calls from Start, GetFoliageIds and InitFromSerializable do
    /// nothing, which also keeps templates.Add from throwing on a second pass. Every description
    /// needs a matching prefab under Resources/Foliage, or this throws.
    /// </summary>
    public void Initialize() {
        if (initialized) return;
        initialized = true;
        if (GetComponent<SeasonManager>() != null) {
            GetComponent<SeasonManager>().seasonChangeObservers.Add(this);
        }
        LoadFoliageDescriptions();
        foreach (var foliageDescription in foliageDescriptions) {
            GameObject template = Resources.Load<GameObject>("Foliage/" + foliageDescription.Key);
            if (template == null) {
                throw new System.Exception("Couldn't load Resources/Foliage/" + foliageDescription.Key);
            }
            templates.Add(foliageDescription.Key, template);
        }
    }

    private static Dictionary<string, FoliageDescription> foliageDescriptions;

    [System.Serializable]
    public class Serializable {
        public List<FoliageDataSaveable> data = new List<FoliageDataSaveable>();

        public Serializable(FoliageManager manager) {
            data = manager.foliageGridPointMap.Keys.ToList();
        }
    }

    /// <summary>
    /// Static lazy load shared by all instances; a duplicate name in the JSON makes Add throw.
    /// </summary>
    private static void LoadFoliageDescriptions() {
        if (foliageDescriptions != null) return;
        foliageDescriptions = new Dictionary<string, FoliageDescription>();
        foreach (FoliageDescription description in JsonConvert.DeserializeObject<FoliageDescriptions>((Resources.Load("foliage") as TextAsset).text).foliage) {
            foliageDescriptions.Add(description.name, description);
        }
    }

    void Start() {
        Instance = this;
        Initialize();
    }

    public IEnumerable<string> GetFoliageIds() {
        Initialize();
        return foliageDescriptions.Keys;
    }

    void Update() {
        Vector3 pos = Camera.main.transform.position;

        if (updateObstructionInNextFrame) {
            foreach(GridPoint invalidatedGridPoint in invalidatedObstructionGridPoints) {
                Vector3 gridPointCenter = invalidatedGridPoint.worldPos() + new Vector3(0.5f, 0, 0.5f);
                // The ray starts half a unit below the cell centre and points up, so any hit that
                // is neither terrain nor ocean counts as cover; every foliage kind on that cell is
                // then shown or hidden to match.
                bool covered = Physics.RaycastAll(new Ray(gridPointCenter - Vector3.up / 2, Vector3.up)).Any(x => !Helper.IsTerrain(x.collider.gameObject) && !Helper.IsOcean(x.collider.gameObject));
                foreach(var foliageDescription in foliageDescriptions) {
                    if (foliageGridPointMap.ContainsKey(new FoliageDataSaveable(invalidatedGridPoint, foliageDescription.Key))) {
                        foliageGridPointMap[new FoliageDataSaveable(invalidatedGridPoint, foliageDescription.Key)].gameObject.SetActive(!covered);
                    }
                }
            }
            invalidatedObstructionGridPoints.Clear();
        } else {
            updateObstructionInNextFrame = true;
        }
    }

    /// <summary>
    /// Loads descriptions on demand, so it works before any Initialize; an unknown name yields
    /// null.
    /// </summary>
    public static FoliageDescription GetFoliageDescription(string foliageName) {
        LoadFoliageDescriptions();
        FoliageDescription foliageDescription;
        bool success = foliageDescriptions.TryGetValue(foliageName, out foliageDescription);
        if (!success) return null;
        return foliageDescription;
    }

    // doesn't check if there is real estate to spawn the foliage, this need to happen before
    public void AddFoliage(GridPoint gridPoint, string foliageName) {
        // The same name on the same cell is ignored, so repeated loads never stack duplicates.
        if (foliageGridPointMap.ContainsKey(new FoliageDataSaveable(gridPoint, foliageName))) return;
        // Templates exist only for described names, so passing this check also guarantees the
        // description lookup further down succeeds.
        if (!templates.ContainsKey(foliageName)) {
            throw new System.Exception("Foliage " + foliageName + " not defined in foliage.json or FoliageManager not initialized");
        }
        GameObject instance = Object.Instantiate(templates[foliageName]);
        // Cell centre plus up to 0.1 of jitter per axis: for a cell at world (3, 0, 7), x lands in
        // 3.4 to 3.6 and z in 7.4 to 7.6.
        instance.transform.position = gridPoint.worldPos() + new Vector3(0.5f +Random.Range(-0.1f, 0.1f), 0, 0.5f + Random.Range(-0.1f, 0.1f));
        // The int overload yields whole degrees from 0 to 359.
        instance.transform.Rotate(Vector3.up, Random.Range(0, 360));
        float scale = Random.Range(0.7f, 1.3f);
        instance.transform.localScale = new Vector3(scale, scale, scale);

        //Add script Foliage
        instance.AddComponent<Foliage>();
        instance.GetComponent<Foliage>().foliageName = foliageName;
        foliageList.Add(instance.GetComponent<Foliage>());
        // Only direct children are visited; deeper renderers keep their shadow setting.
        foreach (Transform child in instance.transform) {
            MeshRenderer meshRenderer = child.GetComponent<MeshRenderer>();
            if (meshRenderer != null) {
                meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        FoliageDataForLOD foliageDataForLOD = new FoliageDataForLOD();
        foliageDataForLOD.position = instance.transform.position;
        foliageDataForLOD.visible = true;
        foliageDataForLOD.obstructed = IsObstructed(instance);
        // Random in -10 to 10, shifted down by 20 for far-LOD names, so a bush gets -30 to -10.
        foliageDataForLOD.distanceOffset = Random.Range(-10f, 10f) - (farLOD.Contains(foliageName) ? 20f : 0f);
        // visible is true here, so only the obstruction raycast decides whether the plant starts
        // active.
        instance.SetActive(foliageDataForLOD.visible && !foliageDataForLOD.obstructed);
        foliageGridPointMap.Add(new FoliageDataSaveable(gridPoint, foliageName), instance.GetComponent<Foliage>());
        if (foliageDescriptions[foliageName].seasonalDescription != null) {
            seasonalFoliage.Add(instance.GetComponent<Foliage>());
            SetFoliageSeason(instance, foliageName, SeasonManager.GetCurrentSeason());
        }
    }

    private bool IsObstructed(GameObject go) {
        Vector3 pos = go.transform.localPosition;
        return Physics.RaycastAll(new Ray(pos - Vector3.up / 2, Vector3.up)).Any(x => !Helper.IsTerrain(x.collider.gameObject) && !Helper.IsOcean(x.collider.gameObject));
    }

    private void SetFoliageSeason(GameObject go, string foliageName, Season season) {
        SeasonalDescription seasonalDesc = foliageDescriptions[foliageName].seasonalDescription;
        if (seasonalDesc == null) return;
        Helper.SetSeasonToObject(go, seasonalDesc, SeasonManager.GetCurrentSeason(), false);
    }

    /// <summary>
    /// Tries every known name at the cell and destroys each plant found. The entry in
    /// seasonalFoliage stays until SeasonUpdated prunes it once the object compares equal to null.
    /// </summary>
    public void RemoveFoliage(GridPoint gridPoint) {
        foreach (var foliageDescription in foliageDescriptions) {
            FoliageDataSaveable foliageDataSaveable = new FoliageDataSaveable(gridPoint, foliageDescription.Key);
            if (foliageGridPointMap.ContainsKey(foliageDataSaveable)) {
                Foliage foliage = foliageGridPointMap[foliageDataSaveable];
                foliageList.Remove(foliage);
                foliageGridPointMap.Remove(foliageDataSaveable);
                Destroy(foliage.gameObject);
            }
        }
    }

    /// <summary>
    /// Destroys every tracked plant and empties all three collections; descriptions and templates
    /// are kept.
    /// </summary>
    public void ClearFoliage() {
        foreach (Foliage foliage in foliageList) {
            Destroy(foliage.gameObject);
        }
        foliageList.Clear();
        seasonalFoliage.Clear();
        foliageGridPointMap.Clear();
    }

    public void InvalidateObstructionAtFurniture(Furniture furniture) {
        FurnitureDescription description = FurnitureFactory.GetFurnitureDescription(furniture.furnitureName);
        GridPoint gridPoint = new GridPoint(furniture.GetPosition(), true);
        // Covers 2 × dimensionsX by 2 × dimensionsZ cells around the furniture's cell at height 0:
        // with x = 10 and dimensionsX = 2, x runs 8 to 11.
        for (int x = gridPoint.x - description.dimensionsX; x < gridPoint.x + description.dimensionsX; x++) {
            for (int z = gridPoint.z - description.dimensionsZ; z < gridPoint.z + description.dimensionsZ; z++) {
                InvalidateObstructionAtGridPoint(new GridPoint(x, 0, z));
            }
        }
    }

    public void InvalidateObstructionAtGridPoint(GridPoint gridPoint) {
        invalidatedObstructionGridPoints.Add(gridPoint);
        updateObstructionInNextFrame = false;
    }

    /// <summary>
    /// Initializes first so templates exist, then replays each saved entry through AddFoliage.
    /// </summary>
    public void InitFromSerializable(Serializable serial) {
        Initialize();
        foreach(FoliageDataSaveable foliageDataSaveable in serial.data) {
            AddFoliage(foliageDataSaveable.gridPoint, foliageDataSaveable.foliageName);
        }
    }

    public void SeasonUpdated(Season season, bool changed) {
        // Destroyed Unity objects compare equal to null, so this drops plants removed since the
        // last call.
        seasonalFoliage.RemoveAll(x => x == null);//remove destroyed foliage
        foreach (Foliage foliage in seasonalFoliage) {
            SetFoliageSeason(foliage.gameObject, foliage.foliageName, season);
        }
    }
}
