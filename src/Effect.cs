/*
 * Base type for status effects on a HumanAI, identified by a Type value that subclasses switch on
 * to pick titles, rates and behaviour. The owner calls Start, then Update with the owning
 * EffectSet, and routes actions through GetInteractions and Interact. IsEquivalent and
 * AddEquivalent let a repeated effect merge into one already present.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public abstract class Effect
{
    public enum Type
    {
        Bleeding, Healthy, Starving, HealingPotion, Flu, SleepingInBed, AllergicReaction, Bandage, ArmSplint, LegSplint, Unconscious, LegHurt, LegBroken, ArmHurt, ArmBroken, SmallFoodRationsSlowness
    }

    public Type type { get; private set; }
    public Effect(Type type)
    {
        this.type = type;
    }

    public abstract string GetTitle();    
    /// <summary>
    /// Defaults to the plain title; RemovalEffect overrides it to indent itself in the panel.
    /// </summary>
    public virtual string GetTitleInEffectPanel()
    {
        return GetTitle();
    }

    public abstract string GetDescription(HumanAI human);

    public abstract string GetSecondString();    

    public abstract string GetThirdString();

    /// <summary>
    /// Defaults report no health effect and a rate of zero, so only subclasses that override these
    /// change health.
    /// </summary>
    public virtual bool IsHealthRelevant() { return false; }
    public virtual float GetHealthPerSec() { return 0.0f; }
    public virtual float GetHealthPerSecDifficultyAdjusted() { return 0.0f; }

    public virtual List<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction, HumanAI parentHuman)
    {
        return new List<InteractionRestricted>();
    }

    public virtual void Start(HumanAI human) { }

    public virtual bool Interact(Interaction interaction, HumanAI human, HumanAI actor) { return false; }

    public virtual void Update(EffectSet set, HumanAI human) { }

    public virtual void AddEquivalent(Effect effect, HumanAI human) { }
    
    public abstract bool IsEquivalent(Effect effect);
}
