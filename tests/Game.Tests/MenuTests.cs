using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void NewGameOpensTheCrewScreen()
    {
        Play.Start();
        Play.Do("click Canvas/MainMenuCanvas/leftPanel/newGameButton");
        Assert.Equal("crewSelect", Play.Scene);
        Assert.True(GameState.Instance.creatingNewWorld);
    }
}
