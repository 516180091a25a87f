// What the start's scenes show (issue 15): an item's costs, the editor-only debug switch, the help
// pages, the settings' labels and chosen options, a rack's equipment list.
using System;
using UnityEngine;
using Xunit;

public class SceneTests : IDisposable
{
    public void Dispose() => Play.LeaveEditor();

    // B1, C1: an item pointed at in the build menu shows what it costs.
    [Fact]
    public void TheBuildInfoPanelShowsTheCost()
    {
        Play.NewGame();
        Play.Do("click Canvas/BuildMenuPanel/household", "hover Canvas/BuildSelectPanel/sectionContainer/sectionTemplate(Clone)/gridPanel/templateIcon(Clone)");
        Assert.Contains("buildInfoPanel/costPanel/costText0: 5 Wood", Play.Screen());
    }

    // P1: out of the editor the debug key opens nothing and the switch is out of reach; in the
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
}
