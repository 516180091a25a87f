using System.Linq;
using UnityEngine;

/// <summary>
/// Places, moves and deletes furniture. In Build mode a preview copy of the chosen piece follows
/// the cursor and a release over a free spot buys a new piece, placed as a ghost that colonists
/// then build. Outside Build mode a short click on a piece selects it, and holding the button on a
/// movable piece for more than 0.15 s picks it up (Move) until the release puts it down. In Delete
/// mode a click removes the piece.
/// </summary>
public class FurnitureBuildComponent : BuildComponent, EscapableMenu
{
    public CanvasHandler canvasHandler;
    public HumanManager humanManager;
    public ConstructionManager constructionManager;
    public GridManager gridManager;

    public FurnitureBuildMode buildMode { get; private set; }
    /// <summary>
    /// The piece the button went down on, kept while the button is held.
    /// </summary>
    public Furniture mouseOverFurniture { get; private set; }
    public float mouseOverClickTime { get; private set; }

    private FurnitureDescription description;
    /// <summary>
    /// The preview copy while building, the piece itself while moving.
    /// </summary>
    private Furniture preview;
    private bool? previewPlaceable;
    private float yaw;
    /// <summary>
    /// The wall a wall part would go into; it shows the part's door or window opening meanwhile.
    /// </summary>
    private Wall hoverWall;
    private Vector3 moveStartPosition;
    private Quaternion moveStartRotation;
    private Wall moveStartWall;
    private bool pressedOverUI;

    /// <summary>
    /// gridPos is the centre of the cell under the cursor. An odd size stays centred on that cell
    /// and an even size moves half a cell on, so the piece covers whole cells; centered (half-grid
    /// placing) keeps gridPos as the centre.
    /// </summary>
    public static Vector3 GetFurniturePosition(Vector3 gridPos, int sizeX, int sizeZ, bool centered)
    {
        if (centered)
        {
            return gridPos;
        }
        return gridPos + new Vector3(sizeX % 2 == 0 ? 0.5f : 0f, 0f, sizeZ % 2 == 0 ? 0.5f : 0f);
    }

    private void Update()
    {
        // Clicks that start on the interface (e.g. on a build menu icon) never place or delete.
        if (Input.GetButtonDown("Fire1"))
        {
            pressedOverUI = canvasHandler.CheckForMouseHover();
        }

        if (GameState.Instance.gameMode != GameMode.Build && (buildMode == FurnitureBuildMode.Build || buildMode == FurnitureBuildMode.Delete))
        {
            SetNotBuildingOrDeletingFurniture();
        }

        bool released = !Input.GetButton("Fire1") && !Input.GetButtonUp("Fire1");
        if (buildMode == FurnitureBuildMode.None && mouseOverFurniture != null)
        {
            if (released || !mouseOverFurniture.IsValid())
            {
                mouseOverFurniture = null;
            }
            else if (Time.unscaledTime - mouseOverClickTime > 0.15f && mouseOverFurniture.GetDescription().movable)
            {
                StartMoving(mouseOverFurniture);
            }
        }
        // A release that ClickHandler did not pass on (e.g. during a modal dialog) still ends a move.
        if (buildMode == FurnitureBuildMode.Move && released)
        {
            FinishMoving();
        }

        if (buildMode == FurnitureBuildMode.Build || buildMode == FurnitureBuildMode.Move)
        {
            UpdatePlacement();
        }
    }

    public void SetBuildingFurniture(string furnitureName)
    {
        SetNotBuildingOrDeletingFurniture();
        description = FurnitureFactory.GetFurnitureDescription(furnitureName);
        preview = FurnitureFactory.GetFurniture(furnitureName);
        preview.SetCollisionEnabled(false);
        previewPlaceable = null;
        yaw = 0f;
        buildMode = FurnitureBuildMode.Build;
        buildSelectPanel.SetIconSelected(furnitureName);
        IngameMainMenuHandler.escapableMenus.Add(this);
        UIAudioSource.PlayAudioClip(UISound.TakeFurniture);
        UpdatePlacement();
    }

    public void SetDeleteMode()
    {
        SetNotBuildingOrDeletingFurniture();
        buildMode = FurnitureBuildMode.Delete;
        IngameMainMenuHandler.escapableMenus.Add(this);
    }

    /// <summary>
    /// Ends building or deleting; a move in progress is left to its release.
    /// </summary>
    public void SetNotBuildingOrDeletingFurniture()
    {
        if (buildMode == FurnitureBuildMode.Move)
        {
            return;
        }
        if (buildMode == FurnitureBuildMode.Delete)
        {
            buildSelectPanel.SetDeleteModeButton(false);
        }
        if (preview != null)
        {
            preview.Destroy();
            preview = null;
        }
        SetHoverWall(null);
        buildMode = FurnitureBuildMode.None;
        buildSelectPanel.SetIconSelected(null);
        IngameMainMenuHandler.escapableMenus.Remove(this);
    }

    public bool Escape()
    {
        bool wasActive = buildMode == FurnitureBuildMode.Build || buildMode == FurnitureBuildMode.Delete;
        SetNotBuildingOrDeletingFurniture();
        return wasActive;
    }

    /// <summary>
    /// Wall parts turn round within their wall; other pieces turn a quarter.
    /// </summary>
    public void RotateFurniture(bool clockwise)
    {
        if (buildMode != FurnitureBuildMode.Build && buildMode != FurnitureBuildMode.Move)
        {
            return;
        }
        yaw = ((yaw + (description.isWallPartCached ? 180f : 90f) * (clockwise ? 1 : -1)) % 360f + 360f) % 360f;
        UIAudioSource.PlayAudioClip(UISound.RotateFurniture);
    }

    public override bool CanSwitchToHuman()
    {
        return buildMode != FurnitureBuildMode.Move;
    }

    /// <summary>
    /// Takes the press when it is on a clickable piece (outside Build mode).
    /// </summary>
    public override bool HandleMouseDown()
    {
        mouseOverFurniture = GetFurnitureUnderMouse();
        mouseOverClickTime = Time.unscaledTime;
        return mouseOverFurniture != null;
    }

    public override void HandleMouseUp()
    {
        switch (buildMode)
        {
            case FurnitureBuildMode.Build:
                if (!pressedOverUI)
                {
                    PlaceFurniture();
                }
                break;
            case FurnitureBuildMode.Delete:
                if (!pressedOverUI)
                {
                    DeleteFurnitureUnderMouse();
                }
                break;
            case FurnitureBuildMode.Move:
                FinishMoving();
                break;
            default:
                if (mouseOverFurniture != null && mouseOverFurniture.IsValid())
                {
                    canvasHandler.SelectFurniture(mouseOverFurniture);
                }
                break;
        }
        mouseOverFurniture = null;
    }

    /// <summary>
    /// A right click puts the chosen piece or the delete tool away.
    /// </summary>
    public override void HandleRightMouseDown()
    {
        if (buildMode == FurnitureBuildMode.Build || buildMode == FurnitureBuildMode.Delete)
        {
            SetNotBuildingOrDeletingFurniture();
        }
    }

    private void UpdatePlacement()
    {
        Quaternion rotation = Quaternion.Euler(0f, yaw, 0f);
        Vector3 position;
        if (description.isWallPartCached)
        {
            Wall wall = GetWallUnderMouse();
            SetHoverWall(wall != null && (wall == moveStartWall || wall.CanAddWallPart(description)) ? wall : null);
            position = hoverWall != null ? hoverWall.transform.position : BuildRaycaster.GetRayHitPosition(false, description.buildHeight);
            if (hoverWall != null)
            {
                rotation = hoverWall.transform.rotation * rotation;
            }
        }
        else if (description.isPillar)
        {
            // Pillars stand on the grid corners where walls meet.
            position = BuildRaycaster.GetBuildPosition(true, description.buildHeight).worldPos();
        }
        else
        {
            // A quarter turn swaps the sides of the footprint.
            bool turned = Mathf.RoundToInt(yaw / 90f) % 2 != 0;
            bool halfGrid = gridManager.useHalfGrid;
            position = GetFurniturePosition(BuildRaycaster.GetBuildPositionVector(false, description.buildHeight, halfGrid: halfGrid),
                turned ? description.dimensionsZ : description.dimensionsX, turned ? description.dimensionsX : description.dimensionsZ, halfGrid);
        }
        preview.SetPosition(position);
        preview.SetRotation(rotation);

        // The preview turns red where a release would be refused.
        bool placeable = buildMode == FurnitureBuildMode.Build && IsPlaceable();
        if (buildMode == FurnitureBuildMode.Build && placeable != previewPlaceable)
        {
            previewPlaceable = placeable;
            foreach (MeshRenderer meshRenderer in preview.GetGameObject().GetComponentsInChildren<MeshRenderer>())
            {
                meshRenderer.materials = Enumerable.Repeat(placeable ? ghostMaterial : redGhostMaterial, meshRenderer.materials.Length).ToArray();
            }
        }
    }

    /// <summary>
    /// A piece may overlap the terrain, colonists, floors (unless it is dug into the earth) and, for
    /// wall parts and pillars, walls. Wall parts need a wall, some pieces need a room, and nothing
    /// goes over water.
    /// </summary>
    private bool IsPlaceable()
    {
        Vector3 position = preview.GetPosition();
        if (description.isWallPartCached && hoverWall == null || description.onlyInRoom && !constructionManager.IsInRoom(position) || !Helper.IsPointOverTerrain(position))
        {
            return false;
        }
        return description.collider == null || Helper.GetCollidingObjects(preview.GetGameObject()).All(x =>
            x.transform.root == preview.GetTransform() || Helper.IsTerrain(x) ||
            x.GetComponent<Floor>() != null && !description.inEarth ||
            x.GetComponent<Wall>() != null && (description.isWallPartCached || description.isPillar) ||
            x.transform.root.GetComponent<HumanMonoBehaviour>() != null);
    }

    /// <summary>
    /// Buys a new piece at the preview's place and rotation; the preview stays for the next one.
    /// </summary>
    private void PlaceFurniture()
    {
        if (!IsPlaceable())
        {
            SmallMessagePanel.ShowMessage(Localization.GetText("placeBlocked"), 2f);
            UIAudioSource.PlayAudioClip(UISound.Error);
            return;
        }
        if (!description.BuyFurniture())
        {
            SmallMessagePanel.ShowMessage(Localization.GetText("notEnoughResources"), 2f);
            UIAudioSource.PlayAudioClip(UISound.Error);
            return;
        }
        Furniture furniture = FurnitureFactory.GetFurniture(description.name);
        furniture.SetPosition(preview.GetPosition());
        furniture.SetRotation(preview.GetRotation());
        furniture.SetOwner(humanManager.colonyFaction);
        furniture.SetIsPlaced(true);
        if (hoverWall != null)
        {
            furniture.GetModule<WallPartModule>().SetWall(hoverWall);
        }
        // The wall now holds the part, so the opening no longer needs the preview override.
        SetHoverWall(null);
        tutorialManager.HasBuiltFurniture(furniture);
        UIAudioSource.PlayAudioClip(UISound.PlaceFurniture);
        if (description.costCounts.Sum() > 0)
        {
            FloatingTextManager.ShowText("-" + Helper.GetResourceCostString(description.GetResourceCosts()), furniture.GetPosition(), 3f, Vector3.up, Color.white);
        }
    }

    /// <summary>
    /// Destroying a piece that is not built yet refunds its cost (Furniture.OnDestroy).
    /// </summary>
    private void DeleteFurnitureUnderMouse()
    {
        Furniture furniture = GetFurnitureUnderMouse();
        if (furniture == null || !furniture.GetDescription().movable)
        {
            UIAudioSource.PlayAudioClip(UISound.Error);
            return;
        }
        furniture.Destroy();
        UIAudioSource.PlayAudioClip(UISound.TakeFurniture);
    }

    /// <summary>
    /// The piece leaves its room and cell while carried and stops colliding with the cursor ray.
    /// </summary>
    private void StartMoving(Furniture furniture)
    {
        preview = furniture;
        description = furniture.GetDescription();
        moveStartPosition = furniture.GetPosition();
        moveStartRotation = furniture.GetRotation();
        moveStartWall = description.isWallPartCached ? furniture.GetModule<WallPartModule>().wall : null;
        yaw = description.isWallPartCached ? 0f : furniture.GetRotation().eulerAngles.y;
        furniture.SetIsPlaced(false);
        furniture.SetCollisionEnabled(false);
        buildMode = FurnitureBuildMode.Move;
        UIAudioSource.PlayAudioClip(UISound.TakeFurniture);
    }

    /// <summary>
    /// Puts the piece down where it is, or back where it came from when that spot is refused.
    /// </summary>
    private void FinishMoving()
    {
        if (IsPlaceable())
        {
            if (hoverWall != null)
            {
                preview.GetModule<WallPartModule>().SetWall(hoverWall);
            }
            tutorialManager.HasMovedFurniture();
            UIAudioSource.PlayAudioClip(UISound.PlaceFurniture);
        }
        else
        {
            preview.SetPosition(moveStartPosition);
            preview.SetRotation(moveStartRotation);
            UIAudioSource.PlayAudioClip(UISound.Error);
        }
        SetHoverWall(null);
        preview.SetCollisionEnabled(true);
        preview.SetIsPlaced(true);
        preview = null;
        moveStartWall = null;
        mouseOverFurniture = null;
        buildMode = FurnitureBuildMode.None;
    }

    private void SetHoverWall(Wall wall)
    {
        if (hoverWall == wall)
        {
            return;
        }
        if (hoverWall != null)
        {
            hoverWall.SetTempSuffixOverride(null);
        }
        hoverWall = wall;
        if (hoverWall != null && description.isDoorOrWindowCached)
        {
            hoverWall.SetTempSuffixOverride(description.wallSuffixCached);
        }
    }

    /// <summary>
    /// The wall on the grid line nearest to the cursor: x-direction walls lie on whole z values,
    /// z-direction walls on whole x values.
    /// </summary>
    private Wall GetWallUnderMouse()
    {
        Vector3 point = BuildRaycaster.GetRayHitPosition(false, 0f);
        bool xDirection = Mathf.Abs(point.z - Mathf.Round(point.z)) < Mathf.Abs(point.x - Mathf.Round(point.x));
        GridPoint gridPoint = xDirection
            ? new GridPoint(Mathf.FloorToInt(point.x), 0, Mathf.RoundToInt(point.z))
            : new GridPoint(Mathf.RoundToInt(point.x), 0, Mathf.FloorToInt(point.z));
        return constructionManager.DoesWallExistAt(gridPoint, xDirection) ? constructionManager.GetWallAt(gridPoint, xDirection) : null;
    }

    private Furniture GetFurnitureUnderMouse()
    {
        foreach (RaycastHit hit in Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition)).OrderBy(h => h.distance))
        {
            GameObject hitObject = hit.collider.gameObject;
            FurnitureMonoBehaviour furnitureMonoBehaviour = Helper.GetComponentInHierarchy<FurnitureMonoBehaviour>(ref hitObject);
            if (furnitureMonoBehaviour != null && furnitureMonoBehaviour.furniture != preview && furnitureMonoBehaviour.furniture.GetDescription().clickable)
            {
                return furnitureMonoBehaviour.furniture;
            }
        }
        return null;
    }
}
