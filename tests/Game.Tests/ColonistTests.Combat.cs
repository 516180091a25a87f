// Guard towers and the lock-up of prisoners, with the colonists' helpers.
using System.Linq;
using UnityEngine;
using Xunit;

public partial class ColonistTests
{
    // A colonist ordered up the watchtower stands on its platform, then frees another from
    // a goblin cage.
    [Fact]
    public void GuardTowerLockUpAndFree()
    {
        Cheat("resourcesButton");
        Furniture tower = Build("watchtower", 5f, 5f);
        HumanAI guard = Colonists[0], prisoner = Colonists[1];
        Select(guard);
        Order(tower.GetPosition().x - spawn.x, tower.GetPosition().z - spawn.z, "Guard tower");
        Assert.True(WaitFor(() => tower.GetModule<PositionControlModule>().GetOccupant() == guard, 60));
        Play.Do("wait 3");
        Assert.Equal(tower.GetPosition().y + 3f, guard.GetPosition().y, 1);

        // A camp's cage beside the colony with a colonist the goblins locked up in it.
        Furniture cage = Play.PutDown("tikiCage0", spawn + new Vector3(-5f, 0f, -5f));
        Play.Do("frames 1");
        cage.GetModule<PositionControlModule>().SetOccupant(prisoner);
        Assert.True(prisoner.IsLockedUp());
        Select(guard);
        Order(-5f, -5f, "Free " + prisoner.firstName);
        Assert.True(WaitFor(() => !prisoner.IsLockedUp(), 60));
        Assert.Null(cage.GetModule<PositionControlModule>().GetOccupant());
    }
}
