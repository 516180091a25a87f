// Professions in the character panel and the queue of manual orders.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public partial class ColonistTests
{
    const string ProfPanel = "Canvas/CharacterPanel/profession/ProfessionPanel/";

    // The profession tab, its selection popup and the profession's button in it.
    static void ProfTakeJob(ProfessionType type)
    {
        Play.Do("click Canvas/CharacterPanel/InfoSelectionPanel/professionButton", "click " + ProfPanel + "professionSelectionButton");
        GameObject.Find(ProfPanel + "professionSelectionPanel").transform.GetChild(1 + (int)type).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Play.Do("frames 5");
    }

    // Job XP from the cheat menu until the promote button can be clicked, then the click.
    static void ProfPromote(HumanAI h)
    {
        for (int i = 0; i < 30 && h.profession.GetExperienceProgress(h.profession.type) < 1; i++) Cheat("jobExperienceButton");
        Play.Do("click " + ProfPanel + "promotionPanel/promoteButton");
    }

    [Fact]
    public void SpecializationSwitchedOffInTheProfessionPanel()
    {
        HumanAI h = Humans.GetActiveHuman();
        ProfTakeJob(ProfessionType.Miner);
        string toggle = ProfPanel + "specializationTogglePanel/templateToggle(Clone)";
        Assert.Contains(toggle + "/Label: Mine stone", Play.Screen());
        Play.Do("click " + toggle);
        Assert.Equal(new[] { false, true, true }, h.profession.GetSpecializationValues());
        // Shown again as off when the colonist is selected anew.
        Select(Colonists.First(c => c != h));
        Select(h);
        Assert.False(GameObject.Find(toggle).GetComponent<UnityEngine.UI.Toggle>().isOn);
    }

    [Fact]
    public void SoldierFromTheTrainingDummyTakesAnotherJobInThePanel()
    {
        Furniture dummy = Build("trainingDummy", 4.5f, 0.5f);
        HumanAI h = Colonists[0];
        Select(h);
        Order(dummy.GetPosition().x - spawn.x, dummy.GetPosition().z - spawn.z, "Become a Soldier");
        Assert.True(WaitFor(() => h.profession.type == ProfessionType.Soldier, 30));
        // Changed on the way: the tasks under way are checked against the old job's work.
        Order(-8f, -8f, "Go here");
        ProfTakeJob(ProfessionType.Miner);
        Assert.Equal(ProfessionType.Miner, h.profession.type);
    }

    [Fact]
    public void PromotedInTheProfessionPanelOnceTheExperienceIsReached()
    {
        HumanAI h = Humans.GetActiveHuman();
        h.traitSet.traits.Remove(TraitType.Dumb);
        // Start colonists have a level in one job or a few.
        ProfessionType job = Enum.GetValues<ProfessionType>().Skip(1).Take(6).First(p => h.profession.GetProfessionLevel(p) == 0);
        ProfTakeJob(job);
        Assert.Contains("experienceText: XP: 0 / 50", Play.Screen());
        Play.Do("click " + ProfPanel + "promotionPanel/promoteButton");
        Assert.Equal(0, h.profession.GetProfessionLevel(job));
        ProfPromote(h);
        Assert.Equal(1, h.profession.GetProfessionLevel(job));
        Assert.Contains("experienceText: XP: " + h.profession.GetExperiencePoints(job) + " / 150", Play.Screen());
    }

    [Fact]
    public void JobExperienceAndPromotionUnlockTheNextSkills()
    {
        var (h, job, first, next, skill) = Colonists.SelectMany(c => new[] { (c, ProfessionType.Miner, "Mining stone tools", "Mining iron", Skill.MiningStoneTools),
            (c, ProfessionType.Forester, "Woodcutting stone tools", "Forester master outfit", Skill.WoodcuttingStoneTools),
            (c, ProfessionType.Craftsman, "Making bows", "Craftsman master outfit", Skill.MakingBows) }).First(j => j.c.profession.GetProfessionLevel(j.Item2) == 0);
        h.traitSet.traits.Remove(TraitType.Dumb);
        Select(h);
        Assert.False(h.profession.HasSkill(skill));
        ProfTakeJob(job);
        Assert.Contains("unlockableSkill1: - " + first, Play.Screen());
        Cheat("jobExperienceButton");
        Assert.True(h.profession.GetExperiencePoints(job) > 0);
        Assert.Contains("experienceText: XP: " + h.profession.GetExperiencePoints(job) + " / 50", Play.Screen());
        ProfPromote(h);
        Assert.Contains(next, Play.Screen());
        Assert.DoesNotContain(first, Play.Screen());
        Assert.True(h.profession.HasSkill(skill));
    }

    // Shift held while the option is chosen queues it behind the current order.
    void ProfQueueOrder(float x, float z, string option)
    {
        Mouse(x, z, "right click");
        Play.Do("hold LeftShift", "click " + Play.PathOf(option, "InteractionPanel"), "release LeftShift");
    }

    [Fact]
    public void ShiftQueuesOrdersShownInTheChainWhereOneIsCancelled()
    {
        HumanAI h = Colonists[0];
        Select(h);
        // Paused while the orders are given.
        Play.Do("click Canvas/timeControls/button0");
        Order(-6f, -6f, "Go here");
        ProfQueueOrder(6f, -6f, "Go here");
        ProfQueueOrder(6f, 6f, "Relax");
        Transform chain = GameObject.Find("Canvas/InteractionChainPanel").transform;
        GameObject[] Icons() => chain.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.gameObject).ToArray();
        Play.Do("frames 1");
        Assert.Equal(3, Icons().Length);
        Play.Do("click Canvas/InteractionChainPanel/template(Clone)#2");
        Assert.Equal(2, Icons().Length);
        Play.Do("click Canvas/timeControls/button3");
        // The cancelled stop is skipped: first the place it was sent to, then the queued relaxing.
        float skipped = 99;
        Assert.True(WaitFor(() => (skipped = Mathf.Min(skipped, Vector3.Distance(h.GetPosition(), spawn + new Vector3(6f, 0, -6f)))) > 0
            && Doing(h) == Interaction.Relax && Vector3.Distance(h.GetPosition(), spawn + new Vector3(6f, 0, 6f)) < 1.5f, 60));
        Assert.True(skipped > 3f);
    }
}
