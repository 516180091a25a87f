// Blows that land in a raid, injuries at work, a trader reached by a right click, the water at
// night: the animator's clip events and states, the navigation's obstacles and the scene's colours.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class FightInjuryTradeWaterTests : IDisposable
{
    const string Cheat = "click Canvas/CheatMenu/";
    const string Dismiss = "click Canvas/messageBackground/MessagePanel/dismissButton";

    public void Dispose()
    {
        Play.LeaveEditor();
        NextRun.Forget();
    }

    static HumanManager Humans => Play.World<HumanManager>();
    static HumanAI[] Colonists => Humans.colonyFaction.GetLivingHumans().ToArray();

    // A new game at very fast speed, in the editor with the cheat menu on.
    static void NewGame()
    {
        Engine.isEditor = true;
        NextRun.NewGame();
        Play.Do("click Canvas/timeControls/button3", "key debugMenu", "click Canvas/IngameDebugger/debugPopup/debugSwitchButton");
    }

    // Game time at very fast speed until done, at most that many steps of a second.
    static bool WaitFor(Func<bool> done, int seconds)
    {
        for (int i = 0; i < seconds && !done(); i++) Play.Do("wait 1");
        return done();
    }

    // In a raid the attack clips' hits land: someone loses health.
    [Fact]
    public void RaidersAndColonistsHurtEachOther()
    {
        NewGame();
        Play.LightBonfire();
        foreach (string piece in new[] { "enemyTotem", "enemyHouse" })
        {
            Play.PutDown(piece, Colonists[0].GetPosition() + new Vector3(30f, 0f, piece.Length - 10f));
            Play.Do("frames 1");
        }
        Play.Do(Cheat + "goblinAttackButton", "wait 3", Dismiss, "click Canvas/timeControls/button3");
        Assert.True(WaitFor(() => Humans.GetHumans().Any(h => h.health < 100f), 30));
    }

    // The injury timer hurts a colonist whose work may hurt an arm or a leg.
    [Fact]
    public void InjuryAtWorkWhenTheTimerEnds()
    {
        NewGame();
        Play.Do(Cheat + "resourcesButton");
        Play.Build("workbench", 4, 0);
        var hurts = new[] { Effect.Type.ArmHurt, Effect.Type.ArmBroken, Effect.Type.LegHurt, Effect.Type.LegBroken };
        // The timer ends in each frame until it ends while such work goes on.
        for (int i = 0; i < 3000 && !Colonists.Any(h => hurts.Any(h.effectSet.HasEffect)); i++)
        {
            Play.World<IncidentManager>().timeToHurtEvent = 0f;
            Play.Do("frames 1");
            if (ModalManager.IsModal()) Play.Do(Dismiss);
        }
        Assert.Single(Colonists, h => hurts.Any(h.effectSet.HasEffect));
        Assert.False(Play.World<IncidentManager>().shouldHurtSoon);
    }

    // The trader steps off the boat, so a right click on the trader offers trading; the
    // colonist walks over and the trade panel opens.
    [Fact]
    public void RightClickOnTheTraderOpensTheOffer()
    {
        NewGame();
        Play.LightBonfire();
        // Without the bad event (raid, flu or bugs) a new game brings after 40 s, which keeps the
        // colonist from trading.
        Play.World<IncidentManager>().BlockBadEvents(3000);
        Play.Do(Cheat + "traderSpawnButton", Dismiss, "click Canvas/timeControls/button3");
        HumanAI trader = Humans.GetFactions().OfType<TraderFaction>().Single().GetLivingHumans().Single();
        // Paused, as a player would to click a walking trader; the view goes to the trader first (a
        // pointer off screen would scroll the view). The stand-in's paths are straight lines: a
        // colonist following the walking trader may stand inside something that blocks the way (off
        // the mesh) when the walk is planned again, and the order fails; the player gives it again.
        static bool TradeOpen() => GameObject.Find("Canvas/TradePanel") != null;
        for (int order = 0; order < 5 && !TradeOpen(); order++)
        {
            Play.Do("click Canvas/timeControls/button0");
            Camera.main.GetComponent<CameraMovement>().SetCameraPos(trader.GetPosition(), -1f);
            // The colonist waits beside the landing (a long walk across the world meets wild animals),
            // on free ground beyond the trader as the view sees it: a spot in the water goes to the
            // nearest free point, which may be the trader's, and the human nearer the view takes the click.
            Vector3 at = trader.GetPosition(), view = Camera.main.transform.rotation * Vector3.forward;
            Humans.GetActiveHuman().SetPosition(Enumerable.Range(0, 24).Select(i => at + Quaternion.Euler(0f, 45f * i, 0f) * Vector3.forward * (2f + i / 8 * 2f))
                .Select(p => NavMesh.SamplePosition(p, out NavMeshHit hit, 10f, -1) ? hit.position : at)
                .First(p => Vector3.Distance(p, at) > 1.5f && Vector3.Dot(p - at, new Vector3(view.x, 0f, view.z)) >= 0f));
            Play.Do(FormattableString.Invariant($"mouse {trader.GetPosition().x} {trader.GetPosition().z} right click"));
            Play.Do("click " + Play.PathOf("Trade", "InteractionPanel"), "click Canvas/timeControls/button3");
            WaitFor(() => TradeOpen() || Humans.GetActiveHuman().GetCurrentInteraction() != Interaction.Trade, 60);
        }
        Assert.True(TradeOpen(), Humans.GetActiveHuman().GetCurrentInteraction() + " " + trader.alive);
        Assert.Contains("Canvas/TradePanel/buyPanel/productList/template(Clone)/title: ", Play.Screen());
    }

    // The water takes other colours at night.
    [Fact]
    public void WaterColourChangesAtNight()
    {
        NewGame();
        Play.World<DayTimeController>().ForceDayTime(DayTime.Midday);
        Play.Do("wait 1");
        Color day = Shallow();
        Play.World<DayTimeController>().ForceDayTime(DayTime.Night);
        Play.Do("wait 1");
        Assert.NotEqual(day, Shallow());
    }

    // The shallow water's colour in the material the water keeps for itself (reading the renderer's
    // would copy it).
    static Color Shallow() => Play.Colour(Play.Private<Material>(GameObject.Find("Water").GetComponent<WaterColorManager>(), "waterMaterial"), "_DepthGradientShallow");
}
