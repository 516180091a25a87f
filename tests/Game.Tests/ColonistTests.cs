// Colonists' needs, work, equipment and professions in a new game:
// orders given with the start's commands, then game time waited at very fast speed.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using Xunit.Abstractions;

public partial class ColonistTests : IDisposable
{
    readonly Vector3 spawn;
    readonly ITestOutputHelper log;

    public ColonistTests(ITestOutputHelper log)
    {
        this.log = log;
        // The editor's cheat menu gives stock and unlocks research as a later game would have.
        Engine.isEditor = true;
        NextRun.NewGame();
        Vector3 p = Play.World<WorldCreator>().spawnPoint;
        spawn = new Vector3((int)p.x, 0, (int)p.z);
        // The colonists' work is tested without the bad event (raid, flu or bugs) that a new game
        // brings after 40 s; IncidentTests start those.
        Play.World<IncidentManager>().BlockBadEvents(3000);
        Play.Do("click Canvas/timeControls/button3");
    }

    public void Dispose()
    {
        Play.LeaveEditor();
        NextRun.Forget();
    }

    static void Cheat(params string[] buttons)
    {
        if (!IngameDebugger.IsDebuggingEnabled()) Play.Do("key debugMenu", "click Canvas/IngameDebugger/debugPopup/debugSwitchButton");
        foreach (string b in buttons) Play.Do("click Canvas/CheatMenu/" + b);
    }

    static HumanAI[] Colonists => Play.World<HumanManager>().colonyFaction.GetLivingHumans().ToArray();
    static int Stock(Resource r) => GameState.Instance.GetResource(r);

    void Mouse(float x, float z, string use = "") => Play.Do(FormattableString.Invariant($"mouse {spawn.x + x} {spawn.z + z} {use}"));

    // Placed as the household menu places it, then built by the colonists.
    Furniture Build(string name, float x, float z)
    {
        // A colonist under the pointer would take the click (and be selected, out of Build mode);
        // then the menu is opened and the piece placed again.
        int tries = 0;
        do
        {
            WaitFor(() => Colonists.All(h => Vector3.Distance(h.GetPosition(), spawn + new Vector3(x, 0, z)) > 1.5f), 30);
            Play.Do("click Canvas/BuildMenuPanel/household", "call ClickHandler SetBuildingFurniture " + name);
            Mouse(x, z, "left click");
        } while (GameState.Instance.gameMode != GameMode.Build && ++tries < 10);
        Play.Do("click Canvas/BuildMenuPanel/household");
        Furniture f = FurnitureFactory.GetFurnitures().Last(f => f.GetDescription().name == name);
        // Colonists who fall asleep (tired, or at night) build nothing until rested: sleeping on the
        // ground takes up to 280 s with insomnia.
        Assert.True(WaitFor(() => f.IsBuilt(), 600), name + " not built " + string.Join(",", Colonists.Select(Doing)));
        return f;
    }

    // Game time at very fast speed (0.4 game seconds a step) until done, at most that many game seconds.
    static bool WaitFor(Func<bool> done, float seconds)
    {
        for (int i = 0; i < seconds * 2.5f && !done(); i++) Play.Do("wait 0.1");
        return done();
    }

    static HumanManager Humans => Play.World<HumanManager>();
    static Interaction Doing(HumanAI h) => h.GetCurrentInteraction();

    // Selects the colonist as a click on it does.
    static void Select(HumanAI h) => Play.Do(FormattableString.Invariant($"mouse {h.GetPosition().x} {h.GetPosition().z} left click"));

    // Right-click at (x, z) for the selected colonists, then the option with that text in the ring.
    void Order(float x, float z, string option)
    {
        Mouse(x, z, "right click");
        Play.Do("click " + Play.PathOf(option, "InteractionPanel"));
    }

    // Clicks a piece of furniture in the household menu: its status panel opens.
    void SelectFurniture(Furniture f)
    {
        // A colonist standing on it takes the click; then the click is tried again.
        for (int i = 0; i < 20 && GameState.Instance.gameMode != GameMode.FurnitureStatus; i++)
        {
            Mouse(f.GetPosition().x - spawn.x + (i % 3 - 1) * 0.4f, f.GetPosition().z - spawn.z + (i / 3 % 3 - 1) * 0.4f, "left click");
        }
        Assert.Equal(GameMode.FurnitureStatus, GameState.Instance.gameMode);
    }

    [Fact]
    public void HungryColonistEatsFromTheBasketTheyBuilt()
    {
        Build("appleBasket", 4.5f, 0.5f);
        HumanAI h = Colonists[0];
        int food = Stock(Resource.FoodRawEdible) + Stock(Resource.FoodCooked);
        h.hunger = 0.1f;
        Assert.True(WaitFor(() => h.hunger > 0.5f, 200));
        Assert.True(Stock(Resource.FoodRawEdible) + Stock(Resource.FoodCooked) < food);
        Assert.NotEmpty(h.mealHistory);
    }

    [Fact]
    public void TiredColonistSleepsInTheBagAndHurtOneTakesAPotion()
    {
        Cheat("resourcesButton");
        Build("sleepingBag", 4.5f, 1f);
        Build("potionMedicineStorage", -3.5f, 0.5f);
        HumanAI tired = Colonists[0], hurt = Colonists[1];
        int potions = Stock(Resource.HealingPotion);
        tired.energy = 0.1f;
        hurt.health = 40;
        Assert.True(WaitFor(() => Doing(tired) == Interaction.Sleep, 100));
        Assert.True(WaitFor(() => tired.energy > 0.3f, 300));
        Assert.True(WaitFor(() => Stock(Resource.HealingPotion) < potions, 200));
        Assert.True(hurt.effectSet.HasEffect(Effect.Type.HealingPotion));
    }

    [Fact]
    public void HungerAndEnergyFallAndStarvingHurts()
    {
        HumanAI h = Colonists[0];
        float hunger = h.hunger, energy = h.energy;
        Play.Do("wait 5");
        Assert.InRange(h.hunger, 0.01f, hunger - 0.001f);
        Assert.True(h.energy < energy);
        h.hunger = -0.1f;
        float health = h.health;
        Assert.True(WaitFor(() => h.effectSet.HasEffect(Effect.Type.Starving), 30));
        Assert.True(WaitFor(() => h.health < health, 60));
    }

    [Fact]
    public void IdleColonistsRelaxTalkOrSitAndManualOrdersOverrule()
    {
        Build("chairStump0", 3.5f, 0.5f);
        var idle = new[] { Interaction.Relax, Interaction.Talk, Interaction.Sit, Interaction.Enjoy };
        // Each colonist's pastime is rolled every 40 to 80 s, and a roll may find nothing to do (no fire
        // to enjoy, no one talkative): several rolls are waited for.
        Assert.True(WaitFor(() => Colonists.Any(h => idle.Contains(Doing(h))), 300), string.Join(",", Colonists.Select(Doing)));

        // A right-click on the ground or the chair offers the orders; the chosen one runs.
        HumanAI h = Colonists[0];
        Select(h);
        Order(-4f, -4f, "Go here");
        Assert.Equal(Interaction.GoHere, Doing(h));
        Assert.True(WaitFor(() => Vector3.Distance(h.GetPosition(), spawn + new Vector3(-4f, 0, -4f)) < 1f, 30));
        Order(-6f, -4f, "Relax");
        Assert.True(WaitFor(() => Doing(h) == Interaction.Relax, 30));
    }

    [Fact]
    public void ColonistsAreSelectedByClickBoxAndPortrait()
    {
        HumanAI[] both = Colonists;
        Select(both[1]);
        Assert.Same(both[1], Humans.GetActiveHuman());
        Assert.Contains("CharacterPanel/nameText: " + both[1].GetFullName(), Play.Screen());
        // The portraits: the second, then the first.
        Play.Do("click Canvas/TeamPanel/template(Clone)#2");
        HumanAI second = Humans.GetActiveHuman();
        Play.Do("click Canvas/TeamPanel/template(Clone)");
        Assert.NotSame(second, Humans.GetActiveHuman());
        // A box dragged round both makes a group.
        Mouse(-7, -7, "left down");
        Mouse(7, 7);
        Mouse(7, 7, "left up");
        Assert.Equal(2, Humans.GetActiveHumanGroup().Count);
        Assert.Equal(GameMode.PeopleGroup, GameState.Instance.gameMode);
        Assert.True(GameObject.Find("Canvas/HumanGroupPanel").activeInHierarchy);
    }

    [Fact]
    public void InjuryUnconsciousnessAndDeath()
    {
        HumanAI h = Colonists[0];
        Select(h);
        Cheat("hurtLegButton");
        Assert.True(h.effectSet.HasEffect(Effect.Type.LegHurt));
        Assert.True(h.GetWalkSpeed() < Colonists.First(o => o != h).GetWalkSpeed());
        Play.Do("click Canvas/CharacterPanel/InfoSelectionPanel/statusButton");
        Assert.Contains("Hurt", Play.Screen());
        Cheat("loseConsciousnessButton");
        Assert.False(h.conscious);
        // The Survivor trait cancels one death.
        for (int i = 0; i < 2 && h.alive; i++) Cheat("dieButton");
        Assert.False(h.alive);
        Play.Do("wait 1");
        Assert.Single(Colonists);
        Assert.NotEqual(GameMode.GameOver, GameState.Instance.gameMode);
    }

    [Fact]
    public void PartyAtTheBeerTable()
    {
        Cheat("resourcesButton", "unlockEverythingButton");
        Build("beerRefillBarrel", 4.5f, 0.5f);
        Furniture table = Build("tableBeer0", 3f, 3.5f);
        SelectFurniture(table);
        Play.Do("click Canvas/FurnitureStatusPanel/partyPanel/startPartyButton");
        Assert.Contains(Play.World<IncidentManager>().currentEvents, e => e.GetEventType() == GameEventType.Party);
        Assert.True(WaitFor(() => Colonists.All(c => c.IsPartying()), 30));
    }

    [Fact]
    public void ForesterChosenInTheProfessionPanelCutsTrees()
    {
        HumanAI h = Humans.GetActiveHuman();
        Play.Do("click Canvas/CharacterPanel/InfoSelectionPanel/professionButton",
            "click Canvas/CharacterPanel/profession/ProfessionPanel/professionSelectionButton");
        Play.Do("click Canvas/CharacterPanel/profession/ProfessionPanel/professionSelectionPanel/templateButton(Clone)#" + (1 + (int)ProfessionType.Forester));
        Assert.Equal(ProfessionType.Forester, h.profession.type);
        Play.Do("frames 1");
        Assert.Contains("Forester", Play.Screen());
        int wood = Stock(Resource.Wood);
        // Some landings have no tree within the 40 units a forester searches; then the forester
        // starts beside the nearest one.
        Vector3 tree = FurnitureFactory.GetDesignatables(Designation.CutTree).Select(d => d.parent.GetPosition()).OrderBy(p => (p - h.GetPosition()).sqrMagnitude).First();
        if (Vector3.Distance(tree, h.GetPosition()) > 40f && NavMesh.SamplePosition(tree, out NavMeshHit hit, 10f, -1)) h.SetPosition(hit.position);
        // Night falls after 360 s; then the colonists sleep until the next morning.
        Assert.True(WaitFor(() => Stock(Resource.Wood) > wood, 900), string.Join(",", Colonists.Select(Doing)));
    }

    [Fact]
    public void ResearchPickedInThePanelIsAdvancedByAScholar()
    {
        Cheat("resourcesButton");
        Play.Do("click Canvas/ScienceSummary/researchButton");
        Play.Do("click " + Play.PathOf("Farming", "ResearchPanel"));
        Assert.Equal("farming", ResearchManager.Instance.GetCurrentResearch());
        Build("bookStand", 4.5f, 0.5f);
        HumanAI scholar = Colonists[0];
        Select(scholar);
        Order(4.5f, 0.5f, "Become a Scholar");
        Assert.True(WaitFor(() => scholar.profession.type == ProfessionType.Scholar, 30));
        int crystals = Stock(Resource.Crystal);
        Assert.True(WaitFor(() => ResearchManager.Instance.IsResearched("farming"), 600));
        Assert.Equal(crystals - 5, Stock(Resource.Crystal));
    }

    [Fact]
    public void ColonistLearnsAtTheBookshelf()
    {
        Furniture shelf = Build("bookshelf", 4.5f, 0.5f);
        // Traits are random; a dumb colonist can't learn.
        HumanAI h = Colonists[0];
        h.traitSet.traits.Remove(TraitType.Dumb);
        Select(h);
        Order(4.5f, 0.5f, "Learn mining");
        int xp = h.profession.GetExperiencePoints(ProfessionType.Miner);
        Assert.True(WaitFor(() => Doing(h) == Interaction.LearnMining, 60));
        Assert.True(WaitFor(() => h.profession.GetExperiencePoints(ProfessionType.Miner) > xp, 120));
    }

    [Fact]
    public void CraftsmanMakesAWateringCanAtTheWorkbench()
    {
        Cheat("resourcesButton");
        Furniture bench = Build("workbench", 4f, 0.5f);
        HumanAI crafter = Colonists[0];
        Select(crafter);
        Order(bench.GetPosition().x - spawn.x, 0.5f, "Become a Craftsman");
        Assert.True(WaitFor(() => crafter.profession.type == ProfessionType.Craftsman, 30));
        SelectFurniture(bench);
        Assert.Contains("Watering can", Play.Screen());
        int cans = GameState.Instance.GetEquipment("wateringCan"), wood = Stock(Resource.Wood);
        GameObject.Find("Canvas/FurnitureStatusPanel/productionPanel").GetComponentsInChildren<ProductionDetailPanel>().First(p => p.titleText.text.Contains("Watering")).addButton.onClick.Invoke();
        Assert.True(WaitFor(() => GameState.Instance.GetEquipment("wateringCan") > cans, 200));
        Assert.Equal(wood - 3, Stock(Resource.Wood));
    }

    // The rules the jobs rest on: what blocks an interaction, which food is chosen, what
    // production and research cost.
    [Fact]
    public void RestrictionsFoodChoiceAndCosts()
    {
        Cheat("resourcesButton");
        Furniture basket = Build("appleBasket", 4.5f, 0.5f), shelf = Build("bookshelf", -3.5f, 0.5f), rack = Build("equipmentRackTool0", 0.5f, 4.5f);
        HumanAI h = Colonists[0];
        Interactable bookshelf = shelf.GetInteractable();
        // Dumb colonists can't learn; a rack's tool is only for its owner.
        h.traitSet.AddTrait(TraitType.Dumb, h);
        Assert.DoesNotContain(Interaction.LearnMining, bookshelf.GetPossibleInteractions(h, false));
        rack.GetModule<EquipmentStorageModule>().PutInStorage("wateringCan");
        Assert.DoesNotContain(Interaction.Equip, rack.GetInteractable().GetPossibleInteractions(h, false));

        // Allergens come last in the meal choice; an empty stock closes the basket.
        h.traitSet.AddTrait(TraitType.AllergicToApples, h);
        var allergens = h.traitSet.GetAllergicFood();
        Assert.Contains(Resource.Apple, allergens);
        Assert.Equal(allergens.OrderBy(r => r), h.expectations.foodExpectation.GetMealPreferences(h).TakeLast(allergens.Count).OrderBy(r => r));
        Assert.Same(basket.GetInteractable(), h.expectations.foodExpectation.SelectBestFoodContainer(new[] { basket.GetInteractable() }, h));
        Assert.Contains(Interaction.Eat, basket.GetInteractable().GetPossibleInteractions(h, false));
        foreach (Resource r in GameState.GetChildResources(Resource.FoodRawEdible)) GameState.Instance.AddResource(r, -Stock(r));
        Assert.Null(h.expectations.foodExpectation.SelectBestFoodContainer(new[] { basket.GetInteractable() }, h));
        Assert.DoesNotContain(Interaction.Eat, basket.GetInteractable().GetPossibleInteractions(h, false));
        // The last strawberry in stock is still chosen.
        GameState.Instance.AddResource(Resource.Strawberry, 1);
        Assert.Same(basket.GetInteractable(), h.expectations.foodExpectation.SelectBestFoodContainer(new[] { basket.GetInteractable() }, h));

        // A recipe needs its ingredients in stock.
        Furniture fire = Build("campfire", 0.5f, -3.5f);
        ProductionModule cooking = fire.GetModule<ProductionModule>();
        cooking.TryAddProduction(cooking.productionDescriptions.First(d => d.output == "bakedApple"));
        Assert.False(cooking.HasEnoughResources());

        // Research follows the tree and costs its crystals.
        ResearchManager research = ResearchManager.Instance;
        Assert.False(research.TrySetCurrentResearch("cooking"));
        Assert.True(research.TrySetCurrentResearch("farming"));
        research.AddResearch(Resource.Crystal, 4);
        Assert.False(research.IsResearched("farming"));
        research.AddResearch(Resource.Crystal, 1);
        Assert.True(research.IsResearched("farming"));
        Assert.True(research.CanResearch("cooking"));
    }
}
