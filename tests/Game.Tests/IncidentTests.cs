// Incidents, mood, wishes, trading, tutorial and the HUD's helpers in a running game: the cheat
// menu of the editor (--editor) starts what a timer would start later.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

public class IncidentTests : IDisposable
{
    const string Cheat = "click Canvas/CheatMenu/";

    public void Dispose()
    {
        Play.LeaveEditor();
        NextRun.Forget();
    }

    // A new game at very fast speed; in the editor the cheat menu is switched on.
    static void NewGame(bool cheats = false)
    {
        Engine.isEditor = cheats;
        NextRun.NewGame();
        Play.Do("click Canvas/timeControls/button3");
        if (cheats) Play.Do("key debugMenu", "click Canvas/IngameDebugger/debugPopup/debugSwitchButton");
    }

    static HumanManager Humans => Play.World<HumanManager>();
    static IncidentManager Incidents => Play.World<IncidentManager>();
    static bool Running(GameEventType type) => Incidents.currentEvents.Any(e => e.GetEventType() == type);

    static HumanAI Active => Humans.GetActiveHuman();

    // A goblin camp, its totem and a hut with goblins, beside the colony: worlds may have none.
    static void GoblinCamp()
    {
        foreach (string piece in new[] { "enemyTotem", "enemyHouse" })
        {
            Play.PutDown(piece, Humans.colonyFaction.GetLivingHumans().First().GetPosition() + new Vector3(30f, 0f, piece.Length - 10f));
            Play.Do("frames 1");
        }
    }

    // Ten sown tomato fields: a bug infestation needs growing plants.
    static void SowTomatoes()
    {
        Vector3 at = Humans.colonyFaction.GetLivingHumans().First().GetPosition() + new Vector3(-12.5f, 0f, -12.5f);
        for (int i = 0; i < 10; i++)
        {
            Play.PutDown("farmTomatoSoil", at + new Vector3(i, 0f, 0f)).GetModule<SoilModule>().Interact(Interaction.Sow, null);
        }
    }


    // With bonfires lit, the cheats bring a trader, migrants, bugs and a
    // raid; each shows its message with its sound, a blocking one pauses the game until dismissed;
    // the raid brings the fight music.
    [Fact]
    public void CheatsBringTraderMigrantsRaidAndBugs()
    {
        NewGame(true);
        Play.Do(Cheat + "traderSpawnButton");
        Assert.False(Running(GameEventType.Trader));
        LightBonfire();
        SowTomatoes();
        Play.Do(Cheat + "traderSpawnButton");
        Assert.Contains("MessagePanel/titleText: Trader arrived", Play.Screen());
        Assert.Contains(UISound.MigrantsArrived, Private<Dictionary<UISound, int>>(GameObject.Find("Environment").GetComponent<UIAudioSource>(), "lastPlayFrame").Keys);
        Assert.Equal(TimeState.Paused, Play.World<TimeManager>().timeState);
        Assert.Single(Humans.GetFactions().OfType<TraderFaction>().Single().GetLivingHumans());
        Play.Do("click Canvas/messageBackground/MessagePanel/dismissButton");
        Assert.Equal(TimeState.Normal, Play.World<TimeManager>().timeState);
        Play.Do(Cheat + "migrantsSpawnButton");
        Assert.Contains("MessagePanel/titleText: Migrants arrived", Play.Screen());
        Assert.True(Running(GameEventType.Migrant));
        // A blocking message closes the open one (ModalManager), so each is dismissed first.
        Play.Do("click Canvas/messageBackground/MessagePanel/dismissButton", Cheat + "infestationButton");
        Assert.Contains("MessagePanel/titleText: Bugs!", Play.Screen());
        Assert.Equal(2, FurnitureFactory.GetModules<SoilModule>().Count(x => x.IsInfested()));
        GoblinCamp();
        Play.Do("click Canvas/messageBackground/MessagePanel/dismissButton", Cheat + "goblinAttackButton", "wait 3");
        Assert.True(Running(GameEventType.GoblinRaid));
        // Against two colonists the raiders don't try to kidnap.
        Assert.False(Private<bool>(Incidents.currentEvents.OfType<RaidEvent>().Single(), "triesToKidnap"));
        Assert.Contains("MessagePanel/titleText: Goblins attack!", Play.Screen());
        Assert.Contains(Humans.GetHumans(), h => h.faction is GoblinFaction && h.alive);
        Play.Do("wait 3");
        Assert.StartsWith("fight/", Private<string>(MusicManager.Instance, "currentTrackName"));
    }

    // The trader's goods are bought and the colony's sold at the code's prices.
    [Fact]
    public void TradingChangesStockAndCoinsAtTheCodesPrices()
    {
        NewGame(true);
        LightBonfire();
        Play.Do(Cheat + "resourcesButton", Cheat + "traderSpawnButton", "click Canvas/messageBackground/MessagePanel/dismissButton");
        TraderFaction trader = Humans.GetFactions().OfType<TraderFaction>().Single();
        Assert.True(trader.Interact(Interaction.Trade, trader.GetLivingHumans().First()));
        Play.Do("frames 1");
        var buy = GameObject.Find("Canvas/TradePanel/buyPanel").GetComponentsInChildren<ProductPanel>().First(p => Private<int>(p, "storage") >= 2);
        var sell = GameObject.Find("Canvas/TradePanel/sellPanel").GetComponentsInChildren<ProductPanel>().First(p => GameState.Instance.GetItem(p.item) > 0 && p.item.GetDisplayName() != buy.item.GetDisplayName());
        Assert.Equal(GameState.GetTradePriceOfItem(buy.item, true).ToString(), buy.price.text);
        int coins = GameState.Instance.GetResource(Resource.Coins), bought = GameState.Instance.GetItem(buy.item), sold = GameState.Instance.GetItem(sell.item);
        buy.numberPanel.plusButton.onClick.Invoke();
        buy.numberPanel.plusButton.onClick.Invoke();
        sell.numberPanel.plusButton.onClick.Invoke();
        Play.Do("click Canvas/TradePanel/tradeButton");
        Assert.Equal(coins - 2 * GameState.GetTradePriceOfItem(buy.item, true) + GameState.GetTradePriceOfItem(sell.item, false), GameState.Instance.GetResource(Resource.Coins));
        Assert.Equal(bought + 2, GameState.Instance.GetItem(buy.item));
        Assert.Equal(sold - 1, GameState.Instance.GetItem(sell.item));
        Assert.Null(GameObject.Find("Canvas/TradePanel"));
    }

    // A new game whose lit bonfires draw the migrants the cheat menu calls; their message dismissed.
    static MigrantFaction MigrantsArrive()
    {
        NewGame(true);
        LightBonfire();
        Play.Do(Cheat + "migrantsSpawnButton", "click Canvas/messageBackground/MessagePanel/dismissButton");
        return Humans.GetFactions().OfType<MigrantFaction>().Single();
    }

    // Accepted migrants join the colony.
    [Fact]
    public void AcceptedMigrantsJoinTheColony()
    {
        MigrantFaction migrants = MigrantsArrive();
        int colonists = Humans.GetColonistCount();
        Assert.True(migrants.Interact(Interaction.AcceptMigrants, migrants.GetLivingHumans().First()));
        Play.Do("wait 1");
        Assert.Equal(colonists + 1, Humans.GetColonistCount());
    }

    // The pointer resting on an expectation icon shows its tooltip until the mouse moves on.
    [Fact]
    public void TooltipOfTheIconUnderThePointer()
    {
        NewGame();
        TooltipHoverable icon = GameObject.Find("Canvas").GetComponentsInChildren<ExpectationIcon>().First().GetComponent<TooltipHoverable>();
        string path = icon.name;
        for (Transform t = icon.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
        Play.Do("hover " + path, "frames 1");
        Assert.Contains("tooltipPanel/titleText: " + icon.GetTitle(), Play.Screen());
        Play.Do("mouse 0 0", "frames 1");
        Assert.DoesNotContain("tooltipPanel/", Play.Screen());
    }

    // Rejected migrants say so and sail off.
    [Fact]
    public void RejectedMigrantsLeave()
    {
        MigrantFaction migrants = MigrantsArrive();
        int colonists = Humans.GetColonistCount();
        HumanAI migrant = migrants.GetLivingHumans().First();
        // Goblins camped by the landing draw the migrant into a fight, which goes before boarding:
        // worlds may have such a camp, so its goblins are taken away.
        foreach (HumanAI goblin in Humans.GetHumans().Where(h => h.faction is GoblinFaction && Vector3.Distance(h.GetPosition(), migrant.GetPosition()) < 50f).ToList())
        {
            Humans.DestroyHuman(goblin);
        }
        Assert.True(migrants.Interact(Interaction.RejectMigrants, migrant));
        Assert.Contains("Migrants are leaving", Play.Screen());
        Assert.False(migrants.Interact(Interaction.AcceptMigrants, migrant));
        // The migrant walks back to the boat and boards it.
        for (int i = 0; i < 30 && migrants.GetLivingHumans().Contains(migrant); i++) Play.Do("wait 1");
        Assert.DoesNotContain(migrant, migrants.GetLivingHumans());
        Assert.Equal(colonists, Humans.GetColonistCount());
    }

    // The colonist cheats: flu and a hurt leg (notified), a good thought
    // (shown with its impact), a tantrum (a blocking message).
    [Fact]
    public void ColonistCheatsInfectHurtCheerAndBreakDown()
    {
        NewGame(true);
        HumanAI human = Active;
        int mood = human.thoughtSet.GetMood(human);
        Play.Do(Cheat + "infectWithFluButton", Cheat + "hurtLegButton", Cheat + "positiveThoughtButton", "wait 1");
        Assert.True(human.effectSet.HasEffect(Effect.Type.Flu));
        Assert.True(human.effectSet.HasEffect(Effect.Type.LegHurt));
        Assert.True(human.thoughtSet.GetMood(human) > mood);
        string screen = Play.Screen();
        Assert.Contains("notificationText: " + human.firstName + " is ill", screen);
        Assert.Contains("ThoughtPanel/content/templateTextPanel(Clone)/templateText: Debug good", screen);
        Play.Do(Cheat + "trantrumButton");
        Assert.True(Running(GameEventType.CrazyColonist));
        Assert.Contains("MessagePanel/titleText: Breakdown", Play.Screen());
    }

    // The other breakdowns from the cheat menu, refusing work and a lazy day (each on its
    // own colonist), then research points for the current research and the stock reset.
    [Fact]
    public void RefusalLazyDayResearchAndResetCheats()
    {
        NewGame(true);
        // Each chosen by its portrait (colonists who stand close together can't be told apart by a click).
        Play.Do("click Canvas/TeamPanel/template(Clone)");
        HumanAI refuser = Active;
        Play.Do(Cheat + "refuseWorkButton");
        Assert.True(Running(GameEventType.NotWorkingColonist));
        Assert.Contains(refuser.firstName + " refuses to work.", Play.Screen());
        Assert.False(refuser.WillWorkAutomatically());
        Play.Do("click Canvas/messageBackground/MessagePanel/dismissButton", "click Canvas/TeamPanel/template(Clone)#2", Cheat + "lazyDayButton");
        HumanAI lazy = Active;
        Assert.True(Running(GameEventType.LazyDay));
        Assert.Contains(lazy.firstName + " takes a lazy day.", Play.Screen());
        Assert.True(lazy.IsLazy());
        Play.Do("click Canvas/messageBackground/MessagePanel/dismissButton");

        Assert.True(ResearchManager.Instance.TrySetCurrentResearch("farming"));
        Play.Do(Cheat + "researchButton");
        Assert.True(ResearchManager.Instance.IsResearched("farming"));
        // The reset puts back the starting stock, without equipment.
        Play.Do(Cheat + "resourcesButton");
        Assert.True(GameState.Instance.GetEquipment("wateringCan") > 0);
        Play.Do(Cheat + "resourcesResetButton");
        Assert.Equal(130, GameState.Instance.GetResource(Resource.Wood));
        Assert.Equal(0, GameState.Instance.GetEquipment("wateringCan"));
    }

    // The wish panel shows two wishes; declining one replaces it and saddens the colonist;
    // fulfilling raises the satisfaction level.
    [Fact]
    public void WishesAreDeclinedAndFulfilled()
    {
        NewGame(true);
        HumanAI human = Active;
        Wish first = human.wishManager.GetCurrentFirstWish();
        Assert.Contains("WishPanel/firstWishText: " + first.GetDisplayText(), Play.Screen());
        Play.Do("click Canvas/CharacterPanel/happiness/WishPanel/declineFirstWishButton");
        Assert.NotSame(first, human.wishManager.GetCurrentFirstWish());
        Assert.Contains(human.thoughtSet.thoughts, t => t.type == Thought.Type.WishDenied);
        Assert.Contains("ascendingTemplate(Clone)/text: Wish denied", Play.Screen());
        Play.Do(Cheat + "fulfillWishButton", Cheat + "fulfillWishButton", Cheat + "fulfillWishButton");
        Assert.Contains("WishPanel/satisfactionLevelText: 1", Play.Screen());
    }

    // Five good thoughts bring a legendary mood; a level of satisfaction buys forgetting
    // the bad thoughts.
    [Fact]
    public void LegendaryMoodAndSpendingSatisfaction()
    {
        NewGame(true);
        HumanAI human = Active;
        Play.Do("click Canvas/CharacterPanel/happiness/WishPanel/declineSecondWishButton");
        for (int i = 0; i < 8; i++) Play.Do(Cheat + "positiveThoughtButton");
        Play.Do("wait 5");
        Assert.True(human.thoughtSet.legendaryMoodEvent);
        for (int i = 0; i < 3; i++) Play.Do(Cheat + "fulfillWishButton");
        Assert.Equal(1, human.wishManager.lifetimeSatisfactionPoints);
        GameObject.Find("Canvas").transform.Find("SatisfactionPanel").GetComponent<SatisfactionPanel>().SetHuman(human);
        GameObject.Find("Canvas").transform.Find("SatisfactionPanel").gameObject.SetActive(true);
        Assert.Contains("SatisfactionPanel/pointsText: 1 ", Play.Screen());
        Play.Do("click Canvas/SatisfactionPanel/forgetBadThoughtsButton", "click Canvas/SatisfactionPanel/confirmButton");
        Assert.Equal(0, human.wishManager.lifetimeSatisfactionPoints);
        Assert.DoesNotContain(human.thoughtSet.thoughts, t => t.type == Thought.Type.WishDenied);
        Assert.Null(GameObject.Find("Canvas/SatisfactionPanel"));
    }

    // The pay level set in the possessions panel is paid at the day's change.
    [Fact]
    public void PayLevelIsPaidAtTheDaysChange()
    {
        NewGame(true);
        HumanAI human = Active;
        Play.Do(Cheat + "resourcesButton", "click Canvas/CharacterPanel/InfoSelectionPanel/equipmentButton", "click Canvas/CharacterPanel/equipment/PossessionPanel/paymentPanel/plusButton");
        Assert.Equal(1, human.paymentLevel);
        int coins = GameState.Instance.GetResource(Resource.Coins);
        int paid = -1;
        human.onSalaryPaid.AddListener(c => paid = c);
        Play.World<DayTimeController>().ForceDayTime(DayTime.Night);
        Engine.step = 2f;
        try { Play.Do("wait 40"); } finally { Engine.step = 0.05f; }
        Assert.Equal(HumanAI.paymentLevelCoins[1], paid);
        Assert.True(GameState.Instance.GetResource(Resource.Coins) <= coins - paid * Humans.colonyFaction.GetLivingHumans().Count(h => h.paymentLevel > 0));
    }

    // The food ration buttons, renaming, the info tabs and the control mode.
    [Fact]
    public void ColonistPanelsSetRationNameAndControlMode()
    {
        NewGame();
        HumanAI human = Active;
        Play.Do("click Canvas/CharacterPanel/InfoSelectionPanel/statusButton");
        Assert.Contains("TraitPanel/content/templateTextPanel(Clone)/templateText: ", Play.Screen());
        Play.Do("click Canvas/CharacterPanel/characterInfoButton", "set Canvas/CharacterPanel/characterInfoPanel/nameInput Ada Byron",
            "click Canvas/CharacterPanel/characterInfoPanel/saveChangesButton");
        Assert.Equal("Ada", human.firstName);
        Assert.Contains("CharacterPanel/nameText: Ada Byron", Play.Screen());
        Play.Do("click Canvas/CharacterPanel/controlModeButton");
        Assert.Equal(ControlMode.Combat, human.controlMode);
    }

    // At night the water takes its night colours and the night music plays; in winter the
    // weather rolls snow and storms, and the reflection follows season, time and weather.
    [Fact]
    public void NightAndWinterChangeWaterMusicWeatherAndReflection()
    {
        NewGame();
        Play.World<DayTimeController>().ForceDayTime(DayTime.Night);
        Play.Do("wait 8");
        GameObject water = GameObject.Find("Water");
        Assert.Equal(water.GetComponent<WaterColorManager>().shallowColorNight, Colour(water.GetComponent<Renderer>().material, "_DepthGradientShallow"));
        string track = Private<string>(MusicManager.Instance, "currentTrackName");
        Assert.StartsWith("night/", track);
        Assert.Equal(track.Substring(6), GameObject.Find("MusicManager").GetComponent<AudioSource>().clip.name);
        for (int i = 0; i < 15; i++) Play.Do("call WorldScripts NextDay");
        Assert.Equal(Season.Winter, SeasonManager.GetCurrentSeason());
        var weather = Play.World<WeatherManager>();
        var seen = new HashSet<Weather>();
        for (int i = 0; i < 20; i++)
        {
            weather.timeToNextWeatherChange = 0f;
            Play.Do("frames 1");
            seen.Add(weather.currentWeather);
        }
        Assert.Subset(new HashSet<Weather> { Weather.Sunny, Weather.Snowing, Weather.SnowStorm }, seen);
        Assert.True(seen.Count > 1);
        Assert.Equal("Winter_Night_" + weather.currentWeather, Private<Cubemap>(GameObject.Find("Environment").GetComponent<ReflectionMixer>(), "nextCubemap").name);
    }

    // A colonist takes a bed, which its panel shows; the ration buttons set the ration;
    // migrants come by their timer only while every colonist's expectations are met.
    [Fact]
    public void OwnedBedRationAndExpectationsGateMigrants()
    {
        NewGame();
        HumanAI human = Active;
        Furniture bed = Play.PutDown("sleepingBag", human.GetPosition() + new Vector3(3f, 0f, 3f));
        bed.SetOwner(Humans.colonyFaction);
        Play.Do("click Canvas/CharacterPanel/InfoSelectionPanel/statusButton", "click Canvas/CharacterPanel/status/HealthPanel/foodRationButtons/button2");
        Assert.Equal(FoodRation.Large, human.foodRation);
        Play.Do(FormattableString.Invariant($"mouse {bed.GetPosition().x} {bed.GetPosition().z} right click"));
        Play.Do("click " + Play.PathOf("Take ownership", "InteractionPanel"));
        for (int i = 0; i < 60 && bed.GetModule<OwnershipModule>().owner != human; i++) Play.Do("wait 0.5");
        Assert.Same(human, bed.GetModule<OwnershipModule>().owner);
        Play.Do("click Canvas/CharacterPanel/InfoSelectionPanel/happinessButton", "click Canvas/CharacterPanel/happiness/ExpectationsPanel/livingButton");
        Assert.Contains("sleepingspotPanel/ownerText: " + human.GetFullName(), Play.Screen());
        Play.Do("click Canvas/FurnitureStatusPanel/sleepingspotPanel/goToOwnerButton");
        Assert.Same(human, Active);
        LightBonfire();
        Incidents.timeToNextMigrant = 0f;
        Play.Do("frames 1");
        Assert.Equal(MigrantEvent.AreExpectationsMet(Humans), Running(GameEventType.Migrant));
        Assert.InRange(Incidents.timeToNextMigrant, 590f, 600f);
    }

    // The spawn key brings a goblin; the resource bar describes a resource under the
    // pointer; new furniture joins the navigation mesh.
    [Fact]
    public void GoblinKeyResourceDescriptionAndNavigationRebuild()
    {
        NewGame();
        int goblins = Humans.GetHumans().Count(h => h.faction is GoblinFaction);
        Play.Do("key SpawnGoblin");
        Assert.Equal(goblins + 1, Humans.GetHumans().Count(h => h.faction is GoblinFaction));
        var entry = GameObject.Find("Canvas/ResourcesPanel").GetComponentsInChildren<ResourcesPanelEntry>()[1];
        Play.Do("hover Canvas/ResourcesPanel/template(Clone)#2");
        Assert.Contains("Canvas/ResourceDescriptionPanel/titleText: " + GameState.GetDisplayNameOfResource(entry.resource), Play.Screen());
        Play.Do("mouse 0 0");
        Assert.DoesNotContain("ResourceDescriptionPanel/titleText", Play.Screen());
        var handler = GameObject.Find("NavMesh").GetComponent<NavMeshHandler>();
        int sources = Private<System.Collections.IList>(handler, "sources").Count;
        LightBonfire();
        Play.Do("frames 2");
        Assert.True(Private<System.Collections.IList>(handler, "sources").Count > sources);
    }

    // A hint comes after three minutes; the help button opens the help menu, which
    // pauses the game, and Escape closes it; the tutorial arrow leads to the bonfire.
    [Fact]
    public void HintsHelpMenuAndTutorialArrow()
    {
        NewGame();
        Engine.step = 1f;
        try { Play.Do("wait 200"); } finally { Engine.step = 0.05f; }
        Assert.Contains("MessagePanel/titleText: Orders", Play.Screen());
        Play.Do("click Canvas/TopRightPanel/helpButton");
        Assert.NotNull(GameObject.Find("Canvas/HelpMenu"));
        Assert.Equal(TimeState.Paused, Play.World<TimeManager>().timeState);
        Play.Do("key Cancel");
        Assert.Null(GameObject.Find("Canvas/HelpMenu"));
        // The bonfire notification's arrow points at the furniture menu, then into it.
        var arrows = Play.World<HighlightManager>();
        Assert.Contains("notificationText: Build a bonfire", Play.Screen());
        Assert.NotNull(GameObject.Find("Canvas/highlightArrow"));
        Assert.Same(arrows.furnitureMenuButton, Private<Highlightable>(arrows, "currentHighlight"));
        Play.Do("click Canvas/BuildMenuPanel/household");
        Assert.NotSame(arrows.furnitureMenuButton, Private<Highlightable>(arrows, "currentHighlight"));
    }

    // The combat toggle switches every colonist.
    [Fact]
    public void CombatToggleSwitchesEveryColonist()
    {
        NewGame();
        Play.Do("click Canvas/CombatModeToggler");
        Assert.All(Humans.colonyFaction.GetLivingHumans(), h => Assert.Equal(ControlMode.Combat, h.controlMode));
    }

    // The rules: bad events are tried by weight (raid 0.5, flu and bugs 0.25) and wait while
    // blocked; flu needs six colonists; injuries and mood events; buying costs 1.5 times the base price; a wish cheat gives 80 points, 180 make a level.
    [Fact]
    public void EventWeightsGatesTradePricesAndWishPoints()
    {
        NewGame();
        var weights = new List<Pair<GameEventType, float>> { new(GameEventType.GoblinRaid, 0.5f), new(GameEventType.Flu, 0.25f), new(GameEventType.BugInfestation, 0.25f) };
        int raidsFirst = Enumerable.Range(0, 2000).Count(_ => Helper.ShuffleWithProbability(weights).First() == GameEventType.GoblinRaid);
        Assert.InRange(raidsFirst, 900, 1100);
        IncidentManager incidents = Incidents;
        incidents.timeToBadEvent = 0f;
        incidents.BlockBadEvents(100f);
        Play.Do("wait 1");
        Assert.True(incidents.timeToBadEvent < 0f);
        // Two colonists: no flu (needs six).
        incidents.badEventsBlockedTime = 0f;
        Assert.False(Running(GameEventType.Flu));
        Assert.False(new FluEvent().TryStartEvent(incidents.gameObject, true));
        // No bugs without a field, also once the last field is gone.
        Furniture soil = Play.PutDown("farmTomatoSoil", Vector3.zero);
        Play.Do("frames 1");
        soil.Destroy();
        Play.Do("frames 1");
        Assert.False(new BugInfestationEvent().TryStartEvent(incidents.gameObject, true));
        // An injury by its timer hurts at most one colonist; a bad mood stops work or makes a lazy day.
        incidents.timeToHurtEvent = 0f;
        Play.Do("frames 1");
        var hurts = new[] { Effect.Type.LegHurt, Effect.Type.LegBroken, Effect.Type.ArmHurt, Effect.Type.ArmBroken };
        // (Only a colonist at work can be hurt; with nobody, the timer retries in 150 s.)
        int hurt = Humans.colonyFaction.GetLivingHumans().Count(h => hurts.Any(h.effectSet.HasEffect));
        Assert.Equal(hurt == 0, incidents.shouldHurtSoon);
        Assert.True(hurt == 1 || incidents.timeToHurtEvent > 149f);
        incidents.ColonistHasBadMood(Active);
        Assert.True(Running(GameEventType.NotWorkingColonist) || Running(GameEventType.LazyDay));
        var apple = new CloudItem(Resource.Apple);
        Assert.Equal((3, 2), (GameState.GetTradePriceOfItem(apple, true), GameState.GetTradePriceOfItem(apple, false)));
        WishManager wishes = Active.wishManager;
        // (A wish fulfilled in the first seconds, a talk, may have brought a few points.)
        int points = wishes.satisfactionPoints;
        wishes.FulfillWish();
        wishes.FulfillWish();
        Assert.Equal((0, points + 160), (wishes.satisfactionLevel, wishes.satisfactionPoints));
        wishes.FulfillWish();
        Assert.Equal((1, points + 60, 1), (wishes.satisfactionLevel, wishes.satisfactionPoints, wishes.lifetimeSatisfactionPoints));
        // Without a goblin camp no raid comes.
        LightBonfire();
        incidents.enemyFactions.Clear();
        incidents.CheatEnemyAttack();
        Assert.False(Running(GameEventType.GoblinRaid));
    }
}
