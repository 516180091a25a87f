/*
 * Runs a furniture's production orders. Each Produce interaction from a worker advances progress
 * on one chosen ProductionDescription. When that progress reaches 1, the module pays the inputs
 * and credits the output as equipment, research or a stored resource. Start must run before
 * interactions: it parses the skill, applies any fixed production mode, appends equipment recipes
 * for this furniture and zeroes one progress entry per output. Progress is keyed by output name,
 * so an item that is dropped keeps its partial progress for later. Descriptions, progress and the
 * initialized flag are saved and restored through the nested Serializable class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class ProductionModule : Module
{
    public List<ProductionDescription> productionDescriptions;
    public string interactionNameKey;
    public string requiredSkill;

    /// <summary>
    /// When non-null, the player cannot change orders (see PlayerCanChangeProduction), and Start
    /// forces every description into the mapped mode. An unrecognised string falls back to Produce.
    /// </summary>
    public string fixedProduction;
    public string professionSpecialization;

    private bool initialized = false;
    /// <summary>
    /// Item being worked on; null means none is chosen, and the next Produce call picks one.
    /// </summary>
    private ProductionDescription currentProduction;
    private Skill requiredSkillParsed;

    /// <summary>
    /// Fraction from 0 to 1 per output name. Every description's output needs a key here, because
    /// Interact and GetProgress index it directly.
    /// </summary>
    private Dictionary<string, float> progress = new Dictionary<string, float>();

    /// <summary>
    /// Outputs with these two names are credited to research instead of being stored as resources.
    /// </summary>
    public const string scienceOutputCrystal = "scienceCrystal";
    public const string scienceOutputScroll = "scienceScroll";

    public override void Start()
    {
        // Parsed before the initialized check, so a module restored from a save, which returns
        // early, still gets its skill restriction.
        requiredSkillParsed = Profession.ParseSkillString(requiredSkill);

        // A restored module already holds its descriptions, including the appended equipment ones,
        // and its progress. Running the rest again would append the equipment entries a second
        // time.
        if (initialized)
        {
            return;
        }

        if (fixedProduction != null)
        {
            ProductionMode prodMode = ProductionMode.Produce;

            switch (fixedProduction)
            {
                case "produce":
                    prodMode = ProductionMode.Produce;
                    break;
                case "keepInStock":
                    prodMode = ProductionMode.KeepInStock;
                    break;
                case "infinite":
                    prodMode = ProductionMode.ProduceInfinite;
                    break;
            }

            foreach (ProductionDescription prod in productionDescriptions)
            {
                prod.SetProductionMode(prodMode);
            }
        }

        // add equipment production if necessary
        var equip = Equipment.GetDescriptions();
        foreach (EquipmentDescription equipDesc in equip.Values)
        {
            // Each equipment type producible at this furniture gets a description built from its
            // first recipe whose productionFurniture matches this furniture's name, tagged with
            // the equipment name.
            if (equipDesc.CanBeProducedAt(parent.furnitureName)) 
            {
                productionDescriptions.Add(new ProductionDescription(equipDesc.productionDescriptions.First(x => x.productionFurniture == parent.furnitureName), equipDesc.name));
            }
        }

        foreach (ProductionDescription prod in productionDescriptions)
        {
            progress[prod.output] = 0f;
        }

        initialized = true;
    }

    public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        return new List<Interaction>() { Interaction.Produce, Interaction.GiveProductionOrders };
    }

    public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
    {
        if (objectInteraction)
        {
            yield break;
        }

        var interactionRestrictions = new List<InteractionRestriction>();

        if (requiredSkillParsed != Skill.Undefined)
        {
            interactionRestrictions.Add(new InteractionRestrictionSkill(requiredSkillParsed));
        }

        interactionRestrictions.Add(new InteractionRestrictionOrder());
        interactionRestrictions.Add(new InteractionRestrictionConsumption());
        // The crystal check wins: if outputs of both kinds exist, only the crystal research
        // restriction is added.
        if (productionDescriptions.Any(x => x.output == scienceOutputCrystal))
        {
            interactionRestrictions.Add(new InteractionRestrictionResearchNecessary(Resource.Crystal));
        }
        else if (productionDescriptions.Any(x => x.output == scienceOutputScroll))
        {
            interactionRestrictions.Add(new InteractionRestrictionResearchNecessary(Resource.Scroll));
        }

        yield return new InteractionRestricted(Interaction.Produce, interactionRestrictions);

        // only player interactions
        if (PlayerCanChangeProduction())
        {
            yield return new InteractionRestricted(Interaction.GiveProductionOrders);
        }
    }

    public List<string> GetOutputs()
    {
        return productionDescriptions.Select(x => x.output).ToList();
    }

    public string GetInteractionNameKey()
    {
        return "interaction_" + interactionNameKey;
    }

    public bool HasOrders()
    {
        return productionDescriptions.Any(x => x.ShouldProduce());
    }

    public bool PlayerCanChangeProduction()
    {
        return fixedProduction == null;
    }

    /// <summary>
    /// Returns true when nothing is ordered, so an idle workshop is not reported as short of
    /// resources. Otherwise it is true if at least one ordered item has its inputs.
    /// </summary>
    public bool HasEnoughResources()
    {
        if (!HasOrders())
        {
            return true;
        }

        return productionDescriptions.Any(x => x.ShouldProduce() && x.HasEnoughResources());
    }

    public override bool Interact(Interaction interaction, HumanAI human)
    {
        if (interaction == Interaction.Produce)
        {
            // Revalidated on every call: the item is dropped once its order is met or its inputs
            // run out. Its progress entry is not reset.
            if (currentProduction != null)
            {
                if (!currentProduction.HasEnoughResources() || !currentProduction.ShouldProduce())
                {
                    // cancel production
                    currentProduction = null;
                }
            }

            if (currentProduction != null)
            {
                // produce current item
                var productionFactor = 1f / human.GetWorkTimeFactor();
                // Example: productionTime 10 and a work time factor of 2 add 1/10 × 1/2 = 0.05 per
                // call, so 20 calls finish one batch.
                progress[currentProduction.output] += 1f / currentProduction.productionTime * productionFactor;
                human.UpdateProgressbar(progress[currentProduction.output]);
                if (progress[currentProduction.output] >= 1f)
                {
                    // produce item
                    progress[currentProduction.output] = 0f;

                    // update production count if production mode is set to produce
                    if (currentProduction.GetProductionMode() == ProductionMode.Produce)
                    {
                        // Only Produce mode counts down; KeepInStock and infinite leave the number
                        // alone. Example: number 4 with outputCount 2 becomes 2.
                        currentProduction.SetProductionNumber(currentProduction.GetProductionNumber() - currentProduction.outputCount);
                    }

                    // Inputs are paid only when a batch completes, not when it is started.
                    currentProduction.PayResources();
                    human.UpdateProgressbar(0f);
                    if (currentProduction.isEquipment)
                    {
                        GameState.Instance.AddEquipment(currentProduction.output, currentProduction.outputCount);
                        GameStatsCollector.LogGameEvent("equipment_produced", new Dictionary<string, object>() { { "equipment_name", currentProduction.output } });
                        FloatingTextManager.ShowText("+" + currentProduction.outputCount + " " + Equipment.GetDescriptions()[currentProduction.output].GetDisplayName(),
                                                 parent.GetPosition(), 3f, Vector3.up, Color.white, FloatingTextTemplate.Ascending);
                    }
                    else if (currentProduction.output == scienceOutputCrystal)
                    {
                        ResearchManager.Instance.AddResearch(Resource.Crystal, currentProduction.outputCount);
                    }
                    else if (currentProduction.output == scienceOutputScroll)
                    {
                        ResearchManager.Instance.AddResearch(Resource.Scroll, currentProduction.outputCount);
                    }
                    else
                    {
                        // Any other output name is looked up as a stored resource.
                        var res = GameState.GetResourceByString(currentProduction.output);

                        GameState.Instance.AddResource(res, currentProduction.outputCount);
                        FloatingTextManager.ShowText(Helper.GetResourceCostString(res, currentProduction.outputCount),
                                                 parent.GetPosition(), 3f, Vector3.up, Color.white, FloatingTextTemplate.Ascending);
                    }

                    // Cleared so the search below runs in the same call; it may pick the same item
                    // again.
                    currentProduction = null;
                }
            }

            if (currentProduction == null)
            {
                // try to find new production item
                System.Random rng = new System.Random();
                foreach (int prodDscIndex in Enumerable.Range(0, this.productionDescriptions.Count).OrderBy(x => rng.Next()))
                {
                    ProductionDescription prodDsc = productionDescriptions[prodDscIndex];
                    if (prodDsc.ShouldProduce() && prodDsc.HasEnoughResources())
                    {
                        currentProduction = prodDsc;
                        break;
                    }
                }
            }

            // True while an item is in progress or has just been picked. False when no ordered
            // item has its inputs.
            return currentProduction != null;
        }

        return false;
    }

    public float GetProgress()
    {
        if (currentProduction != null)
        {
            return progress[currentProduction.output];
        }

        // -1 signals that no item is in progress.
        return -1f;
    }

    public bool CanAddProduction()
    {
        // At most three descriptions may be active at once, counting those with a positive number
        // or in infinite mode. Example: three active gives a count of 3, which is not below 3, so
        // the result is false.
        return this.productionDescriptions.Count(x => x.GetProductionNumber() > 0 || x.GetProductionMode() == ProductionMode.ProduceInfinite) < 3;
    }

    public void TryAddProduction(ProductionDescription desc)
    {
        if (!CanAddProduction())
        {
            return;
        }

        desc.SetProductionMode(ProductionMode.Produce);
        // Replaces any existing number with a single batch's outputCount.
        desc.SetProductionNumber(desc.outputCount);
    }

    [Serializable]
    public class Serializable : Module.Serializable
    {
        public List<ProductionDescription> productionDescriptions;
        public Dictionary<string, float> progress;
        public bool initialized;
    }

    public override Module.Serializable GetModuleSerializable()
    {
        // The list and dictionary are handed over by reference, so later changes to this module
        // also show in the returned object.
        return new ProductionModule.Serializable()
        {
            name = this.name,
            productionDescriptions = this.productionDescriptions,
            progress = this.progress,
            initialized = this.initialized
        };
    }

    public override void InitWithModuleSerializable(Module.Serializable serial)
    {
        // A serial of any other type is ignored, leaving the module's current state as it is.
        if (!(serial is ProductionModule.Serializable))
        { return; }
        ProductionModule.Serializable mser = (ProductionModule.Serializable)serial;
        this.productionDescriptions = mser.productionDescriptions;
        this.progress = mser.progress;
        this.initialized = mser.initialized;
    }
}
