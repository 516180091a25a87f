// What the start's scenes show: an item's costs, the editor-only debug switch, the help
// pages, the settings' labels and chosen options, a rack's equipment list.
using System;
using UnityEngine;
using Xunit;

public class SceneTests : IDisposable
{
    public void Dispose() => Play.LeaveEditor();

    // An item pointed at in the build menu shows what it costs.
    [Fact]
    public void TheBuildInfoPanelShowsTheCost()
    {
        Play.NewGame();
        Play.Do("click Canvas/BuildMenuPanel/household", "hover Canvas/BuildSelectPanel/sectionContainer/sectionTemplate(Clone)/gridPanel/templateIcon(Clone)");
        Assert.Contains("buildInfoPanel/costPanel/costText0: 5 Wood", Play.Screen());
    }

    // Out of the editor the debug key opens nothing and the switch is out of reach; in the
    // editor the key opens the popup with the switch.
    [Fact]
    public void TheDebugSwitchIsOnlyInTheEditor()
    {
        Play.NewGame();
        Play.Do("key debugMenu");
        Assert.Throws<ArgumentException>(() => Play.Do("click Canvas/IngameDebugger/debugPopup/debugSwitchButton"));
        Assert.False(IngameDebugger.IsDebuggingEnabled());
        Engine.isEditor = true;
        Play.Do("key debugMenu", "click Canvas/IngameDebugger/debugPopup/debugSwitchButton");
        Assert.Contains("debugPopup/debugStatusText: Debug mode is ON", Play.Screen());
    }

    // The help menu opens on its first page; a category button shows its page instead.
    [Fact]
    public void TheHelpMenuShowsThePageOfACategory()
    {
        Play.NewGame();
        Play.Do("click Canvas/TopRightPanel/helpButton");
        Assert.Contains("Canvas/HelpMenu/Basics/text: Left click a colonist", Play.Screen());
        Play.Do("click Canvas/HelpMenu/categories/button1");
        string screen = Play.Screen();
        Assert.Contains("Canvas/HelpMenu/Research/text: Choose a technology", screen);
        Assert.DoesNotContain("Canvas/HelpMenu/Basics/", screen);
    }

    // Each setting has its label and a dropdown shows the option chosen.
    [Fact]
    public void TheSettingsShowTheirLabelsAndChoices()
    {
        const string Panel = "Canvas/MainMenuCanvas/leftPanel/settingsPanel/";
        Play.Start();
        Play.Do("click Canvas/MainMenuCanvas/leftPanel/settingsButton", "set " + Panel + "displayModeDropdown 0");
        string screen = Play.Screen();
        Assert.Contains(Panel + "displayModeDropdown/Text: Display mode", screen);
        Assert.Contains(Panel + "displayModeDropdown/Label: Windowed", screen);
    }

    // A pick closes the rack's equipment list; the stored item's image opens it again.
    [Fact]
    public void TheRackImageOpensTheEquipmentListAgain()
    {
        const string Panel = "Canvas/FurnitureStatusPanel/equipmentStoragePanel/";
        Play.NewGame();
        Vector3 at = Play.World<WorldCreator>().spawnPoint + new Vector3(6f, 0f, 0f);
        Play.PutDown("equipmentRackTool0", at).SetOwner(Play.World<HumanManager>().colonyFaction);
        GameState.Instance.AddEquipment("wateringCan", 2);
        Play.Do(FormattableString.Invariant($"mouse {at.x} {at.z} left click"));
        Play.Do("click " + Play.PathOf("Watering can", Panel + "equipmentOverview").Replace("/title", "/button"));
        Assert.DoesNotContain(Panel + "equipmentOverview/", Play.Screen());
        Play.Do("click " + Panel + "equipmentImage");
        Assert.Contains(Panel + "equipmentOverview/", Play.Screen());
    }
}
