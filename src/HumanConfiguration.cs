/*
 * Holds the identity of one human: names, gender, traits, appearance, profession and personal
 * info. It can roll these at random or rebuild them from a HumanAI.Serializable. The type passed
 * to the first constructor fixes which appearance implementation is used. Randomize relies on the
 * trait set, profession and appearance already existing.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

public class HumanConfiguration
{
    public string firstName;
    public string lastName;
    public Gender gender;
    public TraitSet traitSet;
    public Appearance appearance;
    public Profession profession;
    public HumanType humanType;
    public HumanPersonalInfo personalInfo;

    public HumanConfiguration(HumanType humanType = HumanType.Colonist)
    {
        this.humanType = humanType;
        traitSet = new TraitSet();
        profession = new Profession();
        if (humanType == HumanType.Colonist)
            appearance = new WilhelmAppearance();
        else
            appearance = new GoblinAppearance();
        Randomize();
    }

    public HumanConfiguration(HumanAI.Serializable serial)
    {
        firstName = serial.firstName;
        lastName = serial.lastName;
        traitSet = serial.traitSet.GetTraitSet();
        appearance = serial.appearance;
        profession = serial.profession;
        humanType = serial.humanType;
    }

    public void Randomize()
    {
        gender = UnityEngine.Random.Range(0f, 1f) < 0.5f ? Gender.Male : Gender.Female;
        firstName = HumanManager.GetRandomHumanNamePart(false, gender);
        lastName = HumanManager.GetRandomHumanNamePart(true, gender);
        appearance.Randomize(gender);

        personalInfo = new HumanPersonalInfo();

        // Range with int arguments excludes the maximum, so 3, 4 or 5 points are drawn. The
        // experience roll receives the value RandomizeTraits returns, not the original draw.
        int points = UnityEngine.Random.Range(3, 6);
        points = traitSet.RandomizeTraits(points, humanType);

        profession.RandomizeExperience(points, traitSet);
    }

}
