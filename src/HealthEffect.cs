/*
 * Implements timed and stage-based health effects. Each frame, Update counts down an optional
 * expiry, advances flu stages, applies the health rate to the human and drops effects whose
 * condition has ended. The rate comes from GetHealthPerSec by type and stage and is scaled for
 * damage by difficulty; GetSecondString shows the same adjusted value in the panel. Flu also
 * offers a treatment interaction whose success lowers the stage, and reaching stage 0 sets the
 * expiry to zero so the next Update removes the effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class HealthEffect : Effect
{
    /// <summary>
    /// Seconds until the effect removes itself; a negative value means no expiry, which holds for
    /// every type UpdateRemainingTime does not set.
    /// </summary>
    float remainingTime = -1;
    /// <summary>
    /// Flu stage countdown; the -1 defaults give non-flu effects no stage progression, so their
    /// stage stays 1.
    /// </summary>
    float currentTimeToNextStage = -1;
    float timeToNextStage = -1;
    float timeToNextTreatment = -1;
    /// <summary>
    /// Starts at 0 so a flu treatment is available at once; after each attempt it is reset to
    /// timeToNextTreatment and counted down in Update.
    /// </summary>
    float currentTimeToNextTreatment = -1;
    /// <summary>
    /// Age in seconds, used by flu treatment to raise the success chance over time.
    /// </summary>
    float timeSinceStart = 0;
    string titleCached;
    string descriptionCached;
    int stage = 1;

    public HealthEffect(Type type) : base(type)
    {
        UpdateRemainingTime();

        // Flu worsens every 560 s and can be treated at most once per 210 s.
        if(type == Type.Flu)
        {
            timeToNextStage = 560;
            timeToNextTreatment = 210;
        }

        currentTimeToNextStage = timeToNextStage;
        currentTimeToNextTreatment = 0;

        // Localized strings are looked up once by type name, e.g. the key effectTitle_Flu.
        titleCached = Localization.GetText("effectTitle_" + type.ToString());
        descriptionCached = Localization.GetText("effectDesc_" + type.ToString());
    }

    public override string GetTitle()
    {
        var title = titleCached;        

        // Only flu shows its stage, as the title followed by the stage label and number.
        switch(type)
        {
            case Type.Flu:
                return title + " (" + Localization.GetText("effectStage") + " " + stage.ToString() + ")";
        }

        return title;
    }

    public override string GetDescription(HumanAI human)
    {
        // Fills the firstName placeholder with the human's name and applies gender-specific
        // wording.
        return Helper.SubstituteText(descriptionCached, new Pair<string, string>[] { new Pair<string, string>("firstName", human.firstName) }, human.gender);
    }

    public override string GetSecondString()
    {
        // Healthy has no rate to show; every other type shows the adjusted rate with two decimals,
        // e.g. -0.30, even when it is 0.00.
        switch(type)
        {
            case Type.Healthy:
                return "";
            default:
                return GetHealthPerSecDifficultyAdjusted().ToString("0.00") + " /" + Localization.GetText("second_Sec");
        }
    }

    public override float GetHealthPerSec()
    {
        switch(type)
        {
            case Type.Bleeding:
                // The bleeding stage never changes, so this is -(0.15 + 0.15 * 1) = -0.3 per
                // second.
                return -(0.15f + 0.15f * stage);
            case Type.Starving:
                return -0.35f;
            case Type.HealingPotion:
                return 0.5f;
            case Type.SleepingInBed:
                return 0.20f;
            case Type.Flu:
                // Any stage outside 1 to 5, such as 0 on the frame a cure lands, falls through to
                // 0.
                switch(stage)
                {
                    case 1:
                        return 0.0f;
                    case 2:
                        return -0.1f;
                    case 3:
                        return -0.13f;
                    case 4:
                        return -0.19f;
                    case 5:
                        return -0.5f;
                }
                break;
            case Type.AllergicReaction:
                return -0.4f;
        }
        return 0.0f;
    }

    public override float GetHealthPerSecDifficultyAdjusted()
    {
        var healthPerSec = GetHealthPerSec();
        // Only damage is scaled: difficulty 0 and 2 have their own multipliers, while any other
        // difficulty and all healing keep the base rate.
        if(healthPerSec < 0)
        {
            if(GameState.Instance.worldSettings.difficulty == 0)
                healthPerSec *= WorldSettings.damageMultiplayerDifficulty0;
            else if(GameState.Instance.worldSettings.difficulty == 2)
                healthPerSec *= WorldSettings.damageMultiplayerDifficulty2;
        }
        return healthPerSec;
    }

    public override string GetThirdString()
    {
        // Types without an expiry show nothing; otherwise the seconds are rounded, so 119.6 shows
        // as 120.
        if(remainingTime < 0)
            return "";
        return "(" + remainingTime.ToString("0") + Localization.GetText("second_S") + ")";
    }

    /// <summary>
    /// Returns a prompt for bleeding and starving and null for every other type.
    /// </summary>
    public string GetActionToTake()
    {
        switch(type)
        {
            case Type.Bleeding:
                return "Wounds bandaged?";
            case Type.Starving:
                return "Has eaten?";
        }

        return null;
    }

    /// <summary>
    /// These are the types whose rate Update applies to health each frame; every other type has a
    /// rate of 0 anyway.
    /// </summary>
    public override bool IsHealthRelevant()
    {
        switch(type)
        {
            case Type.Bleeding:            
            case Type.Starving:            
            case Type.HealingPotion:            
            case Type.Flu:            
            case Type.SleepingInBed:
            case Type.AllergicReaction:
                return true;
        }
        return false;
    }

    public override List<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction, HumanAI parentHuman)
    {
        var interactions = new List<InteractionRestricted>();        

        // Effects contribute no actions when the interaction targets an object rather than the
        // human.
        if(objectInteraction)
            return interactions;

        switch(this.type)
        {
            case Type.Bleeding:
                // Bandaging is offered only while the human is alive and no removal effect
                // targeting Bleeding, such as a running bandage, is already in the set.
                if(parentHuman.effectSet.effects.Find(x => x is RemovalEffect && ((RemovalEffect)x).GetRemovalTypes().Contains(this.type)) == null && parentHuman.alive)
                {
                    InteractionRestrictionSkill interactionRestriction = new InteractionRestrictionSkill(Skill.BandageWounds);
                    interactions.Add(new InteractionRestricted(Interaction.BandageWounds, new List<InteractionRestriction> { interactionRestriction }));
                }
                break;
            case Type.Flu:
                List<InteractionRestriction> restrictions = new List<InteractionRestriction>();
                restrictions.Add(new InteractionRestrictionSkill(Skill.FluTreatment));
                // The timing restriction takes the absolute time when the next attempt becomes
                // allowed; a negative remaining cooldown yields a time already past.
                restrictions.Add(new InteractionRestrictionTiming(Time.time + currentTimeToNextTreatment));
                restrictions.Add(new InteractionRestrictionResourceAvailable(Resource.Medicine, 1));

                interactions.Add(new InteractionRestricted(Interaction.TryFluTreatment, restrictions));
                break;
        }
        return interactions;
    }

    public override bool Interact(Interaction interaction, HumanAI human, HumanAI actor)
    {
        switch(type)
        {
            case Type.Flu:
                // A treatment is accepted only once the cooldown has run out; otherwise false is
                // returned and nothing changes.
                if(interaction == Interaction.TryFluTreatment && currentTimeToNextTreatment <= 0)
                {
                    // The base chance grows with age and is clamped to 0.2..0.8: at 810 s it is
                    // (750 / 1500) * 0.8 = 0.4, and before 435 s it stays 0.2.
                    float probability = ((timeSinceStart - 60) / 1500.0f) * 0.8f;
                    probability = Mathf.Max(0.20f, Mathf.Min(0.80f, probability));

                    // Example: 0.4 becomes 0.6 with the skill, then the patient's trait summand is
                    // added, the result is clamped to 0..1 and scaled to 60. Random.Range(0, 100)
                    // yields 0..99, so 60 of 100 values succeed.
                    if(actor.profession.HasSkill(Skill.BetterTreatments))
                        probability *= 1.5f;
                        
                    probability += human.traitSet.GetTreatmentProbabilitySummand();
                    probability = Mathf.Max(0.00f, Mathf.Min(1.00f, probability));
                    probability *= 100;

                    if(UnityEngine.Random.Range(0, 100) < probability)
                    {                        
                        // Success lowers the stage and restarts the stage countdown; from stage 1
                        // this reaches 0, and the zero expiry makes the next Update remove the
                        // effect.
                        stage--;
                        currentTimeToNextStage = timeToNextStage;
                        if(stage <= 0)
                            remainingTime = 0;

                        FloatingTextManager.ShowText(Localization.GetText("treatmentSuccessful"), human, 2.5f, Vector3.up * 2.3f, new Color(0.46f, 1.0f, 0.46f), FloatingTextTemplate.Static);
                    }
                    else
                    {
                        FloatingTextManager.ShowText(Localization.GetText("treatmentFailed"), human, 2.5f, Vector3.up * 2.3f, new Color(1.0f, 0.46f, 0.46f), FloatingTextTemplate.Static);
                    }

                    // The cooldown restarts after both success and failure.
                    currentTimeToNextTreatment = timeToNextTreatment;
                    return true;
                }
                break;
        }        
        return false;
    }

    public override void Start(HumanAI human)
    {
        // Only colonists trigger a notification, and only for flu and allergic reactions.
        if(human.faction.GetFactionType() == FactionType.Colony)
        {
            switch(this.type)
            {
                case Type.Flu:
                    NotificationPanel.ShowNotification(NotificationMessage.Illness, human, false);
                    break;
                case Type.AllergicReaction:
                    NotificationPanel.ShowNotification(NotificationMessage.AllergicReaction, human, false);
                    break;
            }
        }
    }

    public override void Update(EffectSet set, HumanAI human)
    {
        // Each timer counts down by the frame time; the treatment cooldown keeps going below zero,
        // which GetInteractions and Interact treat as ready.
        timeSinceStart += Time.deltaTime;
        currentTimeToNextTreatment -= Time.deltaTime;
        if(remainingTime >= 0)
        {
            remainingTime -= Time.deltaTime;
            if(remainingTime < 0)
            {
                set.RemoveEffect(this, human);
            }
        }

        // Only flu has a positive stage countdown. Each time it passes zero, the stage rises by
        // one and the countdown restarts, capped at 5, so untreated flu reaches stage 5 after 4 *
        // 560 = 2240 s.
        if(currentTimeToNextStage > 0)
        {
            currentTimeToNextStage -= Time.deltaTime;
            if(currentTimeToNextStage < 0)
            {
                currentTimeToNextStage = timeToNextStage;            
                stage++;

                if(this.type == Type.Flu && stage > 5)
                    stage = 5;
            }
        }

        if(IsHealthRelevant())
        {
            // Applies the difficulty-adjusted rate, the same one shown in the panel.
            human.AddAttribute(HumanAttribute.Health, GetHealthPerSecDifficultyAdjusted() * Time.deltaTime);
        }

        // Condition-bound effects end here: starving once hunger is above zero, sleeping in bed
        // once the current interaction is no longer sleep, and healthy as soon as any other effect
        // shares the set, since the count includes this one.
        if(this.type == Type.Starving && human.hunger > 0)
        {
            set.RemoveEffect(this, human);
        }
        if(this.type == Type.SleepingInBed && !Interactable.IsSleeping(human.GetCurrentInteraction()))
        {
            set.RemoveEffect(this, human);
        }
        if(this.type == Type.Healthy && set.effects.Count() > 1)
        {
            set.RemoveEffect(this, human);
        }

    }

    public override bool IsEquivalent(Effect effect)
    {
        // Equivalent means another HealthEffect of the same type; stage and timers are not
        // compared.
        if(!(effect is HealthEffect))
            return false;

        if(((HealthEffect)effect).type != this.type)
            return false;

        return true;
    }

    public override void AddEquivalent(Effect effect, HumanAI human)
    {
        if(!IsEquivalent(effect))
            return;

        // Merging only refills the expiry to its full duration, e.g. bleeding back to 120 s; stage
        // and other timers are kept.
        UpdateRemainingTime();
    }

    private void UpdateRemainingTime()
    {
        // Bleeding and allergic reactions last 120 s and a healing potion lasts 140 s; other types
        // keep their current expiry.
        switch(this.type)
        {
            case Type.Bleeding:
                this.remainingTime = 2 * 60;
                break;
            case Type.HealingPotion:
                this.remainingTime = 2 * 60 + 20;
                break;
            case Type.AllergicReaction:
                this.remainingTime = 2 * 60;
                break;
        }
    }

    /// <summary>
    /// Maps a body part to a fixed English label, falling back to "Bone" for any other part.
    /// </summary>
    private string GetBoneName(BodyPart affectedBodyPart)
    {
        switch(affectedBodyPart)
        {
            case BodyPart.Leg:
                return "Leg";
            case BodyPart.LeftArm:
                return "Left Arm";
            case BodyPart.RightArm:
                return "Right Arm";
            case BodyPart.UpperBody:
                return "Ribs";
            case BodyPart.Head:
                return "Skull";
        }

        return "Bone";
    }
}
