// Building jobs from the player's mouse and keys: construction menu, walls, fences, floors,
// fortifications, roofs, deleting, wall parts, the grid; household menu, placing, moving,
// deleting and selecting furniture; designating trees and rocks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class BuildingTests : IDisposable
{
    // A corner of the land cleared around the landing spot (+-8), away from the colonists (+-3).
    readonly int x0, z0;

    // The game starts paused: the player builds, then lets time run for the colonists.
    public BuildingTests()
    {
        NextRun.NewGame();
        // Building is tested without the bad event (raid, flu or bugs) a new game brings after 40 s.
        Play.World<IncidentManager>().BlockBadEvents(3000);
        Play.Do("click Canvas/timeControls/button0");
        Vector3 spawn = Play.World<WorldCreator>().spawnPoint;
        x0 = (int)spawn.x + 4;
        z0 = (int)spawn.z - 7;
    }

    public void Dispose()
    {
        Play.LeaveEditor();
        NextRun.Forget();
    }

    static ConstructionManager Constructions => Play.World<ConstructionManager>();
    static int Wood => GameState.Instance.GetResource(Resource.Wood);

    // Points at ground (x, z) from the corner; use is e.g. "left down", "left click".
    void Mouse(float x, float z, string use = "") => Play.Do(FormattableString.Invariant($"mouse {x0 + x} {z0 + z} {use}"));

    void Drag(float x1, float z1, float x2, float z2, string button = "left")
    {
        Mouse(x1, z1, button + " down");
        Mouse(x2, z2);
        Mouse(x2, z2, button + " up");
    }

    GridPoint At(int x, int z) => new GridPoint(x0 + x, 0, z0 + z);

    // Walls round the cells x..x+size-1, z..z+size-1.
    void House(int size)
    {
        Play.Do("call ClickHandler SetConstruction woodWall");
        Drag(0, 0, size, 0);
        Drag(size, 0, size, size);
        Drag(size, size, 0, size);
        Drag(0, size, 0, 0);
    }

    Furniture Place(string name, float x, float z)
    {
        Play.Do("call ClickHandler SetBuildingFurniture " + name);
        Mouse(x, z, "left click");
        return Placed(name).LastOrDefault();
    }

    // The pieces of that name put into the world (not the one following the mouse).
    static IEnumerable<Furniture> Placed(string name) => FurnitureFactory.GetFurnitures().Where(f => f.GetDescription().name == name && f.IsValid() && f.IsPlaced());

    // Live objects of that name, shown or hidden.
    static List<GameObject> Objects(string name) =>
        ((List<GameObject>)typeof(Engine).GetField("objects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Where(g => g != null && g.name == name).ToList();

    // Very fast until done, at most that many game seconds, then paused (colonists fetch wood).
    static bool WaitFor(Func<bool> done, float seconds)
    {
        Play.Do("click Canvas/timeControls/button3");
        for (float end = Time.time + seconds; Time.time < end && !done();) Play.Do("wait 0.25");
        Play.Do("click Canvas/timeControls/button0");
        return done();
    }

    [Fact]
    public void ConstructionMenuThenDragWallsThatColonistsBuild()
    {
        Play.Do("click Canvas/BuildMenuPanel/construction");
        Assert.Equal(GameMode.Build, GameState.Instance.gameMode);
        Assert.Contains("Walls", Play.Screen());
        Assert.Contains("Pillars", Play.Screen());

        int wood = Wood;
        Play.Do("call ClickHandler SetConstruction woodWall");
        Drag(0, 0, 4, 0);
        Assert.Equal(wood - 4, Wood);
        Assert.Contains("-4 Wood", Play.Screen());
        Wall[] walls = Enumerable.Range(0, 4).Select(i => Constructions.GetWallAt(At(i, 0), true)).ToArray();
        Assert.All(walls, w => Assert.False(w.IsBuilt()));
        Assert.True(WaitFor(() => walls.All(w => w.IsBuilt()), 300));
    }

    [Fact]
    public void FencesGetPostsAndFortificationsGetPiecesButNeitherMakesARoom()
    {
        Play.Do("click Canvas/BuildMenuPanel/construction", "call ClickHandler SetConstruction fenceWoodSimple");
        Drag(0, 0, 2, 0);
        Drag(2, 0, 2, 2);
        Drag(2, 2, 0, 2);
        Drag(0, 2, 0, 0);
        Assert.Equal(8, Constructions.GetWalls().Count());
        // A post at every corner of the fence.
        Assert.Equal(8, Objects("New Game Object").Count(g => g.GetComponent<GhostRepresentation>() != null));
        Assert.False(Constructions.IsInRoom(At(0, 0)));

        Play.Do("call ClickHandler SetConstruction palisade");
        Drag(4, 0, 4, 3);
        Assert.Contains(Objects("fortificationpalisadeEnd"), g => g.transform.position == At(4, 0).worldPos());
        Assert.NotEmpty(Objects("fortificationpalisadeStraight"));
        Assert.Equal(11, Constructions.GetWalls().Count());
    }

    [Fact]
    public void FloorsCostTheirTilesAndDeletingUnbuiltOnesRefunds()
    {
        Play.Do("click Canvas/BuildMenuPanel/construction", "call ClickHandler SetConstruction woodFloor");
        int wood = Wood;
        Drag(0, 0, 3, 2);
        Assert.Equal(wood - 3, Wood);
        Assert.True(Constructions.IsFloorAt(At(2, 1)));
        Assert.False(Constructions.IsFloorAt(At(3, 1)));
        // A right drag with the floor chosen deletes: the unbuilt tiles come back in full.
        Drag(0, 0, 3, 1, "right");
        Assert.Equal(wood - 2, Wood);
        Assert.False(Constructions.IsFloorAt(At(1, 0)));
        Assert.True(Constructions.IsFloorAt(At(1, 1)));

        // The delete tool of the walls: built walls go without a refund.
        Play.Do("call ClickHandler SetConstruction woodWall");
        Drag(0, 4, 2, 4);
        Assert.True(WaitFor(() => Constructions.GetWalls().All(w => w.IsBuilt()), 300));
        wood = Wood;
        Play.Do("click Canvas/BuildSelectPanel/deleteButton");
        Drag(0, 4, 2, 4);
        Assert.Empty(Constructions.GetWalls());
        Assert.Equal(wood, Wood);
    }

    [Fact]
    public void DoorsWindowsAndPillarsGoIntoWalls()
    {
        Play.Do("click Canvas/BuildMenuPanel/construction", "call ClickHandler SetConstruction woodWall");
        Drag(0, 0, 3, 0);
        Wall first = Constructions.GetWallAt(At(0, 0), true);
        Furniture door = Place("doorWood0", 0.5f, 0f);
        Assert.Same(first, door.GetModule<WallPartModule>().wall);
        Assert.True(first.HasDoorOrWindow());
        // One opening a wall; a window needs a wall under it.
        Assert.Same(door, Place("doorWood0", 0.5f, 0f));
        Assert.Single(Placed("doorWood0"));
        Assert.Null(Place("windowWood0", 0.5f, 2.5f));
        Assert.Contains("Can't place here", Play.Screen());
        Furniture window = Place("windowWood0", 1.5f, 0f);
        Assert.Same(Constructions.GetWallAt(At(1, 0), true), window.GetModule<WallPartModule>().wall);
        Furniture pillar = Place("woodPillar2", 3f, 0f);
        Assert.Equal(At(3, 0).worldPos(), pillar.GetPosition());
    }

    [Fact]
    public void GridShowsWhileBuildingAndShiftTogglesTheHalfGrid()
    {
        GridManager grids = GameObject.Find("ClickHandler").GetComponent<GridManager>();
        Assert.False(grids.grid.activeSelf);
        Play.Do("click Canvas/BuildMenuPanel/household");
        Assert.True(grids.grid.activeSelf);
        Assert.False(grids.halfGrid.activeSelf);
        Play.Do("key LeftShift", "frames 1");
        Assert.True(grids.halfGrid.activeSelf);
        // On the half grid a piece sits where the mouse is, not at a cell centre.
        Furniture basket = Place("appleBasket", 1f, 1f);
        Assert.Equal(new Vector3(x0 + 1, 0, z0 + 1), basket.GetPosition());
        Play.Do("click Canvas/BuildMenuPanel/household", "frames 10");
        Assert.False(grids.grid.activeSelf);
    }

    // Opened from closed, the menu switches category at once: "Work" shows the book stand first.
    [Fact]
    public void CategoryClickRightAfterTheMenuOpensShowsItsIcons()
    {
        Play.Do("click Canvas/BuildMenuPanel/household", "click \"Canvas/BuildSelectPanel/categoryButtonGroup/categoryButtonTemplate(Clone)#3\"");
        Play.Do("hover \"Canvas/BuildSelectPanel/sectionContainer/sectionTemplate(Clone)/gridPanel/templateIcon(Clone)/tooltip\"");
        Assert.Contains("buildInfoPanel/titleText: Book stand", Play.Screen());
    }

    [Fact]
    public void HouseholdMenuPlacesAGhostThatAColonistBuilds()
    {
        Play.Do("click Canvas/BuildMenuPanel/household");
        Assert.Equal(GameMode.Build, GameState.Instance.gameMode);
        Assert.DoesNotContain("Walls", Play.Screen());
        int wood = Wood, wealth = Furniture.totalWealth;
        Furniture basket = Place("appleBasket", 0.5f, 0.5f);
        Assert.Equal(new Vector3(x0 + 0.5f, 0, z0 + 0.5f), basket.GetPosition());
        Assert.Equal(wood - 5, Wood);
        Assert.Contains("-5 Wood", Play.Screen());
        Assert.False(basket.IsBuilt());
        Assert.True(WaitFor(() => basket.IsBuilt(), 300));
        Assert.Equal(wealth + 5, Furniture.totalWealth);
    }

    [Fact]
    public void FurnitureMovesByHoldingAndDraggingIt()
    {
        Play.Do("click Canvas/BuildMenuPanel/household");
        Furniture basket = Place("appleBasket", 0.5f, 0.5f);
        Play.Do("click Canvas/BuildMenuPanel/household");
        Mouse(0.5f, 0.5f, "left down");
        Play.Do("frames 4");
        Mouse(3.5f, 1.5f);
        Mouse(3.5f, 1.5f, "left up");
        Assert.Equal(new Vector3(x0 + 3.5f, 0, z0 + 1.5f), basket.GetPosition());
        Assert.True(basket.IsValid());
    }

    [Fact]
    public void SelectedFurnitureShowsItsPanelAndCanBeDeconstructedOrDeleted()
    {
        Play.Do("click Canvas/BuildMenuPanel/household");
        Furniture basket = Place("appleBasket", 0.5f, 0.5f);
        Assert.True(WaitFor(() => basket.IsBuilt(), 300));
        Furniture other = Place("appleBasket", 2.5f, 0.5f);
        int wealth = Furniture.totalWealth, wood = Wood;

        // A click selects: the status panel shows the piece's name. A colonist standing in front of
        // the basket takes the click (and is selected); then another spot of the basket is clicked.
        for (int i = 0; i < 9 && GameState.Instance.gameMode != GameMode.FurnitureStatus; i++)
        {
            Play.Do("click Canvas/BuildMenuPanel/household");
            Mouse(0.5f + ((i + 1) % 3 - 1) * 0.4f, 0.5f + ((i / 3 + 1) % 3 - 1) * 0.4f, "left click");
        }
        Assert.Equal(GameMode.FurnitureStatus, GameState.Instance.gameMode);
        Assert.Contains("Canvas/FurnitureStatusPanel/title: " + basket.GetDisplayName(), Play.Screen());
        Play.Do("click Canvas/FurnitureStatusPanel/destroyFurnitureButton");
        Assert.False(basket.IsValid());
        Assert.Equal(wealth - 5, Furniture.totalWealth);
        Assert.Equal(wood, Wood);

        // The delete tool takes an unbuilt piece back with its cost.
        Play.Do("click Canvas/BuildMenuPanel/household", "click Canvas/BuildSelectPanel/deleteButton");
        Mouse(2.5f, 0.5f, "left click");
        Assert.False(other.IsValid());
        Assert.Equal(wood + 5, Wood);
    }

    [Fact]
    public void ColonySettingsDesignateTreesAndRocksByDragging()
    {
        Play.Do("click Canvas/BuildMenuPanel/colonySettings");
        Assert.Equal(GameMode.ColonySettings, GameState.Instance.gameMode);
        Vector3 spawn = Play.World<WorldCreator>().spawnPoint;
        foreach (var (designation, button) in new[] { (Designation.CutTree, "addCutTree"), (Designation.Mine, "addMine") })
        {
            DesignatableModule nearest = FurnitureFactory.GetDesignatables(designation).OrderBy(d => (d.parent.GetPosition() - spawn).sqrMagnitude).First();
            Vector3 p = nearest.parent.GetPosition();
            // The view goes there first: at a screen edge the pointer would scroll the view.
            Camera.main.GetComponent<CameraMovement>().SetCameraPos(p, -1f);
            Play.Do("click Canvas/ColonySettingsPanel/designationButtonGroup/" + button);
            Play.Do(FormattableString.Invariant($"mouse {p.x - 1} {p.z - 1} left down"), FormattableString.Invariant($"mouse {p.x + 1} {p.z + 1}"),
                FormattableString.Invariant($"mouse {p.x + 1} {p.z + 1} left up"));
            Assert.True(nearest.isDesignated);
            Assert.True(GameState.Instance.colonySettings.ShouldOnlyUseDesignated(designation));
            // A right drag takes the mark away.
            Play.Do(FormattableString.Invariant($"mouse {p.x - 1} {p.z - 1} right down"), FormattableString.Invariant($"mouse {p.x + 1} {p.z + 1}"),
                FormattableString.Invariant($"mouse {p.x + 1} {p.z + 1} right up"));
            Assert.False(nearest.isDesignated);
        }
    }

    [Fact]
    public void NothingIsBuiltOnAnOccupiedSpotOrWithoutTheResources()
    {
        Play.Do("click Canvas/BuildMenuPanel/household");
        Furniture basket = Place("appleBasket", 0.5f, 0.5f);
        int wood = Wood;
        Assert.Same(basket, Place("appleBasket", 0.5f, 0.5f));
        Assert.Contains("Can't place here", Play.Screen());
        Assert.Equal(wood, Wood);

        // A wall through a piece (on the half grid, over a cell edge) is refused; so is a wall
        // dearer than the stock.
        Play.Do("key LeftShift", "frames 1");
        Place("appleBasket", 2f, 0.5f);
        wood = Wood;
        Play.Do("click Canvas/BuildMenuPanel/construction", "call ClickHandler SetConstruction woodWall");
        Drag(2, 0, 2, 2);
        Assert.Empty(Constructions.GetWalls());
        Assert.Equal(wood, Wood);
        GameState.Instance.AddResource(Resource.Wood, 5 - Wood);
        Drag(4, 0, 4, 6);
        Assert.Empty(Constructions.GetWalls());
        Assert.Equal(5, Wood);
        Assert.Contains("Not enough resources", Play.Screen());
    }

    // A closed ring of walls makes a room, and its house a hipped roof with ridges, shown only
    // with the camera zoomed out.
    [Fact]
    public void AClosedHouseGetsARoofShownFromAfar()
    {
        Play.Do("click Canvas/BuildMenuPanel/construction");
        House(3);
        Assert.Equal(9, Constructions.GetRoomOfPoint(At(1, 1)).gridPoints.Count);
        GameObject roof = Assert.Single(Objects("proceduralRoof"));
        Assert.NotEmpty(Objects("roofRidge"));
        Assert.False(roof.activeSelf);
        Play.Do("axis MouseScrollWheel -5", "frames 20");
        Assert.True(roof.activeSelf);
    }

    // P1, P3-P6, in the editor: the debug key opens the popup, whose switch turns debugging and the
    // cheat menu on; a click on the workbench marks its interaction point and the logger names it;
    // room-info mode describes the room clicked; a goblin can be selected.
    [Fact]
    public void DebugPopupMarkersLoggerRoomInfoAndSelectingAGoblin()
    {
        Play.Do("key debugMenu", "frames 1");
        Assert.DoesNotContain("Debug mode is", Play.Screen());
        Engine.isEditor = true;
        Play.Do("key debugMenu", "frames 1", "click Canvas/IngameDebugger/debugPopup/debugSwitchButton");
        Assert.Contains("Debug mode is ON", Play.Screen());
        Play.Do("click Canvas/CheatMenu/resourcesButton", "click Canvas/BuildMenuPanel/construction");
        House(3);
        Play.Do("click Canvas/BuildMenuPanel/household");
        Furniture bench = Place("workbench", 1f, 5.5f);
        Play.Do("key Cancel", "key Cancel");
        Assert.True(WaitFor(() => bench.IsBuilt() && Constructions.GetWalls().All(w => w.IsBuilt()), 400));

        // A colonist standing at the bench takes the click; then it is clicked elsewhere on it.
        var debugger = GameObject.Find("Canvas/IngameDebugger").GetComponent<IngameDebugger>();
        for (int i = 0; i < 9 && debugger.interactionTransformMarkers.Count == 0; i++) Mouse(0.3f + i % 3 * 0.7f, 5.2f + i / 3 * 0.3f, "left click");
        Assert.Equal(bench.GetPosition() + new Vector3(0, 0.06f, -1f), Assert.Single(debugger.interactionTransformMarkers).transform.position);
        Play.Do("click Canvas/CheatMenu/loggerToggleButton", "frames 1");
        Assert.Contains("Logger: " + bench.GetDescription().GetDisplayName(), Play.Screen());

        Play.Do("click Canvas/CheatMenu/roomInfoModeButton");
        Mouse(1.5f, 1.5f, "left click");
        Play.Do("frames 1");
        Assert.Contains("Furniture count: 0", Play.Screen());

        Play.Do("key SpawnGoblin");
        HumanAI goblin = Play.World<HumanManager>().GetHumans().Last(h => h.faction is GoblinFaction);
        // It comes at the map's corner, off screen: the view goes there first.
        Camera.main.GetComponent<CameraMovement>().SetCameraPos(goblin.GetPosition(), -1f);
        Play.Do(FormattableString.Invariant($"mouse {goblin.GetPosition().x} {goblin.GetPosition().z} left click"));
        Assert.Same(goblin, Play.World<HumanManager>().GetActiveHuman());
    }
}
