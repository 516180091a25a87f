/*
 * Lets the player drag out walls and floors on the build grid, and drag over existing ones to tear
 * them down. SetConstruction or SetDeleteMode arms the tool. Every frame, Update follows the build
 * raycaster, moving the indicators and resizing a ghost while a drag is active. Mouse down stores
 * the drag start in initialPosition, and mouse up checks the area, charges resources and hands
 * each grid cell to the construction manager. The drag end is never passed around: GetWallPoints,
 * GetFloorPoints and the Confirm methods read it back from the indicator transforms that Update
 * positioned. Demolition sums the resources returned for each removed cell and credits them to the
 * game state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Two modes drive the behaviour. permanentBuildMode is the armed tool: None for building, or one
/// of the destroy modes. currentBuildMode is the drag in progress and is None between drags.
/// </summary>
public class ConstructionBuildComponent : BuildComponent, EscapableMenu
{
    public ConstructionManager constructionManager;

    // construction building properties
    private ConstructionDescription constructionDesc;
    /// <summary>
    /// Grid cell where the current drag began. ConfirmWallAction moves it along the wall while
    /// iterating, so it only holds the drag start until the drag ends; each new drag sets it again.
    /// </summary>
    private GridPoint initialPosition;
    /// <summary>
    /// Set to a destroy mode by SetDeleteMode and reset by SetConstruction. None means a left click
    /// builds the selected construction.
    /// </summary>
    public ConstructionBuildMode permanentBuildMode { get; private set; }
    /// <summary>
    /// True while a construction or delete tool is armed. Update clears it whenever the game leaves
    /// build mode, which also cancels any drag in the same frame.
    /// </summary>
    private bool isInBuildingMode;
    /// <summary>
    /// Drag in progress, None between drags. HandleMouseDown and HandleRightMouseDown refuse to
    /// start a new drag until it is back to None.
    /// </summary>
    private ConstructionBuildMode currentBuildMode;

    // wall properties
    public GameObject wallIndicator;
    public GameObject ghostWall;
    public ResourcesPopup wallResourcesPopup;
    /// <summary>
    /// Axis of the dragged wall, chosen in UpdateGhostWall from the larger of the x and z offsets.
    /// It is read later to count, create and destroy segments.
    /// </summary>
    private bool wallXDirection;
    /// <summary>
    /// Segment count of the ghost wall, kept only to detect changes for the step sound.
    /// </summary>
    private int wallLength;

    // floor properties
    public GameObject floorIndicator;
    public GameObject ghostFloor;
    public ResourcesPopup floorResourcesPopup;
    /// <summary>
    /// Last floor rectangle size per axis, kept only to detect changes for the step sound.
    /// </summary>
    private int floorXLength;
    private int floorZLength;

    private void Start()
    {
        currentBuildMode = ConstructionBuildMode.None;
        permanentBuildMode = ConstructionBuildMode.None;
    }

    /// <summary>
    /// Runs every frame. It shows or hides indicators, ghosts and resource popups from the current
    /// state. While armed, it tracks the hover cell, resizes the ghost of an active drag, and tints
    /// the ghost red when mouse up would refuse the placement for collision or terrain reasons.
    /// </summary>
    private void Update()
    {
        // An open modal cancels any drag but leaves the selected tool armed.
        if (ModalManager.IsModal())
        {
            AbortBuilding();
            return;
        }

        if (GameState.Instance.gameMode != GameMode.Build)
        {
            isInBuildingMode = false;
        }

        // show indicators
        wallIndicator.SetActive(isInBuildingMode && (constructionDesc != null && constructionDesc.buildType == ConstructionBuildType.Wall
                                || permanentBuildMode == ConstructionBuildMode.DestroyingWall));
        // An indicator shows when the tool is armed with a construction of the matching type or
        // with the matching delete tool.
        floorIndicator.SetActive(isInBuildingMode && (constructionDesc != null && constructionDesc.buildType == ConstructionBuildType.Floor 
                                || permanentBuildMode == ConstructionBuildMode.DestroyingFloor));
        
        // show ghosts 
        ghostWall.SetActive(isInBuildingMode &&
                                    (currentBuildMode == ConstructionBuildMode.BuildingWall ||
                                     currentBuildMode == ConstructionBuildMode.DestroyingWall));
        // Ghosts appear only during a drag, both while building and while demolishing.
        bool ghostFloorActive = isInBuildingMode &&
                                    (currentBuildMode == ConstructionBuildMode.BuildingFloor ||
                                     currentBuildMode == ConstructionBuildMode.DestroyingFloor);
        ghostFloor.SetActive(ghostFloorActive);

        // Resource popups appear only while building, not while demolishing.
        wallResourcesPopup.gameObject.SetActive(currentBuildMode == ConstructionBuildMode.BuildingWall);
        floorResourcesPopup.gameObject.SetActive(currentBuildMode == ConstructionBuildMode.BuildingFloor);

        if (!isInBuildingMode)
        {
            currentBuildMode = ConstructionBuildMode.None;
            return;
        }

        // Both indicators sit on the hover cell. SetIsDeletingWall and SetIsDeletingFloor later
        // read the drag start back from the wall indicator's position.
        GridPoint hoverPos = BuildRaycaster.GetBuildPosition(true, 0f);
        floorIndicator.transform.position = hoverPos.worldPos();
        wallIndicator.transform.position = hoverPos.worldPos();

        bool playStepSound = false;
        // update ghost
        if (currentBuildMode == ConstructionBuildMode.BuildingWall || currentBuildMode == ConstructionBuildMode.DestroyingWall)
        {
            playStepSound = UpdateGhostWall(hoverPos);
        }
        else if (currentBuildMode == ConstructionBuildMode.BuildingFloor || currentBuildMode == ConstructionBuildMode.DestroyingFloor)
        {
            playStepSound = UpdateGhostFloor(hoverPos);
        }
        // The step sound plays once in each frame where the ghost's integer size changed.
        if(playStepSound)
        {
            UIAudioSource.PlayAudioClip(UISound.ConstructionStep);
        }

        if (currentBuildMode == ConstructionBuildMode.BuildingWall)
        {
            wallResourcesPopup.UpdateValues(constructionDesc, GetWallParts());
            // These are the same collision and terrain checks HandleMouseUp applies before buying,
            // so a red ghost predicts a refusal of the placement.
            if (IsWallPlaceable() && IsWallOverTerrain())
            {
                ghostWall.transform.GetChild(0).GetComponent<MeshRenderer>().material = ghostMaterial;
            }
            else
            {
                ghostWall.transform.GetChild(0).GetComponent<MeshRenderer>().material = redGhostMaterial;
            }
        }
        else if (currentBuildMode == ConstructionBuildMode.BuildingFloor)
        {
            floorResourcesPopup.UpdateValues(constructionDesc, GetFloorParts());
            if (IsFloorPlaceable() && IsFloorOverTerrain())
            {
                ghostFloor.transform.GetChild(0).GetComponent<MeshRenderer>().material = ghostMaterial;
            }
            else
            {
                ghostFloor.transform.GetChild(0).GetComponent<MeshRenderer>().material = redGhostMaterial;
            }
        }
    }

    /**
     * hoverPos will get adjusted to forge a line
     * returns true if wall-length changed
     */
    private bool UpdateGhostWall(GridPoint hoverPos)
    {
        // Sets the wall's axis and size from the drag start to the hover cell. It also snaps the
        // wall indicator onto that axis, so the indicator marks the end that ConfirmWallAction and
        // GetWallPoints later read. For example, dragging from x = 3 to x = 6 gives length 3;
        // moving on to x = 7 gives length 4, so the method returns true.
        bool playSound = false;

        // Equal absolute offsets, including no movement at all, pick the z axis, because the
        // comparison below is strict.
        float xDelta = hoverPos.x - initialPosition.x;
        float zDelta = hoverPos.z - initialPosition.z;
        // decide direction
        wallXDirection = Mathf.Abs(xDelta) > Mathf.Abs(zDelta);

        // Fallback dimensions, used while demolishing or when no description is set. Building
        // derives them from the description's wall thickness and height instead.
        float wallThickness = 6.3f;
        float wallHeight = 1.2608696f;
        if (currentBuildMode == ConstructionBuildMode.BuildingWall || currentBuildMode == ConstructionBuildMode.BuildingFortification)
        {
            if (constructionDesc != null)
            {
                wallThickness = constructionDesc.GetWallThickness() * 10f + 0.3f;
                wallHeight = constructionDesc.GetWallHeight() / 2.3f;
            }
        }


        if (wallXDirection)
        {
            // set z to initial z
            hoverPos.z = initialPosition.z;

            // The signed offset becomes the x scale, so dragging toward negative x flips the ghost
            // to that side of the start.
            ghostWall.transform.rotation = Quaternion.identity;
            ghostWall.transform.localScale = new Vector3(xDelta, wallHeight, wallThickness);
            int newWallLength = (int)Mathf.Abs(xDelta);
            if (newWallLength != wallLength)
                playSound = true;
            wallLength = newWallLength;
        }
        else
        {
            // set x to initial x
            hoverPos.x = initialPosition.x;

            ghostWall.transform.rotation = Quaternion.Euler(0, 90, 0);
            // Rotating 90 degrees about y turns local +x into world -z, so scaling by -zDelta
            // makes the ghost run toward the cursor along z.
            ghostWall.transform.localScale = new Vector3(-zDelta, wallHeight, wallThickness);

            int newWallLength = (int)Mathf.Abs(zDelta);
            if (newWallLength != wallLength)
                playSound = true;
            wallLength = newWallLength;
        }

        // The indicator moves to the snapped point, replacing the raw hover cell that Update set.
        ghostWall.transform.position = initialPosition.worldPos();
        wallIndicator.transform.position = hoverPos.worldPos();

        // A zero-length wall hides the ghost that Update just activated, so nothing is drawn under
        // the cursor.
        if (wallLength < 0.5f)
        {
            ghostWall.SetActive(false);
        }
        return playSound;
    }

    /**
     * returns true if floor size changed
     */
    private bool UpdateGhostFloor(GridPoint hoverPos)
    {
        // Stretches the ghost floor over the rectangle between the drag start and the hover cell.
        // Returns true when either side's integer length changes, e.g. growing from 2 by 3 to 2 by
        // 4 cells.
        bool playSound = false;

        float xDelta = hoverPos.x - initialPosition.x;
        float zDelta = hoverPos.z - initialPosition.z;

        // move initial position
        ghostFloor.transform.position = initialPosition.worldPos();
        // A zero offset would give the ghost a zero scale on that axis, so 0.01 is used instead.
        // Signed offsets let the rectangle grow to either side of the start.
        ghostFloor.transform.localScale = new Vector3(xDelta == 0f ? 0.01f : xDelta, 1, zDelta == 0f ? 0.01f : zDelta);

        int newXLength = (int)Mathf.Abs(xDelta);
        int newZLength = (int)Mathf.Abs(zDelta);
        if (newXLength != floorXLength || newZLength != floorZLength)
            playSound = true;
        floorXLength = newXLength;
        floorZLength = newZLength;

        return playSound;
    }

    /// <summary>
    /// Tints the first material of every indicator segment. Each indicator turns reddish while its
    /// own delete tool is armed and is white otherwise.
    /// </summary>
    private void UpdateIndicatorColor()
    {
        Color deleteColor = new Color(1f, 0.35f, 0.35f);
        Color color = permanentBuildMode == ConstructionBuildMode.DestroyingWall ? deleteColor : Color.white;

        // set wall indicator color
        foreach (Transform segment in wallIndicator.transform)
        {
            if (segment.gameObject.GetComponent<MeshRenderer>() != null)
            {
                // Renderer.materials returns an array of material instances, so the array is
                // edited and then assigned back to the renderer.
                Material[] materials = segment.gameObject.GetComponent<MeshRenderer>().materials;
                materials[0].SetColor("_Color", color);
                segment.gameObject.GetComponent<MeshRenderer>().materials = materials;
            }
        }

        // set floor indicator color
        foreach (Transform segment in floorIndicator.transform)
        {
            Color floorColor = permanentBuildMode == ConstructionBuildMode.DestroyingFloor ? deleteColor : Color.white;
            if (segment.gameObject.GetComponent<MeshRenderer>() != null)
            {
                Material[] materials = segment.gameObject.GetComponent<MeshRenderer>().materials;
                materials[0].SetColor("_Color", floorColor);
                segment.gameObject.GetComponent<MeshRenderer>().materials = materials;
            }
        }
    }

    /// <summary>
    /// Switching away is refused in the middle of a drag.
    /// </summary>
    public override bool CanSwitchToHuman()
    {
        return currentBuildMode == ConstructionBuildMode.None;
    }

    /// <summary>
    /// Placement is blocked only by colliding furniture whose description is marked inEarth. Any
    /// other collider, or no collision at all, passes.
    /// </summary>
    private bool IsFloorPlaceable()
    {
        return Helper.GetCollidingObjects(ghostFloor.transform.GetChild(0).gameObject).All(x =>
            x.GetComponent<FurnitureMonoBehaviour>() == null ||
            !x.GetComponent<FurnitureMonoBehaviour>().furniture.GetDescription().inEarth);
    }

    /// <summary>
    /// Every covered cell's centred world position must lie over terrain. An empty rectangle
    /// passes, because All is true on an empty sequence.
    /// </summary>
    private bool IsFloorOverTerrain()
    {
        return GetFloorPoints().All(x => Helper.IsPointOverTerrain(x.worldPosCentered()));
    }

    /// <summary>
    /// Stricter than the floor check: a wall may only overlap terrain, pillar furniture, other
    /// walls, floors, and objects whose root carries a HumanMonoBehaviour. Any other collider
    /// blocks it.
    /// </summary>
    private bool IsWallPlaceable()
    {
        return Helper.GetCollidingObjects(ghostWall.transform.GetChild(0).gameObject).All(x => 
                Helper.IsTerrain(x) || 
                (x.GetComponent<FurnitureMonoBehaviour>() != null && x.GetComponent<FurnitureMonoBehaviour>().furniture.GetDescription().isPillar) || 
                x.GetComponent<Wall>() != null || x.GetComponent<Floor>() != null ||
                x.transform.root.gameObject.GetComponent<HumanMonoBehaviour>() != null);
    }

    /// <summary>
    /// Same terrain test as for floors, but it checks worldPos rather than worldPosCentered.
    /// </summary>
    private bool IsWallOverTerrain()
    {
        return GetWallPoints().All(x => Helper.IsPointOverTerrain(x.worldPos()));
    }

    /// <summary>
    /// Counts only cells without a wall of the same orientation. A wall drawn across 4 cells with 1
    /// already built therefore costs 3 parts. Both the popup and the purchase use this count.
    /// </summary>
    private int GetWallParts()
    {
        int numParts = 0;
        foreach (var gridPoint in GetWallPoints())
        {
            if (!constructionManager.DoesWallExistAt(gridPoint, wallXDirection))
            {
                numParts++;
            }
        }
        return numParts;
    }

    /// <summary>
    /// Counts only cells without a floor. A 3 by 2 rectangle that overlaps 2 existing floors costs
    /// 4 parts.
    /// </summary>
    private int GetFloorParts()
    {
        int numParts = 0;
        foreach (var gridPoint in GetFloorPoints())
        {
            if (!constructionManager.DoesFloorExistAt(gridPoint))
            {
                numParts++;
            }
        }
        return numParts;
    }

    /// <summary>
    /// A null name disarms the tool and removes this component from the escape list. Any other name
    /// loads its description and arms building. Both paths clear the delete tool and any drag, then
    /// update the selection panel and the indicator tints.
    /// </summary>
    public void SetConstruction(string name)
    {
        permanentBuildMode = ConstructionBuildMode.None;
        currentBuildMode = ConstructionBuildMode.None;
        if (name == null)
        {
            isInBuildingMode = false;
            IngameMainMenuHandler.escapableMenus.Remove(this);
        }
        else
        {
            constructionDesc = ConstructionDescription.GetDescription(name);
            UIAudioSource.PlayAudioClip(UISound.TakeFurniture);
            isInBuildingMode = true;
            IngameMainMenuHandler.escapableMenus.Add(this);
        }

        buildSelectPanel.SetIconSelected(name);
        buildSelectPanel.SetDeleteModeButton(false);
        UpdateIndicatorColor();
    }

    /// <summary>
    /// Disarms the tool and reports whether a delete tool was active before doing so.
    /// </summary>
    public bool Escape()
    {
        bool wasDeleteToolActive = permanentBuildMode != ConstructionBuildMode.None;
        SetConstruction(null);
        return wasDeleteToolActive;
    }

    /// <summary>
    /// Only the Wall and Floor categories change the delete tool. Any other category still arms the
    /// component, keeping the previous permanentBuildMode.
    /// </summary>
    public void SetDeleteMode(BuildSelectCategoryType categoryType)
    {
        if(categoryType == BuildSelectCategoryType.Wall) {
            permanentBuildMode = ConstructionBuildMode.DestroyingWall;
        } 
        else if (categoryType == BuildSelectCategoryType.Floor)
        {
            permanentBuildMode = ConstructionBuildMode.DestroyingFloor;
        }
        isInBuildingMode = true;
        IngameMainMenuHandler.escapableMenus.Add(this);
        UpdateIndicatorColor();
    }

    public void SetNotDeleteMode()
    {
        permanentBuildMode = ConstructionBuildMode.None;
        SetConstruction(null);
    }

    /// <summary>
    /// Starts a drag and returns true if the click was taken. Building needs a selected description
    /// and an armed tool; the ghost turns half-transparent white, and the drag starts at the hover
    /// cell. In delete modes the drag starts at the current indicator cell. A click during a drag
    /// is refused.
    /// </summary>
    public override bool HandleMouseDown()
    {
        if (currentBuildMode != ConstructionBuildMode.None)
        {
            return false;
        }
        if(permanentBuildMode == ConstructionBuildMode.None)
        {
            // building
            if(constructionDesc == null || !isInBuildingMode)
            {
                return false;
            }
            if(constructionDesc.buildType == ConstructionBuildType.Floor)
            {
                currentBuildMode = ConstructionBuildMode.BuildingFloor;
                ghostFloor.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(1f, 1f, 1f, 0.5f));
            }
            else if(constructionDesc.buildType == ConstructionBuildType.Wall)
            {
                currentBuildMode = ConstructionBuildMode.BuildingWall;
                ghostWall.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(1f, 1f, 1f, 0.5f));
            }
            initialPosition = BuildRaycaster.GetBuildPosition(true, 0f);
            UIAudioSource.PlayAudioClip(UISound.ConstructionStart);
        } 
        else if(permanentBuildMode == ConstructionBuildMode.DestroyingFloor)
        {
            // delete
            SetIsDeletingFloor();
        }
        else if(permanentBuildMode == ConstructionBuildMode.DestroyingWall)
        {
            SetIsDeletingWall();
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Ends a drag. A build passes three checks in order: no blocking collider, over terrain, and
    /// resources bought. Each failure shows its own message and plays the error sound, and the drag
    /// ends either way. In delete modes the demolition is carried out.
    /// </summary>
    public override void HandleMouseUp()
    {
        switch(permanentBuildMode)
        {
            case ConstructionBuildMode.None:
                if(currentBuildMode == ConstructionBuildMode.BuildingWall)
                {
                    if(IsWallPlaceable())
                    {
                        if(IsWallOverTerrain())
                        {
                            int parts = GetWallParts();
                            if(constructionDesc.Buy(parts))
                            {
                                ConfirmWallAction(build: true);
                                UIAudioSource.PlayAudioClip(UISound.ConstructionDone);
                                FloatingTextManager.ShowText("-" + constructionDesc.GetResourceCostString(parts), wallIndicator.transform.position, 3f, Vector3.up, Color.white);
                            }
                            else
                            {
                                SmallMessagePanel.ShowMessage(Localization.GetText("notEnoughResources"), 2f);
                                UIAudioSource.PlayAudioClip(UISound.Error);
                            }
                        }
                        else
                        {
                            SmallMessagePanel.ShowMessage(Localization.GetText("cantBuildThisCloseToWater"), 2f);
                            UIAudioSource.PlayAudioClip(UISound.Error);
                        }
                    }
                    else
                    {
                        SmallMessagePanel.ShowMessage(Localization.GetText("placeBlocked"), 2f);
                        UIAudioSource.PlayAudioClip(UISound.Error);
                    }
                    
                    currentBuildMode = ConstructionBuildMode.None;
                }
                else if(currentBuildMode == ConstructionBuildMode.BuildingFloor)
                {
                    if(IsFloorPlaceable())
                    {
                        if (IsFloorOverTerrain())
                        {
                            int parts = GetFloorParts();
                            if (constructionDesc.Buy(parts))
                            {
                                ConfirmFloorAction(build: true);
                                UIAudioSource.PlayAudioClip(UISound.ConstructionDone);
                                FloatingTextManager.ShowText("-" + constructionDesc.GetResourceCostString(parts), floorIndicator.transform.position, 3f, Vector3.up, Color.white);
                            }
                            else
                            {
                                SmallMessagePanel.ShowMessage(Localization.GetText("notEnoughResources"), 2f);
                                UIAudioSource.PlayAudioClip(UISound.Error);
                            }
                        }
                        else
                        {
                            SmallMessagePanel.ShowMessage(Localization.GetText("cantBuildThisCloseToWater"), 2f);
                            UIAudioSource.PlayAudioClip(UISound.Error);
                        }
                    }
                    else
                    {
                        SmallMessagePanel.ShowMessage(Localization.GetText("placeBlocked"), 2f);
                        UIAudioSource.PlayAudioClip(UISound.Error);
                    }
                    
                    currentBuildMode = ConstructionBuildMode.None;
                }
                break;
            case ConstructionBuildMode.DestroyingWall:
            case ConstructionBuildMode.DestroyingFloor:
                HandleDeleteFinished();
                break;
        }
    }

    /// <summary>
    /// Cancels the drag without building anything; the selected tool stays armed.
    /// </summary>
    public void AbortBuilding()
    {
        currentBuildMode = ConstructionBuildMode.None;
    }

    /// <summary>
    /// Disarms the tool the same way Escape does.
    /// </summary>
    public void HandleDeleteKeyDown()
    {
        SetConstruction(null);
    }

    /// <summary>
    /// A right click starts a demolition drag for the selected construction's type. It is ignored
    /// during a drag or when no description has been loaded.
    /// </summary>
    public override void HandleRightMouseDown()
    {
        if (currentBuildMode != ConstructionBuildMode.None || constructionDesc == null)
        {
            return;
        }
        if(constructionDesc.buildType == ConstructionBuildType.Floor)
        {
            SetIsDeletingFloor();
        }
        else if(constructionDesc.buildType == ConstructionBuildType.Wall)
        {
            SetIsDeletingWall();
        }
    }

    /// <summary>
    /// Demolition starts at the cell under the wall indicator, which Update keeps on the hover cell
    /// while no drag is active. The floor ghost turns half-transparent red.
    /// </summary>
    private void SetIsDeletingFloor()
    {
        currentBuildMode = ConstructionBuildMode.DestroyingFloor;
        ghostFloor.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(1f, 0f, 0f, 0.5f));
        initialPosition = new GridPoint(wallIndicator.transform.position);
    }

    private void SetIsDeletingWall()
    {
        currentBuildMode = ConstructionBuildMode.DestroyingWall;
        ghostWall.transform.GetChild(0).gameObject.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(1f, 0f, 0f, 0.5f));
        initialPosition = new GridPoint(wallIndicator.transform.position);
    }

    /// <summary>
    /// Releasing the right button ends a demolition drag by the same path as a left release in
    /// delete mode.
    /// </summary>
    public override void HandleRightMouseUp()
    {
        HandleDeleteFinished();
    }

    /// <summary>
    /// Does nothing unless a demolition drag is active, so a right release after building is
    /// ignored.
    /// </summary>
    private void HandleDeleteFinished()
    {
        if(currentBuildMode == ConstructionBuildMode.DestroyingWall)
        {
            ConfirmWallAction(build: false);
            currentBuildMode = ConstructionBuildMode.None;
        }
        else if(currentBuildMode == ConstructionBuildMode.DestroyingFloor)
        {
            ConfirmFloorAction(build: false);
            currentBuildMode = ConstructionBuildMode.None;
        }
    }

    /// <summary>
    /// Builds or destroys every wall segment between the drag start and the wall indicator along
    /// wallXDirection. The end is the indicator coordinate plus 0.5, truncated, and the range is
    /// half-open. For example, start x = 5 with the indicator at x = 2.0 covers x = 2, 3 and 4, the
    /// same cells GetWallPoints returns. Resources from destroyed segments are summed per resource
    /// and credited through RetrieveResources.
    /// </summary>
    private void ConfirmWallAction(bool build)
    {
        if(build)
        {
            tutorialManager.HasBuiltConstruction();
        }
        Dictionary<Resource, int> retrievedResources = new Dictionary<Resource, int>();

        if (wallXDirection)
        {
            int end = (int)(wallIndicator.transform.position.x + 0.5);
            int from = Mathf.Min(initialPosition.x, end);
            int to = Mathf.Max(initialPosition.x, end);
            for (int x = from; x < to; x++)
            {
                // initialPosition serves as the loop cursor and is left at the last segment. Each
                // call to the manager receives a copy of it.
                initialPosition.x = x;
                if(build)
                {
                    constructionManager.CreateWallAt(initialPosition.copy(), wallXDirection, constructionDesc);
                }
                else
                {
                    // A null result is skipped. Otherwise each returned cost is added to its
                    // resource's total, e.g. two segments giving 4 of a resource each make 8.
                    IEnumerable<ResourceCost> wallResources = constructionManager.DestroyWallAt(initialPosition.copy(), wallXDirection);
                    if(wallResources != null)
                    {
                        foreach (ResourceCost resourceCost in wallResources)
                        {
                            if (!retrievedResources.ContainsKey(resourceCost.resource))
                            {
                                retrievedResources[resourceCost.resource] = 0;
                            }
                            retrievedResources[resourceCost.resource] += resourceCost.cost;
                        }
                    }
                }
            }
        }
        else
        {
            int end = (int)(wallIndicator.transform.position.z + 0.5);
            int from = Mathf.Min(initialPosition.z, end);
            int to = Mathf.Max(initialPosition.z, end);
            for (int z = from; z < to; z++)
            {
                initialPosition.z = z;
                if(build)
                {
                    constructionManager.CreateWallAt(initialPosition.copy(), wallXDirection, constructionDesc);
                }
                else
                {
                    IEnumerable<ResourceCost> wallResources = constructionManager.DestroyWallAt(initialPosition.copy(), wallXDirection);
                    if(wallResources != null)
                    {
                        foreach (ResourceCost resourceCost in wallResources)
                        {
                            if (!retrievedResources.ContainsKey(resourceCost.resource))
                            {
                                retrievedResources[resourceCost.resource] = 0;
                            }
                            retrievedResources[resourceCost.resource] += resourceCost.cost;
                        }
                    }
                }
            }
        }
        RetrieveResources(retrievedResources);
    }

    /// <summary>
    /// Builds or destroys a floor on every cell from GetFloorPoints. Resources of destroyed floors
    /// are summed the same way as for walls.
    /// </summary>
    private void ConfirmFloorAction(bool build)
    {
        if (build)
        {
            tutorialManager.HasBuiltConstruction();
        }

        Dictionary<Resource, int> retrievedResources = new Dictionary<Resource, int>();
        foreach (var gridPoint in GetFloorPoints())
        {
            if(build)
            {
                constructionManager.CreateFloorAt(gridPoint, constructionDesc);
            }
            else
            {
                IEnumerable<ResourceCost> floorResources = constructionManager.DestroyFloorAt(gridPoint);
                if(floorResources != null)
                {
                    foreach (ResourceCost resourceCost in floorResources)
                    {
                        if (!retrievedResources.ContainsKey(resourceCost.resource))
                        {
                            retrievedResources[resourceCost.resource] = 0;
                        }
                        retrievedResources[resourceCost.resource] += resourceCost.cost;
                    }
                }
            }
        }
        RetrieveResources(retrievedResources);
    }

    /// <summary>
    /// Converts each summed amount with GetIngameCostFloor, then shows one floating text at the
    /// wall indicator and adds every amount to the game state. After a build the dictionary is
    /// empty, so nothing is shown or added.
    /// </summary>
    private void RetrieveResources(Dictionary<Resource, int> retrievedResources)
    {
        // The keys are copied to a list so the loop does not enumerate the dictionary it is
        // writing to.
        List<Resource> keys = retrievedResources.Keys.ToList();
        foreach (Resource key in keys)
        {
            retrievedResources[key] = ConstructionDescription.GetIngameCostFloor(retrievedResources[key], 1);
        }

        if (retrievedResources.Values.Count() > 0)
        {
            FloatingTextManager.ShowText(Helper.GetResourceCostString(retrievedResources, factor: 1), wallIndicator.transform.position, 3f, Vector3.up, Color.white);
            foreach (KeyValuePair<Resource, int> retrievedResource in retrievedResources)
            {
                GameState.Instance.AddResource(retrievedResource.Key, retrievedResource.Value);
            }
        }
    }

    /// <summary>
    /// Lists the cells of the rectangle between the drag start and the floor indicator. Each axis
    /// is half-open, after rounding the indicator coordinate by adding 0.5 and truncating. For
    /// example, start (2, 1) with the indicator at (5.0, 3.0) gives x 2 to 4 and z 1 to 2, six
    /// cells in all. A zero width on either axis yields no cells.
    /// </summary>
    private List<GridPoint> GetFloorPoints()
    {
        List<GridPoint> gridPoints = new List<GridPoint>();
        int xEnd = (int)(floorIndicator.transform.position.x + 0.5);
        int zEnd = (int)(floorIndicator.transform.position.z + 0.5);
        int xFrom = Mathf.Min(initialPosition.x, xEnd);
        int xTo = Mathf.Max(initialPosition.x, xEnd);
        int zFrom = Mathf.Min(initialPosition.z, zEnd);
        int zTo = Mathf.Max(initialPosition.z, zEnd);
        for (int x = xFrom; x < xTo; x++)
        {
            for (int z = zFrom; z < zTo; z++)
            {
                gridPoints.Add(new GridPoint(x, 0, z));
            }
        }
        return gridPoints;
    }

    /// <summary>
    /// Lists the wall cells between the drag start and the wall indicator, on the axis chosen by
    /// wallXDirection. It uses the same rounding and half-open range as ConfirmWallAction: start z
    /// = 4 with the indicator at z = 1.0 gives z = 1, 2 and 3. A zero-length drag returns an empty
    /// list.
    /// </summary>
    private List<GridPoint> GetWallPoints()
    {
        int end = wallXDirection
                ? (int)(wallIndicator.transform.position.x + 0.5)
                : (int)(wallIndicator.transform.position.z + 0.5);

        List<GridPoint> gridPoints = new List<GridPoint>();
        if (wallXDirection && (end - initialPosition.x == 0) || !wallXDirection && (end - initialPosition.z == 0))
        {
            return gridPoints;
        }

        GridPoint point = initialPosition.copy();
        if (wallXDirection)
        {
            int from = Mathf.Min(end, point.x);
            int to = Mathf.Max(end, point.x);
            for (int x = from; x < to; x++)
            {
                point.x = x;
                gridPoints.Add(point);
            }
        }
        else
        {
            int from = Mathf.Min(end, point.z);
            int to = Mathf.Max(end, point.z);
            for (int z = from; z < to; z++)
            {
                point.z = z;
                gridPoints.Add(point);
            }
        }
        return gridPoints;
    }
}
