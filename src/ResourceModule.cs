/*
 * Models a gatherable resource spot. Each GatherResource interaction subtracts speed-scaled work
 * from a countdown. When the countdown reaches zero, one round of the resource is added to the
 * game state, and equipment effects may scale the amount. After a round the spot may become
 * depleted for a randomised replenish time, during which Update counts down and no interactions
 * are offered. After its last round it destroys its furniture and may place a replacement in the
 * same spot. A named child model is shown or hidden to match the depleted state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class ResourceModule : Module
{
    public string resourceName;
    /// <summary>
    /// Work needed per round. Each Interact call subtracts 1 divided by the worker's work time
    /// factor, so 5 with a factor of 1 takes five calls.
    /// </summary>
    public int workSeconds = 5;
    public int resourcesPerRound = 1;
    /// <summary>
    /// Zero or below means unlimited rounds. A positive value counts down once per round, and the
    /// furniture is destroyed when it reaches 0.
    /// </summary>
    public int remainingRounds = -1;
    /// <summary>
    /// Zero or below means the spot never depletes after a round.
    /// </summary>
    public float replenishDuration = -1f;
    /// <summary>
    /// Name of a child transform that is visible only while the spot is not depleted.
    /// </summary>
    public string replenishedModelName = "";
    public string requiredSkill;
    public bool activeInWinter = true;

    public string replacementFurniture;

    private float remainingWorkSeconds;
    private float remainingReplenishDuration;
    private bool isDepleted;

    private Skill requiredSkillParsed;
    private Resource resource;

    public Resource GetResource()
    {
        // None doubles as "not yet looked up", so the lookup runs lazily and again whenever the
        // name maps to None.
        if (resource == Resource.None)
        {
            resource = GameState.GetResourceByString(this.resourceName);
        }
        return resource;
    }

    public override void Start()
    {
        base.Start();
        remainingWorkSeconds = workSeconds;
        // Fills the cached resource field, which the filter below reads directly.
        GetResource();
        requiredSkillParsed = Profession.ParseSkillString(requiredSkill);
        RegisterInteractionWithFilter(new InteractionWithFilter(Interaction.GatherResource, new InteractionFilter(resource)));
    }


    public override void Update(float updateDeltaTime)
    {
        // rest if winter
        if (SeasonManager.GetCurrentSeason() == Season.Winter && !activeInWinter)
        {
            // Set on every winter update, so the spot stays closed all winter.
            SetIsDepleted(true);
        }
        else
        {
            // The countdown keeps falling even when the spot is not depleted. If it is already
            // below zero when winter ends, the spot reopens on the first non-winter update.
            remainingReplenishDuration -= updateDeltaTime;
            if (isDepleted && remainingReplenishDuration < 0f)
            {
                this.SetIsDepleted(false);
            }
        }
    }

    public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
    {
        if (objectInteraction)
        {
            yield break;
        }

        // prevent component from being used while it is depleted
        if (isDepleted)
        {
            yield break;
        }

        var interactionRestrictions = new List<InteractionRestriction>();

        if (requiredSkillParsed != Skill.Undefined)
        {
            interactionRestrictions.Add(new InteractionRestrictionSkill(requiredSkillParsed));
        }

        interactionRestrictions.Add(new InteractionRestrictionResource(GetResource()));

        // Spots with a designation module carry their current designation as a restriction.
        if (parent.GetModule<DesignatableModule>() != null)
        {
            interactionRestrictions.Add(new InteractionRestrictionDesignation(parent.GetModule<DesignatableModule>().GetDesignation()));
        }

        yield return new InteractionRestricted(Interaction.GatherResource, interactionRestrictions);
    }

    public string GetInteractionName()
    {
        // Four resources have dedicated text keys; any other uses "Gather" followed by the
        // resource's name key.
        switch (GetResource())
        {
            case Resource.FoodRaw:
                return Localization.GetText("interaction_gatherFood");
            case Resource.Wood:
                return Localization.GetText("interaction_cutTree");
            case Resource.Stone:
                return Localization.GetText("interaction_mineStone");
            case Resource.IronOre:
                return Localization.GetText("interaction_mineIronOre");
        }

        return Localization.GetText("Gather") + " " + Localization.GetText("resourceName_" + GetResource().ToString());
    }

    public override bool Interact(Interaction interaction, HumanAI human)
    {
        if (isDepleted)
        {
            return false;
        }

        // Example: a work time factor of 2 gives 0.5 work per call.
        var gatherFactor = 1f / human.GetWorkTimeFactor();

        if (interaction == Interaction.GatherResource)
        {
            remainingWorkSeconds -= gatherFactor;
            if (remainingWorkSeconds <= 0f)
            {
                var resourceAmount = resourcesPerRound;

                var effects = human.equipmentSet.GetEffects();
                switch (GetResource())
                {
                    case Resource.Wood:
                        if (effects.Any(x => x.first == EquipmentEffect.TreeYieldHigh))
                        {
                            // The effect's value multiplies the yield, and Helper.RandomToInt
                            // turns the possibly fractional product into a whole amount, for
                            // example 1 × 1.5.
                            resourceAmount = Helper.RandomToInt(resourceAmount * effects.First(x => x.first == EquipmentEffect.TreeYieldHigh).second);
                        }
                        break;
                    case Resource.IronOre:
                    case Resource.Stone:
                    case Resource.Crystal:
                        if (effects.Any(x => x.first == EquipmentEffect.MiningYieldHigh))
                        {
                            resourceAmount = Helper.RandomToInt(resourceAmount * effects.First(x => x.first == EquipmentEffect.MiningYieldHigh).second);
                        }
                        break;
                }

                GameState.Instance.AddResource(GetResource(), resourceAmount);
                // The amount is added even when it is 0, but floating text appears only for
                // positive amounts.
                if (resourceAmount > 0)
                {
                    FloatingTextManager.ShowText(Helper.GetResourceCostString(GetResource(), resourceAmount),
                                         human.GetPosition(), 3f, Vector3.up, Color.white, FloatingTextTemplate.Ascending);
                }

                remainingWorkSeconds = workSeconds;
                if (replenishDuration > 0)
                {
                    // Adds up to ±20%: a duration of 100 becomes a value between 80 and 120.
                    remainingReplenishDuration = replenishDuration + UnityEngine.Random.Range(-replenishDuration * .2f, replenishDuration * .2f);
                    this.SetIsDepleted(true);
                }
                if (remainingRounds > 0)
                {
                    this.remainingRounds--;
                    if (this.remainingRounds == 0)
                    {
                        this.parent.Destroy();
                        // The replacement is created placed and built at the same position and
                        // rotation. It inherits the designated flag only if both furnitures have a
                        // designation module.
                        if(replacementFurniture != null && replacementFurniture != "")
                        {
                            var repl = FurnitureFactory.GetFurniture(this.replacementFurniture);
                            repl.SetPosition(this.parent.GetPosition());
                            repl.SetRotation(this.parent.GetRotation());
                            repl.SetIsPlaced(true);
                            repl.SetIsBuilt(true);
                            if(this.parent.GetModule<DesignatableModule>() != null && repl.GetModule<DesignatableModule>() != null)
                            {
                                repl.GetModule<DesignatableModule>().SetIsDesignated(this.parent.GetModule<DesignatableModule>().isDesignated);
                            }
                        }
                    }
                }
            }
            return true;
        }

        return false;
    }

    private void SetIsDepleted(bool depleted)
    {
        this.isDepleted = depleted;
        // Looks up a child by name; if no such child exists, nothing is toggled.
        if (parent.GetTransform().Find(this.replenishedModelName) != null)
        {
            parent.GetTransform().Find(this.replenishedModelName).gameObject.SetActive(!this.isDepleted);
        }
    }

    [Serializable]
    public class Serializable : Module.Serializable
    {
        public float remainingWorkSeconds;
        public float remainingReplenishDuration;
        public bool isDepleted;
    }

    public override Module.Serializable GetModuleSerializable()
    {
        return new ResourceModule.Serializable()
        {
            name = this.name,
            remainingWorkSeconds = this.remainingWorkSeconds,
            remainingReplenishDuration = this.remainingReplenishDuration,
            isDepleted = this.isDepleted
        };
    }

    public override void InitWithModuleSerializable(Module.Serializable serial)
    {
        if(!(serial is ResourceModule.Serializable))
        { return; }

        ResourceModule.Serializable rser = (ResourceModule.Serializable)serial;

        this.remainingWorkSeconds = rser.remainingWorkSeconds;
        this.remainingReplenishDuration = rser.remainingReplenishDuration;
        // Goes through SetIsDepleted so the child model's visibility matches the loaded state.
        this.SetIsDepleted(rser.isDepleted);
    }

}
