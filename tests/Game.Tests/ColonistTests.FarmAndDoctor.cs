// Farming, doctor care and cooking orders: field, patient and fire set up beside the colonists.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public partial class ColonistTests
{
    // The profession panel's choice for the active colonist, with one specialization left on.
    static HumanAI Become(ProfessionType type, int keep)
    {
        // Captured before any clicks, so the colonist returned and checked is the one selected on
        // entry; the profession panel acts on that same active colonist.
        HumanAI h = Humans.GetActiveHuman();
        const string panel = "Canvas/CharacterPanel/profession/ProfessionPanel/";
        Play.Do("click Canvas/CharacterPanel/InfoSelectionPanel/professionButton", "click " + panel + "professionSelectionButton");
        // Child 0 of the selection panel is skipped, and the buttons after it are taken in
        // ProfessionType order: a type whose value is 2 clicks child 3.
        GameObject.Find(panel + "professionSelectionPanel").transform.GetChild(1 + (int)type).GetComponent<Button>().onClick.Invoke();
        Play.Do("frames 5");
        Toggle[] toggles = GameObject.Find(panel + "specializationTogglePanel").GetComponentsInChildren<Toggle>();
        // Leaves only the toggle at index keep on. A keep outside the range turns every toggle
        // off, and the count assert below then fails.
        for (int i = 0; i < toggles.Length; i++) toggles[i].isOn = i == keep;
        Assert.Equal(type, h.profession.type);
        // Proves the toggles reached the profession: with four toggles and keep 1, exactly three
        // specialization values must be off.
        Assert.Equal(toggles.Length - 1, h.profession.GetSpecializationValues().Count(on => !on));
        return h;
    }

    // The other colonist knocked out: a relaxing colonist whom chats keep interrupting never
    // gets to work.
    static void KnockOutTheOther(HumanAI worker)
    {
        // First throws when there is no other colonist, so these tests need at least two.
        Select(Colonists.First(c => c != worker));
        Cheat("loseConsciousnessButton");
        // Selecting the worker again makes it the active human, which Become then reads.
        Select(worker);
    }

    /// <summary>
    /// Looks only at the direct children of the field's transform and matches any name containing
    /// model. Cast is needed because Transform enumerates without a generic type.
    /// </summary>
    static bool Plant(Furniture soil, string model) => soil.GetTransform().Cast<Transform>().Any(c => c.name.Contains(model));

    [Fact]
    public void FarmerSowsAndHarvestsTomatoesAndWinterKillsThem()
    {
        Cheat("resourcesButton", "unlockEverythingButton");
        // The farmer-to-be is the active colonist at this point, so the other colonist is the one
        // knocked out.
        KnockOutTheOther(Humans.GetActiveHuman());
        Become(ProfessionType.Farmer, 0);
        Furniture soil = Build("farmTomatoSoil", 4.5f, 0.5f);
        // A quick crop: the field's own growth time, shortened.
        soil.GetModule<SoilModule>().timeToGrow = 30;
        soil.GetModule<SoilModule>().timeToGrowDeviation = 5;
        Assert.True(WaitFor(() => Plant(soil, "tomatoSeed"), 200));
        // The stock is read only after the seed is in the ground, so the wait below needs a
        // harvest that comes after this sowing.
        int tomatoes = Stock(Resource.Tomato);
        Assert.True(WaitFor(() => Stock(Resource.Tomato) > tomatoes, 200));
        // Sown again, then fifteen days on: winter kills the tomato.
        Assert.True(WaitFor(() => Plant(soil, "tomatoSeed"), 200));
        // Each call moves the world one day on at once. The season and the dead plant are checked
        // right afterwards, with no wait for colonists to act.
        for (int day = 0; day < 15; day++) Play.Do("call WorldScripts NextDay");
        Assert.Equal(Season.Winter, SeasonManager.GetCurrentSeason());
        Assert.True(Plant(soil, "tomatoDead"));
    }

    [Fact]
    public void DoctorGivesPotionAndFoodToAnUnconsciousColonist()
    {
        Cheat("resourcesButton");
        // The doctor keeps specialization 1 on. The patient is the other colonist, who is selected
        // so the cheat knocks out the patient.
        HumanAI doctor = Become(ProfessionType.Doctor, 1), patient = Colonists.First(h => h != doctor);
        Select(patient);
        Cheat("loseConsciousnessButton");
        patient.health = 40;
        // Hunger is set low so the wait below can only pass once food has raised it above 0.5.
        patient.hunger = 0.3f;
        int potions = Stock(Resource.HealingPotion);
        Assert.True(WaitFor(() => patient.effectSet.HasEffect(Effect.Type.HealingPotion) && patient.hunger > 0.5f, 100));
        // Exactly one potion is used, even though the test keeps running until the patient has
        // also been fed.
        Assert.Equal(potions - 1, Stock(Resource.HealingPotion));
        // The care leaves the patient unconscious, so the doctor's actions must work on a colonist
        // who cannot act.
        Assert.False(patient.conscious);
    }

    [Fact]
    public void FarmerCooksAtTheCampfireWithoutEnd()
    {
        Cheat("resourcesButton");
        KnockOutTheOther(Humans.GetActiveHuman());
        Become(ProfessionType.Farmer, 1);
        Furniture fire = Build("campfire", 4.5f, 0.5f);
        // Selecting the fire opens the status panel whose production panel is searched next.
        SelectFurniture(fire);
        Transform panel = GameObject.Find("Canvas/FurnitureStatusPanel/productionPanel").transform;
        panel.GetComponentsInChildren<ProductionDetailPanel>().First(p => p.titleText.text == "Baked apple").addButton.onClick.Invoke();
        // One frame passes so the added order exists as an entry before Single requires exactly
        // one.
        Play.Do("frames 1");
        panel.GetComponentsInChildren<ProductionPanelEntry>().Single().productionModeDropdown.value = (int)ProductionMode.ProduceInfinite;
        int baked = Stock(Resource.BakedApple), apples = Stock(Resource.Apple);
        // Three baked apples prove the order goes on past a single batch. On failure, the message
        // lists what each colonist is doing.
        Assert.True(WaitFor(() => Stock(Resource.BakedApple) >= baked + 3, 200), string.Join(",", Colonists.Select(Doing)));
        Assert.True(Stock(Resource.Apple) <= apples - 3);
    }
}
