/*
 * Timed treatment effect, such as a bandage or splint. Update adds the frame time and, once
 * completionTime seconds have passed, removes from the set the first effect whose type
 * GetRemovalTypes lists. It has no health rate and shows a countdown instead.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class RemovalEffect : Effect
{
    float completedTime;
    float completionTime;

    public RemovalEffect(Type type, float completionTime) : base(type)
    {
        this.completedTime = 0;
        this.completionTime = completionTime;
    }

    public override void Update(EffectSet set, HumanAI human)
    {
        completedTime += Time.deltaTime;
        if(completedTime >= completionTime)
        {
            // Find returns the first match, so one matching effect is targeted per call; for types
            // with no removal targets it returns null.
            Effect effectToRemove = set.effects.Find(x => GetRemovalTypes().Contains(x.type));
            set.RemoveEffect(effectToRemove, human);
        }
    }

    public override string GetTitleInEffectPanel()
    {
        // Indented with an arrow so it reads as belonging to the line above it in the effect
        // panel.
        return "   ↳ " + GetTitle();
    }

    public override string GetTitle()
    {
        return Localization.GetText("effectTitle_" + type.ToString());
    }

    public override string GetDescription(HumanAI human)
    {
        return Localization.GetText("effectDesc_" + type.ToString(), human.gender);
    }

    public override string GetSecondString()
    {
        return "";
    }

    public override string GetThirdString()
    {
        // Shown as minutes and two-digit seconds, e.g. 125.4 s left gives 2:05.
        var timeLeft = completionTime - completedTime;
        int minutes = Mathf.FloorToInt(timeLeft / 60);
        int seconds = Mathf.FloorToInt(timeLeft % 60);

        return "(" + minutes + ":" + seconds.ToString("d2") + ")";
    }

    public override bool IsEquivalent(Effect effect)
    {
        if(!(effect is RemovalEffect))
            return false;

        return ((RemovalEffect)effect).type == type;
    }

    /// <summary>
    /// Bandage ends bleeding and each splint ends both the hurt and broken states of its limb;
    /// other types target nothing.
    /// </summary>
    public Type[] GetRemovalTypes()
    {
        switch(type)
        {
            case Type.Bandage:
                return new Type[] { Type.Bleeding };
            case Type.LegSplint:
                return new Type[] { Type.LegHurt, Type.LegBroken };
            case Type.ArmSplint:
                return new Type[] { Type.ArmHurt, Type.ArmBroken };
            default:
                return new Type[0];
        }
    }
}
