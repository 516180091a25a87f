// Doors built with their wall, right click putting the furniture tool away, edge
// scrolling, the camera hint and spending lifetime points from the wish panel.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks five pieces of play through scripted input: a door placed on an unbuilt wall, right click
/// while placing furniture, edge scrolling and its setting, the camera hint timer, and spending a
/// lifetime point. Each test starts a new game and drives the scene through Play.Do commands.
/// Dispose runs after every test, so LeaveEditor and NextRun.Forget are always called whatever the
/// test left behind.
/// </summary>
public class WallPartsCameraWishTests : IDisposable
{
    public void Dispose()
    {
        Play.LeaveEditor();
        NextRun.Forget();
    }

    // Ground (x, z) from a corner of the land cleared around the landing spot, away from the colonists.
    static void Mouse(float x, float z, string use = "")
    {
        Vector3 spawn = Play.World<WorldCreator>().spawnPoint;
        // The spawn point is truncated to whole units and then offset by 4 and -7. For example,
        // spawn (10.6, 20.3) with x 0.5 and z 0 gives "mouse 14.5 13". Invariant formatting keeps
        // the decimal point a dot in any culture.
        Play.Do(FormattableString.Invariant($"mouse {(int)spawn.x + 4 + x} {(int)spawn.z - 7 + z} {use}"));
    }

    [Fact]
    public void ADoorIsBuiltWithItsWall()
    {
        NextRun.NewGame();
        Play.Do("click Canvas/timeControls/button0", "click Canvas/BuildMenuPanel/construction", "call ClickHandler SetConstruction woodWall");
        // Dragging from x 0 to x 2 lays a wall along x, so the door at x 0.5 lands on it.
        Mouse(0, 0, "left down");
        Mouse(2, 0);
        Mouse(2, 0, "left up");
        Play.Do("click Canvas/BuildMenuPanel/household", "call ClickHandler SetBuildingFurniture doorWood0");
        Mouse(0.5f, 0, "left click");
        Furniture door = FurnitureFactory.GetFurnitures().Single(f => f.GetDescription().name == "doorWood0" && f.IsPlaced());
        Wall wall = door.GetModule<WallPartModule>().wall;
        Assert.False(door.IsBuilt());
        Play.Do("key Cancel", "click Canvas/timeControls/button3");
        // Waits up to 600 steps of 0.25 s (150 s of game time) and stops as soon as the wall is
        // built; the door is then checked with no extra wait.
        for (int i = 0; i < 600 && !wall.IsBuilt(); i++) Play.Do("wait 0.25");
        Assert.True(wall.IsBuilt());
        Assert.True(door.IsBuilt());
    }

    [Fact]
    public void RightClickPutsTheFurniturePieceAway()
    {
        NextRun.NewGame();
        // Wood is read before placing, so the final assert shows that the cancelled piece cost
        // nothing.
        int wood = GameState.Instance.GetResource(Resource.Wood);
        Play.Do("click Canvas/timeControls/button0", "click Canvas/BuildMenuPanel/household", "call ClickHandler SetBuildingFurniture appleBasket");
        Mouse(0.5f, 0.5f, "right click");
        Mouse(0.5f, 0.5f, "left click");
        Assert.DoesNotContain(FurnitureFactory.GetFurnitures(), f => f.GetDescription().name == "appleBasket" && f.IsPlaced());
        Assert.Equal(wood, GameState.Instance.GetResource(Resource.Wood));
    }

    // The mouse at the left edge of the screen moves the view until edge scrolling is switched off.
    [Fact]
    public void EdgeScrollingMovesTheViewUntilSwitchedOff()
    {
        NextRun.NewGame();
        CameraMovement camera = Camera.main.GetComponent<CameraMovement>();
        Func<bool> scrolls = () =>
        {
            Vector3 eye = Camera.main.transform.position, before = camera.GetCameraPos();
            // Puts the mouse 2 pixels inside the left screen edge, turning half the screen width
            // less 2 pixels into world units. The two frames give the camera time to move.
            Play.Do(FormattableString.Invariant($"mouse {eye.x - (Screen.width / 2f - 2f) / Camera.PixelsPerUnit} {eye.z}"), "frames 2");
            return camera.GetCameraPos() != before;
        };
        Assert.True(scrolls());
        // Presses Cancel at most three times, stopping once the main menu canvas exists.
        for (int i = 0; i < 3 && GameObject.Find("Canvas/MainMenuCanvas") == null; i++) Play.Do("key Cancel");
        const string Panel = "Canvas/MainMenuCanvas/leftPanel/settingsPanel/";
        Play.Do("click Canvas/MainMenuCanvas/leftPanel/settingsButton", "set " + Panel + "edgeScrollingDropdown 1", "click " + Panel + "applyButton");
        Assert.False(scrolls());
    }

    // Select and command learned, the camera turned: the camera hint, due after 130 s, never comes.
    [Fact]
    public void TheCameraHintIsNotShownAfterATurn()
    {
        NextRun.NewGame();
        Play.Do("click Canvas/TeamPanel/template(Clone)");
        Mouse(2, 2, "right click");
        // Holding Mouse2 with "Mouse X" at 1 for two frames turns the camera; the axis goes back
        // to 0 so the turn stops.
        Play.Do("key Cancel", "hold Mouse2", "axis \"Mouse X\" 1", "frames 2", "release Mouse2", "axis \"Mouse X\" 0");
        float step = Engine.step;
        Engine.step = 1f;
        // A step of 1 makes the 150 s wait pass the 130 s hint time, and finally restores the old
        // step even if the wait throws.
        try { Play.Do("wait 150"); } finally { Engine.step = step; }
        Assert.DoesNotContain("Rotate the camera", Play.Screen());
    }

    [Fact]
    public void ALifetimePointIsSpentFromTheWishPanel()
    {
        Engine.isEditor = true;
        NextRun.NewGame();
        Play.Do("key debugMenu", "click Canvas/IngameDebugger/debugPopup/debugSwitchButton");
        HumanAI human = Play.World<HumanManager>().GetActiveHuman();
        for (int i = 0; i < 3; i++) Play.Do("click Canvas/CheatMenu/fulfillWishButton");
        Play.Do("click Canvas/CharacterPanel/happiness/WishPanel/satisfactionButton");
        // The trailing space keeps a count such as 10 from matching.
        Assert.Contains("SatisfactionPanel/pointsText: 1 ", Play.Screen());
        Play.Do("click Canvas/SatisfactionPanel/motivationBoostButton", "click Canvas/SatisfactionPanel/confirmButton");
        Assert.Equal(0, human.wishManager.lifetimeSatisfactionPoints);
        Assert.Null(GameObject.Find("Canvas/SatisfactionPanel"));
    }
}
