/*
 * Decides when a colonist envies another colonist's bedroom, and keeps that thought only while the
 * gap lasts. IsEnvyConditionMet compares the colonist's bedroom beauty with the faction average
 * and picks a target. Update drops the thought once that test fails. A name change on the target
 * re-runs UpdateCached so the cached text shows the new name.
 */
using System.Collections.Generic;
using System.Linq;

public class EnvyThought : Thought
{
    public static bool IsEnvyConditionMet(HumanAI human, out HumanAI envyTarget)
    {
        envyTarget = null;
        if (human == null || !human.IsValid() || human.GetBedroom() == null)
        {
            return false;
        }

        var humanBeauty = human.GetBedroom().GetBeauty();
        var averageBeauty = human.faction.GetLivingHumans().Where(x => x.GetBedroom() != null)
            .Average(x => x.GetBedroom().GetBeauty());
        // The average includes the colonist's own bedroom, and both tests must hold: with own
        // beauty 10 and average 20, the gap 10 exceeds 5 and 20 exceeds 17, so envy applies; with
        // own 20 and average 26, 26 is below 34, so it does not.
        var isEnvyCondition = averageBeauty - humanBeauty > 5 && averageBeauty > humanBeauty * 1.7f;

        if (isEnvyCondition)
        {
            // The target is the most beautiful bedroom among the other colonists, whether or not
            // it is above the average.
            envyTarget = human.faction.GetLivingHumans()
                .Where(x => x != human && x.GetBedroom() != null)
                .MaxBy(x => x.GetBedroom().GetBeauty());
        }

        return isEnvyCondition;
    }

    public static bool IsEnvyConditionMetForSpecificHuman(HumanAI human, HumanAI envyTarget)
    {
        if (human == null || !human.IsValid() || human.GetBedroom() == null ||
            envyTarget == null || !envyTarget.IsValid() || envyTarget.GetBedroom() == null ||
            human == envyTarget)
        {
            return false;
        }

        var humanBeauty = human.GetBedroom().GetBeauty();
        var envyTargetBeauty = envyTarget.GetBedroom().GetBeauty();

        // Uses the same two thresholds as above, but against one given colonist instead of the
        // faction average.
        return envyTargetBeauty - humanBeauty > 5 && envyTargetBeauty > humanBeauty * 1.7f;
    }

    public EnvyThought(Thought.Type type, HumanAI envyTarget) : base(type, envyTarget)
    {
        envyTarget.onNameChanged.AddListener(UpdateCachedEnvyTargetNameChange);
    }

    public EnvyThought(EnvyThought.Serializable serial) : base(serial)
    {
    }

    private void UpdateCachedEnvyTargetNameChange(HumanAI human)
    {
        UpdateCached();
    }

    public override void Update(HumanAI human)
    {
        // Only the faction-average test is checked again here; the stored target is not consulted,
        // and the out value is not used.
        if (!IsEnvyConditionMet(human, out var envyTarget))
        {
            stack = 0;
        }
    }

    public override Thought.Serializable GetSerializable()
    {
        return new EnvyThought.Serializable(this);
    }

    public override void InitReferencesFromSerializable(Thought.Serializable serial, Dictionary<long, Referenceable> references)
    {
        base.InitReferencesFromSerializable(serial, references);
        // Subscribes here rather than in the loading constructor, because thoughtTarget is only
        // set by the base call just above.
        thoughtTarget.onNameChanged.AddListener(UpdateCachedEnvyTargetNameChange);
    }

    [System.Serializable]
    public new class Serializable : Thought.Serializable
    {
        public Serializable(EnvyThought thought) : base(thought)
        {
        }

        public override Thought GetThought()
        {
            return new EnvyThought(this);
        }
    }
}
