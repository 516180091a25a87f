/*
 * Models injuries and unconsciousness that end after a random time, splint treatments that can
 * help, worsen the injury or fail, and a plain text-only effect. A TimedEffect counts down in
 * Update, which EffectSet calls while deferring list changes, and when time runs out it applies
 * its outcome and removes itself. Hurt and broken versions of the same limb are equivalent, so
 * adding a broken limb to a hurt one replaces it through AddEquivalent. GetInteractions offers
 * splinting and Interact resolves it, both only while no removal effect covers the effect's type,
 * and each attempt starts a one-minute cooldown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class TimedEffect : Effect
{
    /// <summary>
    /// Seconds left before the effect ends; it drops below zero on the frame it expires.
    /// </summary>
    float remainingTime;
    public TimedEffect( Type effectType ) : base( effectType )
    {
        // No treatment cooldown is pending when the effect is created.
        remainingTime = CalculateRemainingTime( effectType );
        currentTimeToNextTreatment = 0;
    }

    public override void Start( HumanAI human )
    {
        switch( type )
        {
            // Broken limbs also clear the human's interactions before the notification; hurt limbs
            // only notify.
            case Type.LegBroken:
                human.ClearInteractions(false);
                NotificationPanel.ShowNotification( NotificationMessage.LegBroken, human );
                break;

            case Type.LegHurt:
                NotificationPanel.ShowNotification( NotificationMessage.LegHurt, human );
                break;

            case Type.ArmBroken:
                human.ClearInteractions(false);
                NotificationPanel.ShowNotification( NotificationMessage.ArmBroken, human );
                break;

            case Type.ArmHurt:
                NotificationPanel.ShowNotification( NotificationMessage.ArmHurt, human );
                break;

            default:
                break;
        }
    }

    public float CalculateRemainingTime( Type effectType )
    {
        // UnityEngine.Random.Range with int arguments excludes the upper bound, so Unconscious
        // lasts 150 to 209 seconds and each limb injury lasts 2400 to 3599 seconds. Any other type
        // throws, which makes the constructor throw as well.
        switch( effectType )
        {
            case Type.Unconscious:
                return UnityEngine.Random.Range( 150, 210 );

            case Type.LegHurt:
                return UnityEngine.Random.Range( 40 * 60, 60 * 60 );

            case Type.LegBroken:
                return UnityEngine.Random.Range( 40 * 60, 60 * 60 );

            case Type.ArmHurt:
                return UnityEngine.Random.Range( 40 * 60, 60 * 60 );

            case Type.ArmBroken:
                return UnityEngine.Random.Range( 40 * 60, 60 * 60 );
        }
        throw new Exception( "Unsupported timed effect: " + effectType );
    }

    public override void Update( EffectSet set, HumanAI human )
    {
        remainingTime -= Time.deltaTime;
        currentTimeToNextTreatment -= Time.deltaTime;
        // On expiry, Unconscious wakes the human and LegBroken leaves the Limping trait; other
        // types simply end. When called from EffectSet.Update, the RemoveEffect below is queued
        // until that loop finishes.
        if( remainingTime < 0 )
        {
            if( type == Type.Unconscious )
            {
                human.GainConsciousness();
            }
            else if( type == Type.LegBroken )
            {
                human.traitSet.AddTrait( TraitType.Limping, human );
            }

            set.RemoveEffect( this, human );
        }
    }

    public override string GetTitle()
    {
        return Localization.GetText( "effectTitle_" + type );
    }

    public override string GetDescription( HumanAI human )
    {
        return Helper.SubstituteText( Localization.GetText( "effectDesc_" + type ), new Dictionary<string, string>() { { "firstName", human.firstName } }, human.gender );
    }

    public override string GetSecondString()
    {
        return "";
    }

    public override string GetThirdString()
    {
        if( remainingTime < 0 )
        {
            return "";
        }

        // For example, 125.7 seconds left gives 2 minutes and 5 seconds, shown as (2:05).
        var minutes = Mathf.FloorToInt( remainingTime / 60 );
        var seconds = Mathf.FloorToInt( remainingTime % 60 );

        return "(" + minutes + ":" + seconds.ToString( "d2" ) + ")";
    }

    public override List<InteractionRestricted> GetInteractions( HumanAI actor, bool issuedByAI, bool objectInteraction, HumanAI parentHuman )
    {
        // Requires the ApplySplints skill and passes the absolute time the cooldown ends. Update
        // keeps counting the cooldown below zero, so that time can already be past.
        var restrictions = new List<InteractionRestriction>() { new InteractionRestrictionSkill( Skill.ApplySplints ), new InteractionRestrictionTiming( Time.time + currentTimeToNextTreatment ) };
        // No splint is offered once a removal effect covering this type is present on the patient.
        if( parentHuman.effectSet.effects.Find( x => ( x is RemovalEffect ) && ( x as RemovalEffect ).GetRemovalTypes().Contains( type ) ) == null )
        {
            switch( type )
            {
                case Type.LegHurt:
                case Type.LegBroken:
                    return new List<InteractionRestricted>() { new InteractionRestricted( Interaction.SplintLeg, restrictions ) };

                case Type.ArmHurt:
                case Type.ArmBroken:
                    return new List<InteractionRestricted>() { new InteractionRestricted( Interaction.SplintArm, restrictions ) };
            }
        }
        return new List<InteractionRestricted>();
    }

    public override bool Interact( Interaction interaction, HumanAI human, HumanAI actor )
    {
        // SplintMaster halves the chance of a bad outcome and makes the success roll automatic.
        var hasSplintMaster = actor.profession.HasSkill( Skill.SplintMaster );

        if( human.effectSet.effects.Find( x => ( x is RemovalEffect ) && ( x as RemovalEffect ).GetRemovalTypes().Contains( type ) ) == null )
        {
            switch( type )
            {
                case Type.LegHurt:
                    switch( interaction )
                    {
                        case Interaction.SplintLeg:
                            // Two independent rolls decide the result. Without SplintMaster, 10%
                            // worsen the injury and half of the remaining 90% succeed, giving
                            // 10/45/45. With it, 5% worsen and 95% succeed.
                            float chanceOfFailure = hasSplintMaster ? 0.05f : 0.1f;
                            if( UnityEngine.Random.Range( 0f, 1f ) < chanceOfFailure )
                            {
                                // Removing this effect first means the new LegBroken finds no
                                // equivalent and is appended directly.
                                human.effectSet.RemoveEffect( this, human );
                                human.effectSet.AddEffect( new TimedEffect( Type.LegBroken ), human );
                            }
                            else if( hasSplintMaster || ( UnityEngine.Random.Range( 0f, 1f ) < 0.5f ) )
                            {
                                // On success a LegSplint RemovalEffect is added, and EffectSet
                                // places it right after the first effect whose type it targets.
                                human.effectSet.AddEffect( new RemovalEffect( Type.LegSplint, 3 * 60 ), human );
                                FloatingTextManager.ShowText( Localization.GetText( "legSplintSuccessful" ), human, 2.5f, Vector3.up * 2.3f, new Color( 0.46f, 1f, 0.46f ), FloatingTextTemplate.Static );
                            }
                            else
                            {
                                FloatingTextManager.ShowText( Localization.GetText( "legSplintFailed" ), human, 2.5f, Vector3.up * 2.3f, new Color( 1f, 0.46f, 0.46f ), FloatingTextTemplate.Static );
                            }

                            // Every handled attempt, whatever its outcome, sets a 60-second
                            // cooldown and reports the interaction as handled.
                            currentTimeToNextTreatment = 1 * 60;
                            return true;
                    }
                    break;
                case Type.LegBroken:
                    switch( interaction )
                    {
                        case Interaction.SplintLeg:
                            float chanceOfBadSolution = hasSplintMaster ? 0.05f : 0.1f;
                            // The bad outcome applies only if the patient is not limping yet. It
                            // ends the broken-leg effect at once and leaves Limping, the same
                            // trait that natural expiry gives.
                            if( UnityEngine.Random.Range( 0f, 1f ) < chanceOfBadSolution && !human.traitSet.HasTrait( TraitType.Limping ) )
                            {
                                human.effectSet.RemoveEffect( this, human );
                                human.traitSet.AddTrait( TraitType.Limping, human );
                                MessagePanel.ShowMessage( GameMessageType.LimpingBecauseOfBadSplintTreatment, human );
                            }
                            else if( hasSplintMaster || ( UnityEngine.Random.Range( 0f, 1f ) < 0.5f ) )
                            {
                                human.effectSet.AddEffect( new RemovalEffect( Type.LegSplint, 3 * 60 ), human );
                                FloatingTextManager.ShowText( Localization.GetText( "legSplintSuccessful" ), human, 2.5f, Vector3.up * 2.3f, new Color( 0.46f, 1f, 0.46f ), FloatingTextTemplate.Static );
                            }
                            else
                            {
                                FloatingTextManager.ShowText( Localization.GetText( "legSplintFailed" ), human, 2.5f, Vector3.up * 2.3f, new Color( 1f, 0.46f, 0.46f ), FloatingTextTemplate.Static );
                            }

                            currentTimeToNextTreatment = 1 * 60;
                            return true;
                    }
                    break;

                case Type.ArmHurt:
                    switch( interaction )
                    {
                        case Interaction.SplintArm:
                            // Mirrors the hurt-leg case: a failed roll turns the hurt arm into
                            // ArmBroken.
                            float chanceOfFailure = hasSplintMaster ? 0.05f : 0.1f;
                            if( UnityEngine.Random.Range( 0f, 1f ) < chanceOfFailure )
                            {
                                human.effectSet.RemoveEffect( this, human );
                                human.effectSet.AddEffect( new TimedEffect( Type.ArmBroken ), human );
                            }
                            else if( hasSplintMaster || ( UnityEngine.Random.Range( 0f, 1f ) < 0.5f ) )
                            {
                                human.effectSet.AddEffect( new RemovalEffect( Type.ArmSplint, 3 * 60 ), human );
                                FloatingTextManager.ShowText( Localization.GetText( "armSplintSuccessful" ), human, 2.5f, Vector3.up * 2.3f, new Color( 0.46f, 1f, 0.46f ), FloatingTextTemplate.Static );
                            }
                            else
                            {
                                FloatingTextManager.ShowText( Localization.GetText( "armSplintFailed" ), human, 2.5f, Vector3.up * 2.3f, new Color( 1f, 0.46f, 0.46f ), FloatingTextTemplate.Static );
                            }

                            currentTimeToNextTreatment = 1 * 60;
                            return true;
                    }
                    break;

                case Type.ArmBroken:
                    switch( interaction )
                    {
                        case Interaction.SplintArm:
                            // A broken arm has no worse outcome. Only the 50% success roll
                            // applies, and SplintMaster skips it.
                            if( hasSplintMaster || ( UnityEngine.Random.Range( 0f, 1f ) < 0.5f ) )
                            {
                                human.effectSet.AddEffect( new RemovalEffect( Type.ArmSplint, 3 * 60 ), human );
                                FloatingTextManager.ShowText( Localization.GetText( "armSplintSuccessful" ), human, 2.5f, Vector3.up * 2.3f, new Color( 0.46f, 1f, 0.46f ), FloatingTextTemplate.Static );
                            }
                            else
                            {
                                FloatingTextManager.ShowText( Localization.GetText( "armSplintFailed" ), human, 2.5f, Vector3.up * 2.3f, new Color( 1f, 0.46f, 0.46f ), FloatingTextTemplate.Static );
                            }

                            currentTimeToNextTreatment = 1 * 60;
                            return true;
                    }
                    break;
            }
        }

        // Reached for interactions this effect does not handle, or while a covering removal effect
        // exists.
        return false;
    }

    public override void AddEquivalent( Effect effect, HumanAI human )
    {
        // Only a hurt limb receiving the broken version is replaced. Any other equivalent
        // addition, such as a second LegHurt or a LegHurt onto a LegBroken, leaves this effect
        // unchanged.
        if( type == Type.LegHurt && effect.type == Type.LegBroken )
        {
            human.effectSet.RemoveEffect( this, human );
            human.effectSet.AddEffect( effect, human );
        }
        else if( type == Type.ArmHurt && effect.type == Type.ArmBroken )
        {
            human.effectSet.RemoveEffect( this, human );
            human.effectSet.AddEffect( effect, human );
        }
    }

    public override bool IsEquivalent( Effect effect )
    {
        // The leg and arm pairs are the only groups that span two types; any other type is
        // equivalent only to itself.
        Type[][] typeGroups =
        {
            new[] { Type.LegHurt, Type.LegBroken },
            new[] { Type.ArmHurt, Type.ArmBroken }
        };

        foreach( var typeGroup in typeGroups )
        {
            if( typeGroup.Contains( effect.type ) && typeGroup.Contains( type ) )
            {
                return true;
            }
        }

        return effect.type == type;
    }

    /// <summary>
    /// Seconds until the next splint attempt, counted down in Update and set to 60 after each
    /// attempt.
    /// </summary>
    float currentTimeToNextTreatment;
}

/// <summary>
/// A text-only effect. Its title and description template are localized once at construction, the
/// first name is filled in each time the description is read, and it is equivalent only to an
/// effect of the same type.
/// </summary>
[Serializable]
public class DisplayEffect : Effect
{
    public string title;
    public string desc;

    public DisplayEffect( Type type ) : base( type )
    {
        title = Localization.GetText( "effectTitle_" + type );
        desc = Localization.GetText( "effectDesc_" + type );
    }

    public override string GetDescription( HumanAI human )
    {
        return Helper.SubstituteText( desc, new Dictionary<string, string>() { { "firstName", human.firstName } }, human.gender );
    }

    public override string GetSecondString()
    {
        return "";
    }

    public override string GetThirdString()
    {
        return "";
    }

    public override string GetTitle()
    {
        return title;
    }

    public override bool IsEquivalent( Effect effect )
    {
        return type == effect.type;
    }
}
