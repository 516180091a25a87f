/*
 * Runs an in-game editor for world pieces. Each frame, Update finds the grid point under the
 * cursor and moves a preview of the selected furniture there. Depending on which toggle is on, the
 * left button places foliage, collision boxes, biome paint or furniture, and the right button
 * removes them. Biomes are kept in a 32 by 32 array that is mirrored into a black and white splat
 * texture on the terrain material, and collision boxes in a set of grid points. Both are saved
 * through the save/load controller and are replaced through SetCollisionBoxes and SetBiomes when a
 * piece is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GodMode : MonoBehaviour
{
    /// <summary>
    /// Every id offered in the furniture selection panel, each used as both code and label.
    /// </summary>
    public static readonly string[] environmentFurnitureIds = new string[]
    {
        "tree_01","tree_02","tree_03","tree_04","tree_05","tree_01Stump","tree_02Stump","tree_03Stump","tree_04Stump","tree_05Stump","treeBroken0","treeBroken1","treeBroken2","treeApple","treeApple1","treeApple2","plantCotton","wildHealplant",
        "rock_01","rock_02","rock_03","rock_04","rock_05","ironOre","crystal",
        "groundCentre","groundEdge","groundSide","groundSplat",
        "plateaupref_01","plateaupref_02","plateaupref_03","plateaupref_04","plateaupref_05","plateaupref_06","plateaupref_07","plateaupref_08","plateaupref_09","plateaupref_10","plateaupref_11","plateaupref_12","plateaupref_13","plateaupref_14","plateaupref_15","plateaupref_16","plateaupref_17","plateaupref_18","plateaupref_19","mountain0","mountain1","mountain2","mountain3","mountain4",
        "enemyHouse","enemyHouseBig","enemyTotem","enemyTotem1","enemyTotem2",
        "lightGroundTorchTiki0", "cauldron",
        "tikiChairBlock0","tikiChairLog0","tikiDrum0","tikiDrum1","tikiDrum2","tikiCage0","tikiFence",
        "tikiChest0","tikiChest1","tikiChest2","tikiChest3","tikiChest4",
        "tikiStickBag0","tikiStickBag1","tikiStickBag2",
        "tikiStickPot0","tikiStickPot1","tikiStickPot2",
        "tikiPots0","tikiPots1","tikiPots2",
        "tikiHang0","tikiStoneStack0","tikiStoneStack1","tikiStoneStack2",
        "birdSounds","cricketSounds", "snowstormSound"

    };

    /// <summary>
    /// Pieces placed without a collision check; while one is selected and foliage mode is off,
    /// furnitureCollisionText is shown.
    /// </summary>
    public static readonly string[] noCollisionFurnitureIds = new string[]
    {
        "rock_01","rock_02","rock_03","rock_04","rock_05",
        "tikiFence",
        "groundCentre","groundEdge","groundSide","groundSplat"
    };

    /// <summary>
    /// The biome dropdown lists these in the same order, and its value indexes this array in
    /// PaintBiome.
    /// </summary>
    public static readonly Biome[] paintableBiomes = new Biome[]
    {
        Biome.Grassland,
        Biome.DeepForest
    };

    /// <summary>
    /// Set false whenever an instance is constructed and true in Awake; only this class can change
    /// it.
    /// </summary>
    public static bool GodModeActive { get; private set; }

    public Toggle foliageToggle;
    public Toggle furnitureToggle;
    public Toggle collisionBoxToggle;
    public Toggle biomeToggle;
    public Dropdown biomeDropdown;
    public InputField worldPieceNameInput;
    public Button loadWorldPieceButton;
    public Button saveWorldPieceButton;
    public Text yawText;
    public Text pitchText;
    public Text furnitureCollisionText;
    public Material tinyTerrainMat;
    public GameObject godModeIndicator;
    public FoliageManager foliageManager;
    public SaveLoadWorldPieceController saveLoadWorldPieceController;
    public GodModePlaceableSelect furnitureSelectPanel;
    public GodModePlaceableSelect foliageSelectPanel;

    /// <summary>
    /// Rotation in degrees for the preview and for placed pieces, changed by the scroll wheel and
    /// kept between -360 and 360 by the remainder in Update.
    /// </summary>
    private float furnitureYaw;
    private float furniturePitch;
    private Texture2D splatTex;
    /// <summary>
    /// Preview piece that follows the cursor, created with collisions disabled; the placement check
    /// tests overlaps against its object.
    /// </summary>
    private Furniture furnitureTemplate;
    private HashSet<GridPoint> worldPieceCollisionBoxes = new HashSet<GridPoint>();
    /// <summary>
    /// Indexed [z, x] over 32 by 32 cells, matching the texture rows in ApplyBiomes.
    /// </summary>
    public Biome[,] biomes;

    public GodMode()
    {
        GodModeActive = false;
    }

    private void Awake()
    {
        GodModeActive = true;
    }

    private void Start()
    {
        godModeIndicator.SetActive(true);

        // Saves a list copy of the collision boxes together with the biome array itself.
        saveWorldPieceButton.onClick.AddListener(() => saveLoadWorldPieceController.SaveWorldPiece(worldPieceNameInput.text, worldPieceCollisionBoxes.ToList(), biomes));

        loadWorldPieceButton.onClick.AddListener(() => saveLoadWorldPieceController.LoadAndApplyWorldPiece(worldPieceNameInput.text, this));

        biomeDropdown.AddOptions(paintableBiomes.Select(x => x.ToString()).ToList());

        ResetBiomes();

        var foliageIds = foliageManager.GetFoliageIds().Select(x => new Pair<string, string>(x, x)).ToList();
        foliageSelectPanel.Init(foliageIds);

        var furnitureIds = environmentFurnitureIds.Select(x => new Pair<string, string>(x, x)).ToList();
        furnitureSelectPanel.Init(furnitureIds);
    }

    void Update()
    {
        var buildHeight = 0f;

        var buildPoint = BuildRaycaster.GetBuildPosition(false, buildHeight);

        var center = buildPoint.worldPosCentered();
        godModeIndicator.transform.position = center + new Vector3(0, 0.043f, 0);

        godModeIndicator.SetActive(foliageToggle.isOn);

        furnitureSelectPanel.gameObject.SetActive(furnitureToggle.isOn);
        foliageSelectPanel.gameObject.SetActive(foliageToggle.isOn);

        if (furnitureToggle.isOn)
        {
            var furnitureName = furnitureSelectPanel.GetSelectedCode();

            if (furnitureTemplate != null && furnitureTemplate.furnitureName != furnitureName) //Replace preview furniture if switched
            {
                furnitureTemplate.Destroy();
                furnitureTemplate = null;
            }

            // A missing or no longer valid preview is recreated from the selected name.
            if (furnitureTemplate == null || !furnitureTemplate.IsValid())
            {
                furnitureTemplate = FurnitureFactory.GetFurniture(furnitureName);
                furnitureTemplate.SetCollisionEnabled(false);
            }

            // Uses the same position and rotation formulas as HandlePlacement, so a placed piece
            // lands where the preview was.
            furnitureTemplate.SetPosition(GetFurniturePosition(buildPoint, FurnitureFactory.GetFurnitureDescription(furnitureName)));
            furnitureTemplate.SetRotation(Quaternion.AngleAxis(furnitureYaw, Vector3.up) * Quaternion.AngleAxis(furniturePitch, Vector3.forward));
        }

        bool paintBiome = foliageToggle.isOn || collisionBoxToggle.isOn || biomeToggle.isOn;

        // Painting modes act on every frame the button is held, so dragging paints a stroke;
        // furniture placement acts only on the press frame, placing one piece per click. Removal
        // repeats while the right button is held.
        if ((paintBiome) ? Input.GetButton("Fire1") : Input.GetButtonDown("Fire1"))
        {
            if (!IsMouseOverUI())
            {
                HandlePlacement(buildPoint);
            }
        }
        else if (Input.GetButton("Fire2"))
        {
            if (!IsMouseOverUI())
            {
                HandleRemoval(buildPoint);
            }
        }

        // Scroll input is scaled to about 9 degrees per unit. The remainder keeps the sign, so
        // scrolling back past zero gives negative angles such as -9.
        var scroll = Input.GetAxis("MouseScrollWheel") * 9;
        if (Input.GetButton("Rotate"))
        {
            furnitureYaw = (furnitureYaw + scroll) % 360;
        }
        else if (Input.GetButton("Rotate2"))
        {
            furniturePitch = (furniturePitch + scroll) % 360;
        }

        yawText.text = furnitureYaw.ToString() + "°";
        pitchText.text = furniturePitch.ToString() + "°";

        furnitureCollisionText.gameObject.SetActive(!foliageToggle.isOn && noCollisionFurnitureIds.Contains(furnitureSelectPanel.GetSelectedCode()));
    }

    private bool IsMouseOverUI()
    {
        // Raycasts this object's own GraphicRaycaster first, then searches its descendants for
        // other canvases; it expects a GraphicRaycaster on this object.
        GraphicRaycaster gr = this.GetComponent<GraphicRaycaster>();
        PointerEventData ped = new PointerEventData(null);
        ped.position = Input.mousePosition;
        List<RaycastResult> results = new List<RaycastResult>();
        gr.Raycast(ped, results);

        return results.Count > 0 || IsMouseOverOtherCanvas(this.gameObject, ped, true);
    }

    private bool IsMouseOverOtherCanvas(GameObject parent, PointerEventData ped, bool isRoot)
    {
        // Below the root, the first object with its own GraphicRaycaster decides the result for
        // its branch, and its children are not searched further. The root is skipped here because
        // the caller has already raycast it.
        if (!isRoot && parent.GetComponent<GraphicRaycaster>() != null)
        {
            var gr = parent.GetComponent<GraphicRaycaster>();
            List<RaycastResult> res = new List<RaycastResult>();
            gr.Raycast(ped, res);
            return res.Count > 0;
        }

        foreach (Transform child in parent.transform)
        {
            if (IsMouseOverOtherCanvas(child.gameObject, ped, false))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Draws each collision box as a thin translucent cyan slab 0.2 above its cell centre, only
    /// while the collision box toggle is on.
    /// </summary>
    void OnDrawGizmos()
    {
        if (collisionBoxToggle.isOn)
        {
            var c = Color.cyan;
            c.a = 0.2f;
            Gizmos.color = c;
            foreach (var box in worldPieceCollisionBoxes)
            {
                Gizmos.DrawCube(box.worldPosCentered() + Vector3.up * 0.2f, new Vector3(0.9f, 0.05f, 0.9f));
            }
        }
    }

    private void HandlePlacement(GridPoint buildPoint)
    {
        // Modes are tested in a fixed order: foliage wins over collision boxes, which win over
        // biome painting. Furniture is placed only when none of the three is on.
        if (foliageToggle.isOn)
        {
            foliageManager.AddFoliage(buildPoint, foliageSelectPanel.GetSelectedCode());
        }
        else if (collisionBoxToggle.isOn)
        {
            // The set ignores a point that is already present, so dragging over the same cell adds
            // it once.
            worldPieceCollisionBoxes.Add(buildPoint);
        }
        else if (biomeToggle.isOn)
        {
            PaintBiome(buildPoint);
        }
        else
        {
            var furnitureName = furnitureSelectPanel.GetSelectedCode();
            var desc = FurnitureFactory.GetFurnitureDescription(furnitureName);

            var pos = GetFurniturePosition(buildPoint, desc);

            bool collides = false;

            // The overlap test uses the preview object, which Update has already moved to pos this
            // frame; hits on terrain or ocean do not count as collisions.
            if (desc.collider != null && !noCollisionFurnitureIds.Contains(furnitureName))
            {
                var colliding = Helper.GetCollidingObjects(furnitureTemplate.GetGameObject());
                collides = colliding.Where(x => !(Helper.IsTerrain(x) || Helper.IsOcean(x))).Any();
            }

            if (!collides)
            {
                var furniture = FurnitureFactory.GetFurniture(furnitureName);
                furniture.SetPosition(pos);
                furniture.SetRotation(Quaternion.AngleAxis(furnitureYaw, Vector3.up) * Quaternion.AngleAxis(furniturePitch, Vector3.forward));
                furniture.SetIsPlaced(true);
                furniture.SetIsBuilt(true);
            }
        }
    }

    private void ResetBiomes()
    {
        // A fresh array starts with every cell at the enum's default value, and the texture is
        // rebuilt from it.
        splatTex = new Texture2D(32, 32);
        biomes = new Biome[32, 32];
        ApplyBiomes();
    }

    private void PaintBiome(GridPoint point)
    {
        // Clamps the grid point to 0..31 on each axis and mirrors it: point x 5 becomes column 26,
        // and any x above 31 lands in column 0.
        var x = 31 - Mathf.Max(Mathf.Min(point.x, 31), 0);
        var z = 31 - Mathf.Max(Mathf.Min(point.z, 31), 0);
        biomes[z, x] = paintableBiomes[biomeDropdown.value];
        ApplyBiomes();
    }

    private void ApplyBiomes()
    {
        Color[] pixels = new Color[32 * 32];
        for (int z = 0; z < 32; z++)
        {
            for (int x = 0; x < 32; x++)
            {
                // Row-major, as SetPixels expects; a cell is white only when WorldCreator counts
                // its biome as a splat biome.
                pixels[z * 32 + x] = WorldCreator.IsSplatBiome(biomes[z, x]) ? Color.white : Color.black;
            }
        }
        splatTex.SetPixels(pixels);
        splatTex.Apply();
        tinyTerrainMat.SetTexture("_SplatTex", splatTex);
    }

    private Vector3 GetFurniturePosition(GridPoint buildPoint, FurnitureDescription description)
    {
        Vector3 offset = Vector3.zero;

        // Brings yaw into the range 0 to 360 first: -90 gives (-90 + 360) % 360 = 270.
        var yaw = (furnitureYaw % 360 + 360) % 360;
        // Near 0 or 180 degrees the piece keeps its X and Z extents; near 90 or 270 they swap, and
        // exactly 45 falls into the swapped branch. A 2 by 1 piece at yaw 90 gets offset (0.5, 0,
        // 1), half its footprint from the cell's worldPos.
        if (yaw < 45 || yaw > 315 || (yaw < 225 && yaw > 135))
        {
            offset = new Vector3(description.dimensionsX / 2f, 0, description.dimensionsZ / 2f);
        }
        else
        {
            offset = new Vector3(description.dimensionsZ / 2f, 0, description.dimensionsX / 2f);
        }

        var pos = buildPoint.worldPos() + offset;
        return pos;
    }

    private void HandleRemoval(GridPoint buildPoint)
    {
        if (foliageToggle.isOn)
        {
            foliageManager.RemoveFoliage(buildPoint);
            return;
        }

        if (collisionBoxToggle.isOn)
        {
            worldPieceCollisionBoxes.Remove(buildPoint);
            return;
        }

        var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (furnitureSelectPanel.GetSelectedCode().StartsWith("ground"))
        {
            ray.origin += new Vector3(0, -20, 0);
        }
        // Every furniture piece hit along the ray is destroyed, not only the nearest; the preview
        // is skipped by comparing the object the helper returns with the template's object.
        var hits = Physics.RaycastAll(ray);
        foreach (var hit in hits)
        {
            var go = hit.collider.gameObject;
            var furnitureComp = Helper.GetComponentInHierarchy<FurnitureMonoBehaviour>(ref go);
            if (go != null && (furnitureTemplate == null || go != furnitureTemplate.GetGameObject()))
            {
                furnitureComp.furniture.Destroy();
            }
        }
    }

    /// <summary>
    /// Keeps the given set itself rather than a copy, so later edits here change the caller's set.
    /// </summary>
    public void SetCollisionBoxes(HashSet<GridPoint> collisionBoxes)
    {
        this.worldPieceCollisionBoxes = collisionBoxes;
    }

    /// <summary>
    /// ApplyBiomes reads indices 0 to 31 on both axes, so the array must be at least 32 by 32.
    /// </summary>
    public void SetBiomes(Biome[,] biomes)
    {
        this.biomes = biomes;
        ApplyBiomes();
    }
}
