/*
 * Runs one colonist interaction as a chain of C# iterators that yield YieldResult values, advanced
 * one frame at a time by Handle. Handle builds the iterator for the current Interaction, steps
 * straight past Continue results, keeps the instance alive on WaitFrame, and treats any other
 * result as the end, stopping the task through the human. Most routines use the same steps: Walk
 * to an interaction point, face it, take the interaction lock, play an animation during a timed
 * Wait, then call Interact on the target. Some routines drive a nested YieldMicroInteraction held
 * in subTask. Others hand the colonist a follow-up task of the same kind through Continue.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Debug = UnityEngine.Debug;
using UnityEngine.AI;

/// <summary>
/// An instance keeps its iterator in enumerator and never rebuilds it, so starting an interaction
/// again from the beginning needs a new instance.
/// </summary>
public class YieldMicroInteraction
{
    /// <summary>
    /// The task being run. Fail sets its interactable to null, so from then on InteractionTarget
    /// reads null.
    /// </summary>
    private InteractionInfo InteractionInfo;
    public Interaction Interaction { get { return InteractionInfo.interaction; } }
    private Interactable InteractionTarget { get { return InteractionInfo.interactable; } }

    private HumanAI human;
    /// <summary>
    /// Created on the first Handle call from GetInteractionEnumerable and kept for the rest of the
    /// instance's life.
    /// </summary>
    private IEnumerator<YieldResult> enumerator;
    /// <summary>
    /// ContinueInteraction sets this, and CarryToBed and Bury clear it once their destination
    /// search has run. While it is true, both Fail and a Failed step lead to Continue looking for
    /// the next target.
    /// </summary>
    private bool continueOnFail = false;
    /// <summary>
    /// Once Fail sets this, every later Handle call returns null at once.
    /// </summary>
    private bool failed = false;

    /// <summary>
    /// The interaction transform stored at the end of the most recent completed WalkImpl.
    /// TurnToTransform faces its rotation, so its value depends on which walk finished last.
    /// </summary>
    private TransformStruct tf;

    /// <summary>
    /// A nested interaction (EatAtChair, DrinkBeerAtChair or TakeIntoInventory) that a routine
    /// advances once per frame. Stop also stops it, so the child task does not keep running after
    /// the parent ends.
    /// </summary>
    private YieldMicroInteraction subTask;

    /// <summary>
    /// Only stores references. The routine is chosen and started on the first Handle call.
    /// </summary>
    public YieldMicroInteraction(InteractionInfo InteractionInfo, HumanAI human)
    {
        this.InteractionInfo = InteractionInfo;
        this.human = human;
    }

    /// <summary>
    /// Advances the routine by one frame's worth of steps. Returns this while the routine wants
    /// more frames, and null once it has completed, failed or been stopped.
    /// </summary>
    public YieldMicroInteraction Handle(HumanAI humanAI, float deltaTime)
    {
        if (failed)
            return null;
        if (enumerator == null)
        {
            enumerator = GetInteractionEnumerable(Interaction).GetEnumerator();
            if (enumerator == null)
                return null;
        }

        // Validity is checked before every step, so a target that disappears mid-routine fails the
        // task. If continueOnFail is set, Fail then looks for another target of the same kind
        // nearby.
        if (InteractionTarget == null || !InteractionTarget.IsValid())
        {
            Fail();
            Stop();
            return null;
        }

        // A Continue result means no frame has to pass, so it is consumed in the same call. The
        // counter caps one call at 100 steps: a routine that yields Continue without end reaches
        // 100 and throws instead of freezing the frame.
        int safetyCounter = 0;
        do
        {
            if (!enumerator.MoveNext())
                break;
            safetyCounter += 1;
        } while (enumerator.Current == YieldResult.Continue && safetyCounter < 100);

        if (safetyCounter >= 100)
            throw new Exception("Broken YieldMicroInteraction! " + InteractionInfo.ToString());

        // WaitFrame is the only result that keeps the instance alive. Completed, Failed or an
        // exhausted iterator all fall through to Stop and a null return.
        if (enumerator.Current == YieldResult.WaitFrame)
            return this;

        if (Logger.watchedHumans.Contains(human))
            human.Log("YieldMI: returning null because YieldResult == " + enumerator.Current.ToString());
        Stop();
        return null;
    }

    /// <summary>
    /// Stops the nested subtask first, then ends the human's task on this interactable.
    /// </summary>
    public void Stop()
    {
        StopCurrentSubtask();
        human.StopSpecificTask(InteractionInfo.interactable);
    }

    private void StopCurrentSubtask()
    {
        if (subTask != null)
        {
            subTask.Stop();
            subTask = null;
        }
    }

    /// <summary>
    /// Called by Handle when the target becomes invalid. It clears the target and aborts the
    /// current task. When continueOnFail is set, Continue then searches within 10 units for another
    /// target of the same interaction, using the stored restrictions.
    /// </summary>
    public void Fail()
    {
        InteractionInfo.interactable = null;
        human.AbortInteractionAt(0, false);
        if (continueOnFail)
            Continue(10f);
        failed = true;
    }

    /// <summary>
    /// Maps each Interaction to its routine. Wrapping a routine in ContinueInteraction makes the
    /// colonist move on to another target of the same kind within the given distance once the
    /// routine completes or fails. An Interaction with no case gives null.
    /// </summary>
    private IEnumerable<YieldResult> GetInteractionEnumerable(Interaction interaction)
    {
        switch (interaction)
        {
            case global::Interaction.GoHere:
                return GoHere();
            case global::Interaction.WaitHere:
                return WaitHere();
            case global::Interaction.Eat:
                return Eat();
            case global::Interaction.EatAtChair:
                return EatAtChair();
            case global::Interaction.GiveFood:
                return GiveFood();
            case global::Interaction.TryFluTreatment:
                return TryFluTreatment();
            case global::Interaction.TakeHealingPotion:
                return TakeHealingPotion();
            case global::Interaction.GiveHealingPotion:
                return GiveHealingPotion();
            case global::Interaction.BandageWounds:
                return BandageWounds();
            case global::Interaction.SplintLeg:
            case global::Interaction.SplintArm:
                return HealInteraction();
            case global::Interaction.Sow:
                return ContinueInteraction(Sow(), 10f);
            case global::Interaction.Equip:
                return Equip();
            case global::Interaction.TakeTool:
                return Unequip(true);
            case global::Interaction.TakeClothes:
                return Unequip(false);
            case global::Interaction.RemoveEquipment:
                return UnequipBoth();
            case global::Interaction.Fight:
            case global::Interaction.Kill:
                return Fight();
            case global::Interaction.LearnFighting:
                return LearnFighting();
            case global::Interaction.Destroy:
                return Destroy();
            case global::Interaction.ChangeProfession:
                return ChangeProfession();
            case global::Interaction.GiveProductionOrders:
                return GiveProductionOrders();
            case global::Interaction.Sleep:
            case global::Interaction.SleepOnGround:
            case global::Interaction.SleepUntilHealthy:
                // All three sleep kinds continue to another sleep target within 50 units, but only
                // when energy is still below 0.5 at the moment the routine ends.
                return ContinueInteraction(Sleep(), 50f, () => human.energy < 0.5f);
            case global::Interaction.Relax:
                return Relax();
            case global::Interaction.GuardTower:
                return GuardTower();
            case global::Interaction.RemovePlant:
            case global::Interaction.Produce:
            case global::Interaction.ProcessResource:
                // These end only when an Interact call on the furniture fails or the task is
                // stopped, because WorkOnFurniture loops forever.
                return WorkOnFurniture();
            case global::Interaction.GatherResource:
            case global::Interaction.RemoveInfestedPlants:
            case global::Interaction.RemoveDeadPlants:
                return ContinueInteraction(WorkOnFurniture(), 10f);
            case global::Interaction.Construct:
                return ContinueInteraction(Construct(), 10f);
            case global::Interaction.Remove:
                return Remove();
            case global::Interaction.Talk:
                return Talk();
            case global::Interaction.LearnFarming:
            case global::Interaction.LearnForesting:
            case global::Interaction.LearnMining:
            case global::Interaction.LearnCrafting:
            case global::Interaction.LearnMedicine:
            case global::Interaction.LearnResearching:
                return Learn();
            case global::Interaction.AcceptMigrants:
            case global::Interaction.RejectMigrants:
                // For WalkAndInteract and WalkWaitInteract, the first argument is the walk stop
                // distance. For WalkWaitInteract, the second is the number of seconds spent
                // waiting before Interact.
                return WalkAndInteract(0.3f);
            case global::Interaction.LeaveIsland:
                return WalkWaitInteract(1.5f, 2f);
            case global::Interaction.LightBonfire:
            case global::Interaction.PutOutBonfire:
                return WalkWaitInteract(1.1f, 1.5f);
            case global::Interaction.TakeIntoInventory:
                return WalkWaitInteract(0.1f, 8.5f);
            case global::Interaction.WaterPlant:
                return ContinueInteraction(WaterPlant(), 20f);
            case global::Interaction.CarryToBed:
                return ContinueInteraction(CarryToBed(), 50f);
            case global::Interaction.LockUp:
                return LockUp();
            case global::Interaction.FreeColonist:
                // FreeColonist shows a progress bar across its 13-second wait and plays the
                // isCrafting animation.
                return WalkWaitInteract(0.1f, 13f, true, "isCrafting");
            case global::Interaction.Bury:
                return ContinueInteraction(Bury(), 50f);
            case global::Interaction.Sit:
                return Sit();
            case global::Interaction.TakeOwnership:
            case global::Interaction.GiveUpOwnership:
                return ChangeOwnership();
            case global::Interaction.Trade:
                return WalkWaitInteract(0.3f, 1f);
            case global::Interaction.PlaceTool:
            case global::Interaction.PlaceClothes:
                return WalkWaitInteract(0.3f, 2f);
            case global::Interaction.DrinkBeer:
                return DrinkBeer();
            case global::Interaction.DrinkBeerAtChair:
                return DrinkBeerAtChair();
            case global::Interaction.Dance:
                return Dance();
            case global::Interaction.Cheer:
                return Cheer();
            case global::Interaction.Enjoy:
                return Enjoy();
            case global::Interaction.Drum:
                return Drum();
            case global::Interaction.Hug:
                return Hug();
            default:
                return null;
        }
    }

    /// <summary>
    /// After reaching the target it waits in 2-second slices forever. It ends only when the task is
    /// stopped or the target becomes invalid.
    /// </summary>
    private IEnumerable<YieldResult> WaitHere()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 0.9f))
            yield return yr;

        while (true)
            foreach (YieldResult yr in Wait(2f))
                yield return yr;
    }

    /// <summary>
    /// Overeaters keep eating past the 0.95 hunger mark. The countdown allows 0, 2 or 4 extra
    /// passes of the loop for Small, Normal or Large rations.
    /// </summary>
    private IEnumerable<YieldResult> Eat()
    {
        int overeatCountdown = 0;
        if (human.traitSet.DoesOvereat())
        {
            switch (human.foodRation)
            {
                case FoodRation.Small:
                    overeatCountdown = 0;
                    break;
                case FoodRation.Normal:
                    overeatCountdown = 2;
                    break;
                case FoodRation.Large:
                    overeatCountdown = 4;
                    break;
            }
        }
        int mealsEaten = 0;

        // The loop runs while the colonist is hungry, while overeat passes remain, or once for a
        // partying colonist who is already full. For example, an overeater on a Normal ration
        // whose hunger is already above 0.95 makes two passes, taking the countdown from 2 to 0.
        while (human.hunger < 0.95f || overeatCountdown > 0 || (human.IsPartying() && mealsEaten < 1))
        {
            if (human.hunger > 0.95f)
            {
                overeatCountdown -= 1;
                mealsEaten += 1;
            }

            // Food is fetched only when the inventory holds none: walk to the source, play the
            // crafting animation for 2 seconds, then take two portions scaled by the colonist's
            // ration. A failed take yields Failed, which ends the task before the Add runs.
            if (human.inventory.GetCount(Resource.FoodEdible) < 1)
            {
                foreach (YieldResult yr in Walk(InteractionTarget, 0.1f))
                    yield return yr;
                TurnToTransform();
                human.SetAnimationParameter("isCrafting", true);
                yield return YieldResult.WaitFrame;

                foreach (YieldResult yr in Wait(2f))
                    yield return yr;

                human.SetAnimationParameter("isCrafting", false);

                Resource takenFood;
                int amountTaken;

                if (!TryTakeFood(2, out amountTaken, out takenFood, human))
                    yield return YieldResult.Failed;

                human.inventory.Add(takenFood, amountTaken);

                human.Log("Added " + amountTaken.ToString() + " " + takenFood.ToString() + " to inventory");
            }

            // With no seat within 30 units, the colonist eats standing, one item every 5 seconds,
            // until TryEatFoodInInventory finds nothing left. Otherwise an EatAtChair subtask eats
            // the same inventory while seated.
            Interactable sittingSpot = human.SearchForInteractableWithInteraction(global::Interaction.Sit, 30f);
            if (sittingSpot == null)
            {
                human.SetAnimationParameter("isEating", true);
                bool success = true;
                while (success)
                {
                    foreach (YieldResult yr in Wait(5f))
                        yield return yr;
                    success = TryEatFoodInInventory(human);
                }
                human.SetAnimationParameter("isEating", false);
            }

            else
            {
                // The child inherits the AI flag and priority. Each frame it is advanced and this
                // routine yields WaitFrame. The loop exits when the child's Handle returns null.
                subTask = new YieldMicroInteraction(new InteractionInfo(global::Interaction.EatAtChair, sittingSpot, null, InteractionInfo.issuedByAI, InteractionInfo.priority, false, false, true), human);

                while (subTask != null)
                {
                    subTask = subTask.Handle(human, Time.deltaTime);
                    yield return YieldResult.WaitFrame;
                }

                StopCurrentSubtask();
            }

            human.EnjoyParty();
        }

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// With no beer in the inventory, the colonist walks to the source and takes two from the
    /// colony stock, falling back to one. If neither amount can be taken, the task fails.
    /// </summary>
    private IEnumerable<YieldResult> DrinkBeer()
    {
        if (human.inventory.GetCount(Resource.Beer) < 1)
        {
            foreach (YieldResult yr in Walk(InteractionTarget, 0.02f))
                yield return yr;
            TurnToTransform();

            if (!GameState.Instance.AddResource(Resource.Beer, -2))
                if (!GameState.Instance.AddResource(Resource.Beer, -1))
                    yield return YieldResult.Failed;

            human.inventory.Add(Resource.Beer, 2);
            human.SetAnimationParameter("isRefillingBeer", true);
            yield return YieldResult.WaitFrame;

            foreach (YieldResult yr in Wait(13.5f))
                yield return yr;

            human.SetAnimationParameter("isRefillingBeer", false);
        }

        Interactable sittingSpot = human.SearchForInteractableWithInteraction(global::Interaction.Sit, 30f);

        // When a seat lies within 30 units, half the time the drinking happens seated through a
        // DrinkBeerAtChair subtask. Otherwise one beer is drunk standing for 11 seconds.
        if (sittingSpot != null && UnityEngine.Random.Range(0, 2) == 0)
        {
            subTask = new YieldMicroInteraction(new InteractionInfo(global::Interaction.DrinkBeerAtChair, sittingSpot, null, InteractionInfo.issuedByAI, InteractionInfo.priority, false, false, true), human);

            while (subTask != null)
            {
                subTask = subTask.Handle(human, Time.deltaTime);
                yield return YieldResult.WaitFrame;
            }

            StopCurrentSubtask();
        }

        else
        {
            human.inventory.Remove(Resource.Beer, 1);
            human.SetAnimationParameter("isDrinkingBeer", true);
            human.onInteractionStarted.Invoke();

            foreach (YieldResult yr in Wait(11f))
                yield return yr;

            human.SetAnimationParameter("isDrinkingBeer", false);
        }

        // Both paths end with party enjoyment and a DrankBeer thought.
        human.EnjoyParty();
        human.thoughtSet.AddThought(new TimedThought(Thought.Type.DrankBeer, human), human);
        yield return YieldResult.Completed;
    }

    /// <summary>
    /// After taking the seat lock, the colonist snaps to the sit point and eats one inventory item
    /// every 5 seconds until no edible food is left.
    /// </summary>
    private IEnumerable<YieldResult> EatAtChair()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 0.3f))
            yield return yr;

        // Lock interaction
        yield return LockInteraction();

        human.SetIsPositionControlledBy(human, false);

        // The cast expects the target to be furniture with a SitModule. The animation depends on
        // whether that seat has a table.
        if ((InteractionTarget as FurnitureInteractable).GetFurniture().GetModule<SitModule>().HasTable())
            human.SetAnimationParameter("isEatingSoupTable", true);

        else
            human.SetAnimationParameter("isEatingSoupChair", true);

        if (InteractionTarget is FurnitureInteractable && InteractionTarget.GetPrimaryHolder<Furniture>().GetModule<SitModule>() != null)
        {
            SitModule module = InteractionTarget.GetPrimaryHolder<Furniture>().GetModule<SitModule>();
            human.SetPosition(module.sitPoint.transform.position);
            human.SetRotation(module.sitPoint.transform.rotation);
        }

        human.onInteractionStarted.Invoke();

        bool success = true;
        while (success)
        {
            foreach (YieldResult yr in Wait(5f))
                yield return yr;
            success = TryEatFoodInInventory(human);
        }

        human.SetAnimationParameter("isEatingSoupChair", false);
        human.SetAnimationParameter("isEatingSoupTable", false);

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Seated drinking: the colonist takes the seat lock, snaps to the sit point and holds the
    /// table-drinking animation for 15 seconds.
    /// </summary>
    private IEnumerable<YieldResult> DrinkBeerAtChair()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 0.3f))
            yield return yr;

        // Lock interaction
        yield return LockInteraction();
        
        human.SetIsPositionControlledBy(human, false);
        human.SetAnimationParameter("isDrinkingBeerTable", true);

        if (InteractionTarget is FurnitureInteractable && InteractionTarget.GetPrimaryHolder<Furniture>().GetModule<SitModule>() != null)
        {
            SitModule module = InteractionTarget.GetPrimaryHolder<Furniture>().GetModule<SitModule>();
            human.SetPosition(module.sitPoint.transform.position);
            human.SetRotation(module.sitPoint.transform.rotation);
        }

        foreach (YieldResult yr in Wait(15f))
            yield return yr;

        human.onInteractionStarted.Invoke();

        human.SetAnimationParameter("isDrinkingBeerTable", false);

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Feeds a target that is asleep or helpless, one round every 6 seconds, until its hunger
    /// reaches 0.95 or it is neither asleep nor helpless. The target is the human holding the
    /// interactable, or else the occupant of the furniture.
    /// </summary>
    private IEnumerable<YieldResult> GiveFood()
    {
        HumanAI targetHuman = InteractionTarget.GetPrimaryHolder<HumanAI>();

        if (targetHuman == null)
            targetHuman = GetTargetHumanFromFurniture(InteractionTarget);

        while (targetHuman.hunger < 0.95f && (targetHuman.asleep || targetHuman.IsHelpless()))
        {
            foreach (YieldResult yr in Walk(InteractionTarget, 0.5f))
                yield return yr;

            Resource takenMeal = Resource.Apple;
            int dummy;
            // Colony members take food through TryTakeFood, which reads the target's ration and
            // meal preferences. For other factions nothing is taken from stock, and the meal stays
            // Apple.
            if (human.faction.GetFactionType() == FactionType.Colony && !TryTakeFood(2, out dummy, out takenMeal, targetHuman))
                yield return YieldResult.Failed;

            TurnToTarget();

            human.SetAnimationParameter("isPlanting", true);

            foreach (YieldResult yr in Wait(6f))
                yield return yr;

            // Each call adds 0.5 hunger, so one round adds 1.0 to the target.
            TryEatFood(targetHuman, takenMeal);
            TryEatFood(targetHuman, takenMeal);

            human.profession.AddExperiencePoints(ProfessionType.Doctor, 1f, human);
        }

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Small rations halve the amount. Large rations double it half the time, because
    /// Mathf.RoundToInt(1.5f) is 2. With amountToTake 2, that gives 1 for Small and either 2 or 4
    /// for Large.
    /// </summary>
    private bool TryTakeFood(int amountToTake, out int amountTaken, out Resource eatenFood, HumanAI human)
    {
        amountTaken = amountToTake;

        if (human.foodRation == FoodRation.Small)
            amountTaken = amountTaken / 2;

        else if (human.foodRation == FoodRation.Large && UnityEngine.Random.Range(0f, 1f) < 0.5f)
            amountTaken = amountTaken * Mathf.RoundToInt(1.5f);

        var possibleTargetHuman = GetTargetHumanFromFurniture(InteractionTarget);

        // A food container that nobody occupies is handled here. A goblinsOnly container returns
        // an apple without touching stock. Otherwise each preferred meal the container offers is
        // tried at the full amount, then at one. Any other target tries only the full amount of
        // each general preference.
        if (InteractionTarget is FurnitureInteractable && possibleTargetHuman == null)
        {
            FoodContainerModule module = InteractionTarget.GetPrimaryHolder<Furniture>().GetModule<FoodContainerModule>();
            if (module != null)
            {
                if (module.goblinsOnly)
                {
                    eatenFood = Resource.Apple;
                    return true;
                }

                foreach (Resource r in human.expectations.foodExpectation.GetMealPreferences(human, module.GetAvailableMeal()))
                {
                    if (GameState.Instance.AddResource(r, -amountTaken, out eatenFood))
                        return true;
                    else if (GameState.Instance.AddResource(r, -1, out eatenFood))
                    {
                        amountTaken = 1;
                        return true;
                    }
                }
            }

            else
                throw new Exception("Can't get food from this furniture: " + (InteractionTarget as FurnitureInteractable).GetFurniture().furnitureName);
        }

        else
        {
            foreach (Resource r in human.expectations.foodExpectation.GetMealPreferences(human))
            {
                if (GameState.Instance.AddResource(r, -amountTaken, out eatenFood))
                    return true;
            }
        }

        // Out parameters must be assigned on every path, so eatenFood is set to Apple here
        // alongside the false result.
        eatenFood = Resource.Apple;
        return false;
    }

    /// <summary>
    /// Feeds the target one edible item drawn from this colonist's inventory, not the target's.
    /// Returns false when none is left, which ends the eating loops that call it.
    /// </summary>
    private bool TryEatFoodInInventory(HumanAI target)
    {
        Resource r;
        if (!human.inventory.RemoveOneAggregated(Resource.FoodEdible, out r))
        {
            human.Log("couldn't eat food from inventory");
            return false;
        }

        TryEatFood(target, r);
        return true;
    }

    /// <summary>
    /// Adds 0.5 hunger and records the meal. Food on the target's allergy list also adds an
    /// AllergicReaction effect and shows a notification.
    /// </summary>
    private void TryEatFood(HumanAI target, Resource food)
    {
        target.AddAttribute(HumanAttribute.Hunger, 0.5f);

        target.AteMeal(food, target);

        if (target.traitSet.GetAllergicFood().Contains(food))
        {
            target.effectSet.AddEffect(new HealthEffect(Effect.Type.AllergicReaction), target);
            NotificationPanel.ShowNotification(NotificationMessage.AllergicReaction, target, false);
        }
        target.AteMeal(food, target);
    }

    #region Health
    /// <summary>
    /// Stock is checked only after the walk, so a potion used up meanwhile fails the task. The
    /// effect is applied after the 6-second animation.
    /// </summary>
    private IEnumerable<YieldResult> TakeHealingPotion()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 0.7f))
            yield return yr;

        if (!GameState.Instance.AddResource(Resource.HealingPotion, -1))
            yield return YieldResult.Failed;

        TurnToTransform();
        human.SetAnimationParameter("isEating", true);

        foreach (YieldResult yr in Wait(6f))
            yield return yr;

        human.effectSet.AddEffect(new HealthEffect(Effect.Type.HealingPotion), human);
        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Only an asleep or helpless target can be given a potion. An awake, able target fails the
    /// task before any walking.
    /// </summary>
    private IEnumerable<YieldResult> GiveHealingPotion()
    {
        HumanAI targetHuman = InteractionTarget.GetPrimaryHolder<HumanAI>();
        if (targetHuman == null)
            targetHuman = GetTargetHumanFromFurniture(InteractionTarget);

        if (!targetHuman.IsHelpless() && !targetHuman.asleep)
            yield return YieldResult.Failed;


        foreach (YieldResult yr in Walk(InteractionTarget, 0.5f))
            yield return yr;

        if (!GameState.Instance.AddResource(Resource.HealingPotion, -1))
            yield return YieldResult.Failed;

        TurnToTarget();
        human.SetAnimationParameter("isPlanting", true);

        foreach (YieldResult yr in Wait(6f))
            yield return yr;

        targetHuman.effectSet.AddEffect(new HealthEffect(Effect.Type.HealingPotion), targetHuman);
        human.profession.AddExperiencePoints(ProfessionType.Doctor, 1f, human);

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// A colonist treating itself does not walk. A patient without Flu completes the task without
    /// spending medicine. Otherwise the colonist locks the patient, spends one Medicine, treats for
    /// 14.75 seconds, and Interact runs through the patient's own interactable.
    /// </summary>
    private IEnumerable<YieldResult> TryFluTreatment()
    {
        HumanAI targetHuman = InteractionTarget.GetPrimaryHolder<HumanAI>();
        if (targetHuman == null)
            targetHuman = GetTargetHumanFromFurniture(InteractionTarget);

        if (targetHuman != human)
            foreach (YieldResult yr in Walk(InteractionTarget, 0.2f))
                yield return yr;

        if (!targetHuman.effectSet.HasEffect(Effect.Type.Flu))
            yield return YieldResult.Completed;

        yield return LockInteraction();

        if (!GameState.Instance.AddResource(Resource.Medicine, -1))
            yield return YieldResult.Failed;

        TurnToTarget();
        // An upper body lower than 0.5 selects the isPlanting animation, otherwise
        // isMedicalTreating. The cast requires a human target.
        if ((InteractionTarget as HumanInteractable).GetHuman().GetRagdoll().GetUpperBodyPosition().y < 0.5f)
            human.SetAnimationParameter("isPlanting", true);
        else
            human.SetAnimationParameter("isMedicalTreating", true);

        foreach (YieldResult yr in Wait(14.75f))
            yield return yr;

        yield return Interact(targetHuman);
        human.profession.AddExperiencePoints(ProfessionType.Doctor, 3f, human);

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// The offset (0, 0, 0.4) is rotated by the chosen interaction transform, so the stop point
    /// sits 0.4 units along that transform's forward direction.
    /// </summary>
    private IEnumerable<YieldResult> HealInteraction()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 0.1f, new Vector3(0f, 0f, 0.4f)))
            yield return yr;

        // Lock interaction
        yield return LockInteraction();

        TurnToTarget();
        MonoBehaviour.print((InteractionTarget as HumanInteractable).GetHuman().GetRagdoll().GetUpperBodyPosition().y);
        if ((InteractionTarget as HumanInteractable).GetHuman().GetRagdoll().GetUpperBodyPosition().y < 0.5f)
            human.SetAnimationParameter("isPlanting", true);
        else
            human.SetAnimationParameter("isMedicalTreating", true);

        foreach (YieldResult yr in Wait(14.75f))
            yield return yr;

        yield return Interact();
        human.profession.AddExperiencePoints(ProfessionType.Doctor, 3f, human);

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// After 14.75 seconds, adds a Bandage RemovalEffect built with the value 10 to the patient and
    /// gives 3 doctor experience.
    /// </summary>
    private IEnumerable<YieldResult> BandageWounds()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 1.7f))
            yield return yr;

        // Lock interaction
        yield return LockInteraction();

        TurnToTarget();
        if ((InteractionTarget as HumanInteractable).GetHuman().GetRagdoll().GetUpperBodyPosition().y < 0.5f)
            human.SetAnimationParameter("isPlanting", true);
        else
            human.SetAnimationParameter("isMedicalTreating", true);

        foreach (YieldResult yr in Wait(14.75f))
            yield return yr;

        HumanAI targetHuman = InteractionTarget.GetPrimaryHolder<HumanAI>();
        if (targetHuman == null)
            targetHuman = GetTargetHumanFromFurniture(InteractionTarget);

        targetHuman.effectSet.AddEffect(new RemovalEffect(Effect.Type.Bandage, 10f), targetHuman);
        human.profession.AddExperiencePoints(ProfessionType.Doctor, 3f, human);

        yield return YieldResult.Completed;
    }

    #endregion

    /// <summary>
    /// Sowing runs walk, lock, animation, a timed wait and Interact. The 2-second sowing time is
    /// added before scaling by the work time factor and subtracted after.
    /// </summary>
    private IEnumerable<YieldResult> Sow()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 0.02f))
            yield return yr;

        // Lock interaction
        yield return LockInteraction();

        TurnToTransform();
        human.SetAnimationParameter("isPlanting", true);

        float sowingWaitTime = 2f;

        // With a work factor of 1 the wait is 5 seconds. A factor of 1.5 gives 7 × 1.5 − 2 = 8.5
        // seconds. A factor of 0.2 gives −0.6, and Wait yields no frames for a non-positive time.
        float duration = (5f + sowingWaitTime) * human.GetWorkTimeFactor() - sowingWaitTime;

        foreach (YieldResult yr in Wait(duration))
            yield return yr;

        yield return Interact();
        human.profession.AddExperiencePoints(ProfessionType.Farmer, 0.3f, human);
        Continue(10);

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Equipping first empties the matching slot, if it is occupied. Completed from the nested
    /// Unequip is filtered out so Equip keeps going, while a Failed still ends the task.
    /// </summary>
    private IEnumerable<YieldResult> Equip()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 0.7f))
            yield return yr;

        TurnToTarget();

        // The item comes from the storage furniture's EquipmentStorageModule. With nothing stored,
        // the task fails.
        Equipment equipment = InteractionTarget.GetPrimaryHolder<Furniture>().GetModule<EquipmentStorageModule>().equipment;
        if (equipment == null)
            yield return YieldResult.Failed;

        if (InteractionTarget != null)
        {
            if (equipment.GetDescription() is ActionEquipmentDescription)
            {
                if (human.equipmentSet.actionEquipment != null)
                    foreach (YieldResult yr in Unequip(true))
                    {
                        if (yr != YieldResult.Completed)
                            yield return yr;
                    }
            }

            else
            {
                if (human.equipmentSet.clothingEquipment != null)
                    foreach (YieldResult yr in Unequip(false))
                    {
                        if (yr != YieldResult.Completed)
                            yield return yr;
                    }
            }
        }

        foreach (YieldResult yr in Wait(1f))
            yield return yr;

        if (InteractionTarget != null)
        {
            human.equipmentSet.Equip(equipment, human);
            yield return YieldResult.Completed;
        }
        else
            yield return YieldResult.Failed;
    }

    /// <summary>
    /// Each nested run is cut off at Completed or Failed without passing that result on. So an
    /// empty weapon slot does not stop the clothing slot from being emptied.
    /// </summary>
    private IEnumerable<YieldResult> UnequipBoth()
    {
        foreach (YieldResult yr in Unequip(true))
        {
            if (yr == YieldResult.Completed || yr == YieldResult.Failed)
                break;
            yield return yr;
        }

        foreach (YieldResult yr in Unequip(false))
        {
            if (yr == YieldResult.Completed || yr == YieldResult.Failed)
                break;
            yield return yr;
        }

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// The owner of the equipment is the human holding the target, else the occupant of the target
    /// furniture, else the colonist itself when the target is furniture. That last case is how
    /// Equip reaches this from a storage furniture.
    /// </summary>
    private IEnumerable<YieldResult> Unequip(bool weapon)
    {
        HumanAI humanToUnequip = InteractionTarget.GetPrimaryHolder<HumanAI>();

        if (humanToUnequip == null)
            humanToUnequip = GetTargetHumanFromFurniture(InteractionTarget);
        if (humanToUnequip == null && InteractionTarget.GetPrimaryHolder<Furniture>() != null)
            humanToUnequip = human;

        // Another person's gear can be taken only while that person is unconscious or locked up.
        // The check is repeated after the walk and the half-second wait, because that state can
        // change in between.
        if (humanToUnequip != human && humanToUnequip.conscious && !humanToUnequip.IsLockedUp())
            yield return YieldResult.Failed;

        if (humanToUnequip != human)
            foreach (YieldResult yr in Walk(InteractionTarget, 0.3f))
                yield return yr;

        foreach (YieldResult yr in Wait(0.5f))
            yield return yr;

        if (humanToUnequip != human && humanToUnequip.conscious && !humanToUnequip.IsLockedUp())
            yield return YieldResult.Failed;

        // A null result means the slot held nothing, which counts as failure.
        Equipment unequipped = humanToUnequip.equipmentSet.Unequip(weapon, humanToUnequip);
        if (unequipped == null)
            yield return YieldResult.Failed;

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Returns the occupant recorded by the furniture's PositionControlModule. Returns null when
    /// the target has no furniture holder or the furniture lacks that module.
    /// </summary>
    private HumanAI GetTargetHumanFromFurniture(Interactable InteractionTarget)
    {
        Furniture furniture = InteractionTarget.GetPrimaryHolder<Furniture>();
        if (furniture != null && furniture.HasModule<PositionControlModule>())
            return furniture.GetModule<PositionControlModule>().GetOccupant();
        return null;
    }

    /// <summary>
    /// No walking: yields Completed when Interact succeeds and Failed otherwise.
    /// </summary>
    private IEnumerable<YieldResult> ChangeProfession()
    {
        YieldResult result = Interact();
        if (result != YieldResult.Failed)
            yield return YieldResult.Completed;

        yield return result;
    }

    /// <summary>
    /// Does not move the colonist. It selects the furniture in the UI through the CanvasHandler on
    /// the object named Canvas, and fails when the furniture has no ProductionModule.
    /// </summary>
    private IEnumerable<YieldResult> GiveProductionOrders()
    {
        Furniture furniture = InteractionTarget.GetPrimaryHolder<Furniture>();
        if (furniture == null || furniture.GetModule<ProductionModule>() == null)
            yield return YieldResult.Failed;

        GameObject canvasObj = GameObject.Find("Canvas");
        canvasObj.GetComponent<CanvasHandler>().SelectFurniture((InteractionTarget as FurnitureInteractable).GetFurniture(), false);

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// No walking: checks for an OwnershipModule, then Interact does the work.
    /// </summary>
    private IEnumerable<YieldResult> ChangeOwnership()
    {
        Furniture furniture = InteractionTarget.GetPrimaryHolder<Furniture>();
        if (furniture == null || furniture.GetModule<OwnershipModule>() == null)
            yield return YieldResult.Failed;

        yield return Interact();

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Wraps a routine so that its end leads to Continue. Completed, or Failed while continueOnFail
    /// is still set, is turned into Completed after Continue runs. An inner routine that clears
    /// continueOnFail gets its Failed passed through unchanged. When continueCondition is given, it
    /// must be true at that moment for Continue to run.
    /// </summary>
    private IEnumerable<YieldResult> ContinueInteraction(IEnumerable<YieldResult> interactionEnumberable, float distance, Func<bool> continueCondition = null)
    {
        continueOnFail = true;
        foreach (YieldResult yr in interactionEnumberable)
        {
            if (yr == YieldResult.Completed || (yr == YieldResult.Failed && continueOnFail))
            {
                if (continueCondition == null || continueCondition())
                    Continue(distance);
                yield return YieldResult.Completed;
            }
            else
                yield return yr;
        }

        // Reached only when the inner routine ends without yielding Completed or Failed. The
        // continuation still applies in that case.
        if (continueCondition == null || continueCondition())
            Continue(distance);

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Work time is 3.8 seconds scaled by the work time factor. The colonist re-faces the
    /// interaction transform every frame of the wait. The move to the next construction within 10
    /// units comes from the ContinueInteraction wrapper.
    /// </summary>
    private IEnumerable<YieldResult> Construct()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 0.1f))
            yield return yr;

        TurnToTransform();

        yield return LockInteraction();

        human.SetAnimationParameter("isWorking", true);

        foreach (YieldResult yr in Wait(3.8f * human.GetWorkTimeFactor()))
        {
            TurnToTransform();
            yield return yr;
        }
        yield return Interact();

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// After setup, it interacts once per second forever. The routine ends only when an Interact
    /// returns Failed or the task is stopped.
    /// </summary>
    private IEnumerable<YieldResult> WorkOnFurniture()
    {
        foreach (YieldResult yr in StartWorkOnFurniture())
            yield return yr;

        while (true)
            foreach (YieldResult yr in WorkOnFurnitureStep(1f))
                yield return yr;
    }


    /// <summary>
    /// Requires a furniture target. Records the colonist as occupant when the furniture has a
    /// PositionControlModule, picks an animation, and hands the furniture's EffectsModule to the
    /// colonist.
    /// </summary>
    private IEnumerable<YieldResult> StartWorkOnFurniture()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 0.05f))
            yield return yr;

        TurnToTransform();

        yield return LockInteraction();

        Furniture furniture = (InteractionTarget as FurnitureInteractable).GetFurniture();

        if (furniture.GetModule<PositionControlModule>() != null)
            furniture.GetModule<PositionControlModule>().SetOccupant(human);

        // For gathering, the resource is the first resource of the first
        // InteractionRestrictionResource among the restrictions. With no restrictions it stays
        // None.
        if (Interaction == global::Interaction.GatherResource)
        {
            Resource gatheredResource = Resource.None;
            if (InteractionInfo.restrictions != null)
            {
                var restrictions = InteractionInfo.restrictions;
                gatheredResource = restrictions
                                   .Where(x => x is InteractionRestrictionResource)
                                   .Select(x => (x as InteractionRestrictionResource).GetResources().First())
                                   .First();
            }

            // The held tool changes the animation. An action item with TreeYieldHigh or
            // MiningYieldHigh plays cutting or mining; otherwise the colonist kicks.
            if (gatheredResource == Resource.Wood)
            {
                if (human.equipmentSet.GetActionEquipmentEffects().Contains(EquipmentEffect.TreeYieldHigh))
                    human.SetAnimationParameter("isCuttingWood", true);
                else
                    human.SetAnimationParameter("isKicking", true);
            }
            else if (gatheredResource == Resource.Stone || gatheredResource == Resource.IronOre || gatheredResource == Resource.Crystal)
            {
                if (human.equipmentSet.GetActionEquipmentEffects().Contains(EquipmentEffect.MiningYieldHigh))
                    human.SetAnimationParameter("isMining", true);
                else
                    human.SetAnimationParameter("isKicking", true);
            }
            else if (gatheredResource == Resource.Apple)
                human.SetAnimationParameter("isKicking", true);
            else if (GameState.IsResourcePartOf(gatheredResource, Resource.FoodRaw))
                human.SetAnimationParameter("isHarvesting", true);
            else
                human.SetAnimationParameter("isCrafting", true);
        }

        else if (Interaction == global::Interaction.RemoveInfestedPlants || Interaction == global::Interaction.RemoveDeadPlants || Interaction == global::Interaction.RemovePlant)
            human.SetAnimationParameter("isHarvesting", true);

        else
        {
            // Production and processing pick the animation from furnitureName, with isCrafting as
            // the default.
            switch (furniture.furnitureName)
            {
                case "potionLab":
                    human.SetAnimationParameter("isWorkingPotionLab", true);
                    break;
                case "bookStand":
                case "bookStandScrolls":
                    human.SetAnimationParameter("isWorkingBookStand", true);
                    break;
                case "campfire":
                    human.SetAnimationParameter("isCookingCampfire", true);
                    break;
                case "forge":
                    human.SetAnimationParameter("isSmithing", true);
                    break;
                default:
                    human.SetAnimationParameter("isCrafting", true);
                    break;
            }
        }

        if (furniture.HasModule<EffectsModule>())
            human.StartControllingEffect(furniture.GetModule<EffectsModule>());
    }

    /// <summary>
    /// Turns to the work point only when nothing else controls the colonist's rotation, waits for
    /// duration seconds, then interacts. Furniture with a ChangeProfessionModule gives experience
    /// in its own profession type: 0.1 per step for Craftsman, 0.06 for others.
    /// </summary>
    private IEnumerable<YieldResult> WorkOnFurnitureStep(float duration)
    {
        Furniture furniture = (InteractionTarget as FurnitureInteractable).GetFurniture();

        if (!human.IsPositionControlled() || !human.GetPositionController().ControlsRotation())
            TurnToTransform();

        foreach (YieldResult yr in Wait(duration))
            yield return yr;

        yield return Interact();

        var module = (InteractionTarget as FurnitureInteractable).GetFurniture().GetModule<ChangeProfessionModule>();
        if (module != null)
        {
            if (module.type == ProfessionType.Craftsman)
                human.profession.AddExperiencePoints(module.type, 0.1f, human);
            else
                human.profession.AddExperiencePoints(module.type, 0.06f, human);
        }
    }

    /// <summary>
    /// Maps the interaction to a profession, walks there and locks it, then trains forever at 0.2
    /// experience per second while updating the progress bar. The routine ends only when the task
    /// is stopped.
    /// </summary>
    private IEnumerable<YieldResult> Learn()
    {
        ProfessionType professionToLearn = ProfessionType.NoJob;

        switch (Interaction)
        {
            case global::Interaction.LearnFarming:
                professionToLearn = ProfessionType.Farmer;
                break;
            case global::Interaction.LearnForesting:
                professionToLearn = ProfessionType.Forester;
                break;
            case global::Interaction.LearnMining:
                professionToLearn = ProfessionType.Miner;
                break;
            case global::Interaction.LearnCrafting:
                professionToLearn = ProfessionType.Craftsman;
                break;
            case global::Interaction.LearnMedicine:
                professionToLearn = ProfessionType.Doctor;
                break;
            case global::Interaction.LearnFighting:
                professionToLearn = ProfessionType.Soldier;
                break;
            case global::Interaction.LearnResearching:
                professionToLearn = ProfessionType.Scholar;
                break;
        }


        foreach (YieldResult yr in Walk(InteractionTarget, 0.4f))
            yield return yr;

        TurnToTransform();

        yield return LockInteraction();

        human.SetAnimationParameter("isCrafting", true);

        human.UpdateProgressbar(human.profession.GetExperienceProgress(professionToLearn));
        while (true)
        {
            foreach (YieldResult yr in Wait(1f))
                yield return yr;
            human.profession.AddExperiencePoints(professionToLearn, 0.2f, human);
            human.UpdateProgressbar(human.profession.GetExperienceProgress(professionToLearn));
        }
    }

    /// <summary>
    /// Without water, it runs a TakeIntoInventory subtask at a tap found within 40 units under a
    /// Water restriction, then fails if the inventory still holds no water. Watering lasts 5
    /// seconds times the work time factor and uses one water after Interact.
    /// </summary>
    private IEnumerable<YieldResult> WaterPlant()
    {

        if (human.inventory.GetCount(Resource.Water) == 0)
        {
            var newRestrictions = new List<InteractionRestriction>() { new InteractionRestrictionResource(Resource.Water) };
            Interactable waterTap = human.SearchForInteractableWithInteraction(global::Interaction.TakeIntoInventory, 40f, newRestrictions, false);

            subTask = new YieldMicroInteraction(new InteractionInfo(global::Interaction.TakeIntoInventory, waterTap, newRestrictions, InteractionInfo.issuedByAI, InteractionInfo.priority, false, false, true), human);

            while (subTask != null)
            {
                subTask = subTask.Handle(human, Time.deltaTime);
                yield return YieldResult.WaitFrame;
            }

            StopCurrentSubtask();

            if (human.inventory.GetCount(Resource.Water) == 0)
                yield return YieldResult.Failed;
        }

        foreach (YieldResult yr in Walk(InteractionTarget, 0.1f))
            yield return yr;
        TurnToTransform();

        yield return LockInteraction();

        human.SetAnimationParameter("isWatering", true);

        foreach (YieldResult yr in Wait(5f * human.GetWorkTimeFactor()))
            yield return yr;

        yield return Interact();

        human.inventory.Remove(Resource.Water, 1);

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Walk, face the interaction transform, interact, complete, with no wait in between.
    /// </summary>
    private IEnumerable<YieldResult> WalkAndInteract(float walkFinishedDistance)
    {
        foreach (YieldResult yr in Walk(InteractionTarget, walkFinishedDistance))
            yield return yr;

        TurnToTransform();
        yield return Interact();
        yield return YieldResult.Completed;
    }

    /// <summary>
    /// An explicit animationParameter takes priority. Otherwise only TakeIntoInventory at furniture
    /// named wellWood plays the refill animation.
    /// </summary>
    private IEnumerable<YieldResult> WalkWaitInteract(float walkFinishedDistance, float waitTime, bool displayProgressbar = false, string animationParameter = null)
    {
        foreach (YieldResult yr in Walk(InteractionTarget, walkFinishedDistance))
            yield return yr;

        TurnToTransform();

        if (animationParameter != null)
            human.SetAnimationParameter(animationParameter, true);
        else if (Interaction == global::Interaction.TakeIntoInventory && InteractionTarget is FurnitureInteractable &&
            (InteractionTarget as FurnitureInteractable).GetFurniture().furnitureName == "wellWood")
            human.SetAnimationParameter("isWateringCanRefilling", true);

        float startTime = Time.time;

        foreach (YieldResult yr in Wait(waitTime))
        {
            // The bar shows elapsed time over waitTime. For example, 6.5 seconds into a 13-second
            // wait it shows 0.5.
            if (displayProgressbar)
                human.UpdateProgressbar((Time.time - startTime) / waitTime);

            yield return yr;
        }

        yield return Interact();

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Walks to the helpless human and locks it, then looks for a bed. It uses the target's owned
    /// bed, or, when there is none or it is probably unreachable, a SleepModule furniture found
    /// within 300 units. continueOnFail is cleared before the bed check, so a missing bed ends the
    /// chain with Failed.
    /// </summary>
    private IEnumerable<YieldResult> CarryToBed()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 1.1f))
            yield return yr;

        yield return LockInteraction();

        Interactable bed = null;
        var ownedBed = InteractionTarget.GetPrimaryHolder<HumanAI>().GetOwnedStuff(OwnershipCategory.Bed);
        if (ownedBed != null)
            bed = ownedBed.parent.GetInteractable();

        if (bed == null || !human.humanNavigation.IsInteractableProbablyReachable(bed.GetGameRepresentationID()))
            bed = human.SearchForTaskWithModule<SleepModule>(global::Interaction.CarryToBed, 300f, true);

        continueOnFail = false;
        if (bed == null)
            yield return YieldResult.Failed;

        // Carry is called on every frame of the walk, so the carried body keeps following the
        // carrier.
        foreach (YieldResult yr in Walk(bed, 1f, default(Vector3)))
        {
            Ragdoll humanToCarryRagdoll = InteractionTarget.GetPrimaryHolder<HumanAI>().GetRagdoll();
            Carry(InteractionTarget.GetPrimaryHolder<HumanAI>(), humanToCarryRagdoll);
            yield return yr;
        }

        // ObjectInteract passes the carried human as the subject of the interaction with the bed.
        yield return ObjectInteract(bed);
        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Same carry pattern as CarryToBed, with a cage found within 120 units. continueOnFail is left
    /// unchanged here.
    /// </summary>
    private IEnumerable<YieldResult> LockUp()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 1.1f))
            yield return yr;

        yield return LockInteraction();

        Interactable cage = human.SearchForInteractableWithInteraction(global::Interaction.LockUp, 120f, null, false, true);

        if (cage == null)
            yield return YieldResult.Failed;

        foreach (YieldResult yr in Walk(cage, 1f, default(Vector3)))
        {
            Ragdoll humanToCarryRagdoll = InteractionTarget.GetPrimaryHolder<HumanAI>().GetRagdoll();
            Carry(InteractionTarget.GetPrimaryHolder<HumanAI>(), humanToCarryRagdoll);
            yield return yr;
        }

        yield return ObjectInteract(cage);
        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Same carry pattern, with a grave found within 300 units. continueOnFail is cleared before
    /// the check, so having no grave fails instead of continuing.
    /// </summary>
    private IEnumerable<YieldResult> Bury()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 1.1f))
            yield return yr;

        yield return LockInteraction();

        Interactable grave = human.SearchForTaskWithModule<GraveModule>(global::Interaction.Bury, 300f, true);

        continueOnFail = false;
        if (grave == null)
            yield return YieldResult.Failed;

        foreach (YieldResult yr in Walk(grave, 1f, default(Vector3)))
        {
            Ragdoll humanToCarryRagdoll = InteractionTarget.GetPrimaryHolder<HumanAI>().GetRagdoll();
            Carry(InteractionTarget.GetPrimaryHolder<HumanAI>(), humanToCarryRagdoll);
            yield return yr;
        }

        yield return ObjectInteract(grave);
        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Puts the target under the carrier's position control. When the target's ragdoll is enabled,
    /// its main body is placed 0.5 units ahead of and 0.2 units below the carrier's, tilted 15
    /// degrees about x and 30 degrees about z in the carrier's frame.
    /// </summary>
    private void Carry(HumanAI target, Ragdoll ragdoll)
    {
        target.SetIsPositionControlledBy(human, false);

        if (ragdoll != null && ragdoll.IsRagdollEnabled())
        {
            Transform mainRb = human.GetRagdoll().GetMainRigidBodyTransform();
            ragdoll.GetMainRigidBodyTransform().SetPositionAndRotation(mainRb.position + mainRb.rotation * new Vector3(0f, -0.2f, 0.5f), mainRb.rotation * Quaternion.Euler(15f, 0f, 30f));
        }
    }

    /// <summary>
    /// Lets the fight sub-routines report, with each frame result, whether the colonist was
    /// attacking that frame. Fight uses this to detect a stalled fight.
    /// </summary>
    struct FightYieldResult
    {
        public YieldResult yieldResult;
        public bool didAttack;

        public FightYieldResult(YieldResult yieldResult, bool didAttack)
        {
            this.yieldResult = yieldResult;
            this.didAttack = didAttack;
        }
    }

    /// <summary>
    /// Loops while the target is conscious (Fight) or alive (Kill). Both checks need a human
    /// target, so any other target ends the loop at once.
    /// </summary>
    private IEnumerable<YieldResult> Fight()
    {
        bool targetIsInTower = false;
        bool ranged = false;
        HumanAI targetHuman = InteractionTarget.GetPrimaryHolder<HumanAI>();
        bool targetWasConscious = targetHuman != null && targetHuman.conscious;
        bool targetWasAlive = targetHuman != null && targetHuman.alive;
        IEnumerator<FightYieldResult> fightEnumerator = null;
        float lastExperienceTime = Time.time;
        float lastAttackTime = Time.time;

        while ((Interaction == global::Interaction.Fight && IsConscious(InteractionTarget))
            || (Interaction == global::Interaction.Kill && IsAlive(InteractionTarget)))
        {
            bool oldTargetIsInTower = targetIsInTower;
            bool oldRanged = ranged;

            targetIsInTower = targetHuman != null && targetHuman.IsPositionControlled();
            ranged = human.equipmentSet.GetActionEquipmentDescription() != null && human.equipmentSet.GetActionEquipmentDescription().ranged;

            // The sub-routine is rebuilt whenever its inputs change. A ranged weapon comes first,
            // then a target under a position controller gets tower melee, and otherwise plain
            // melee is used.
            if (fightEnumerator == null || oldTargetIsInTower != targetIsInTower || ranged != oldRanged)
            {
                if (ranged)
                    fightEnumerator = FightRanged().GetEnumerator();
                else if (targetIsInTower)
                    fightEnumerator = FightTowerMelee().GetEnumerator();
                else
                    fightEnumerator = FightHumanMelee().GetEnumerator();
            }

            fightEnumerator.MoveNext();
            FightYieldResult result = fightEnumerator.Current;

            // In an AI-issued fight against a human, more than 15 seconds without an attack makes
            // the colonist try to mark the target harmless. If that works, the task fails.
            if (result.didAttack)
                lastAttackTime = Time.time;
            else if (Time.time - lastAttackTime > 15f && InteractionTarget is HumanInteractable && InteractionInfo.issuedByAI)
            {
                if (human.decisionMaker.TrySetHarmless(targetHuman))
                    yield return YieldResult.Failed;
            }

            // Gives 0.5 soldier experience at most once per second of fighting.
            if (Time.time - lastExperienceTime > 1f)
            {
                human.profession.AddExperiencePoints(ProfessionType.Soldier, 0.5f, human);
                lastExperienceTime = Time.time;
            }

            yield return result.yieldResult;
        }

        // A target that was alive at the start and is now dead raises onEnemyKnockedOut. A
        // colonist shocked by death gets ColonistKilled only for a same-faction victim. Otherwise
        // a colonist who enjoys killing gets YeahKilledSomeone.
        if (targetHuman != null && !targetHuman.alive && targetWasAlive)
        {
            human.onEnemyKnockedOut.Invoke(targetHuman);
            if (human.traitSet.IsShockedByDeath())
            {
                if (targetHuman.faction == human.faction)
                    human.thoughtSet.AddThought(new TimedThought(Thought.Type.ColonistKilled, human), human);
            }
            else if (human.traitSet.EnjoysKilling())
                human.thoughtSet.AddThought(new TimedThought(Thought.Type.YeahKilledSomeone, human), human);
        }

        // A target that was conscious when the fight began also raises onEnemyKnockedOut and adds
        // FightWon.
        if (targetWasConscious)
        {
            human.onEnemyKnockedOut.Invoke(targetHuman);
            human.thoughtSet.AddThought(new TimedThought(Thought.Type.FightWon, human), human);
        }

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Attacks the training target forever, gaining 0.2 soldier experience per second with the
    /// progress bar updated. It ends only when stopped.
    /// </summary>
    private IEnumerable<YieldResult> LearnFighting()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 1f))
            yield return yr;

        TurnToTransform();

        float lastExperienceTime = Time.time;

        SetIsAttackingAnimationParameters(true);

        TurnToTarget();
        while (true)
        {
            TurnToTarget();

            if (Time.time - lastExperienceTime > 1f)
            {
                human.profession.AddExperiencePoints(ProfessionType.Soldier, 0.2f, human);
                human.UpdateProgressbar(human.profession.GetExperienceProgress(ProfessionType.Soldier));
                lastExperienceTime = Time.time;
            }

            yield return YieldResult.WaitFrame;
        }
    }

    /// <summary>
    /// Farther than 1.6 units away, the colonist stops attacking and walks in to 0.1. Within that
    /// range it attacks and faces the target, one frame at a time.
    /// </summary>
    private IEnumerable<FightYieldResult> FightHumanMelee()
    {
        while (true)
        {
            if (Vector3.Distance(human.GetPosition(), InteractionTarget.GetWorldPosition()) > 1.6f)
            {
                SetIsAttackingAnimationParameters(false);

                foreach (YieldResult yr in Walk(InteractionTarget, 0.1f))
                    yield return new FightYieldResult(yr, false);

                yield return new FightYieldResult(YieldResult.WaitFrame, false);
            }

            else
            {
                SetIsAttackingAnimationParameters(true);
                TurnToTarget();

                yield return new FightYieldResult(YieldResult.WaitFrame, true);
            }
        }
    }

    /// <summary>
    /// With any action equipment the weapon attack animation plays, otherwise the unarmed one.
    /// Turning attacking off clears both.
    /// </summary>
    private void SetIsAttackingAnimationParameters(bool isAttacking)
    {
        if (isAttacking)
        {
            if (human.equipmentSet.GetActionEquipmentDescription() != null)
                human.SetAnimationParameter("isAttackingWeapon", true);
            else
                human.SetAnimationParameter("isAttacking", true);
        }
        else
        {
            human.SetAnimationParameter("isAttacking", false);
            human.SetAnimationParameter("isAttackingWeapon", false);
        }
    }

    /// <summary>
    /// Walks to within 1.5 units of the interactable of whatever controls the target's position,
    /// faces the interaction transform, and reports one attack frame.
    /// </summary>
    private IEnumerable<FightYieldResult> FightTowerMelee()
    {
        var positionController = InteractionTarget.GetPrimaryHolder<HumanAI>().GetPositionController();

        foreach (YieldResult yr in Walk(positionController.GetInteractableHolder().GetInteractable(), 1.5f))
            yield return new FightYieldResult(yr, false);

        TurnToTransform();

        SetIsAttackingAnimationParameters(true);

        yield return new FightYieldResult(YieldResult.WaitFrame, true);
    }

    /// <summary>
    /// Without line of sight, the colonist searches for a firing spot and walks there. It then
    /// draws the bow in 2-second bursts, facing the target and reporting an attack on every frame.
    /// </summary>
    private IEnumerable<FightYieldResult> FightRanged()
    {
        while (true)
        {
            if (!HasLineOfSight(human.GetHeadPosition(), InteractionTarget.GetPrimaryHolder<HumanAI>().GetHeadPosition(), human))
            {
                human.SetAnimationParameter("isAttackingBow", false);

                // A colonist whose own position is controlled cannot move to a better spot, so
                // losing sight of the target fails the task.
                if (human.IsPositionControlled())
                {
                    human.Log("Can't attack ranged because I am positionControlled and target is out of line of sight");
                    yield return new FightYieldResult(YieldResult.Failed, false);
                }

                Vector3 position = Vector3.zero;
                bool foundLOS = false;
                foreach (Pair<YieldResult, Vector3> yr in FindLineOfSightPosition(InteractionTarget.GetPrimaryHolder<HumanAI>().GetHeadPosition(), human))
                {
                    position = yr.second;

                    if (yr.first == YieldResult.Completed)
                    {
                        foundLOS = true;
                        break;
                    }

                    yield return new FightYieldResult(yr.first, false);
                }

                if (foundLOS)
                {
                    WorldTarget target = new WorldTarget(position);
                    foreach (YieldResult yr in Walk(target, 0.2f))
                        yield return new FightYieldResult(yr, false);
                }

                else
                {
                    human.Log("Can't attack ranged because I couldn't find a line of sight");
                    yield return new FightYieldResult(YieldResult.Failed, false);
                }
            }

            human.SetAnimationParameter("isAttackingBow", true);

            foreach (YieldResult yr in Wait(2f))
            {
                TurnToTarget();
                yield return new FightYieldResult(YieldResult.WaitFrame, true);
            }
        }
    }

    private IEnumerable<YieldResult> Destroy()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 0.3f))
            yield return yr;

        TurnToTransform();

        while (true)
        {
            TurnToTarget();
            human.SetAnimationParameter("isAttacking", true);

            yield return Interact();

            foreach (YieldResult yr in Wait(1f))
                yield return yr;
        }
    }

    /// <summary>
    /// Samples four rings around the target at radii 0, 6, 12 and 18 units. Each ring has 45 angles
    /// in 8-degree steps and is rotated 2 degrees further than the ring before. A candidate needs
    /// line of sight to the target and a navmesh point within 2.5 units, and is stored at height 0.
    /// </summary>
    private IEnumerable<Pair<YieldResult, Vector3>> FindLineOfSightPosition(Vector3 targetPos, HumanAI shooter)
    {
        List<Vector3> possiblePositions = new List<Vector3>();
        const float range = 6f;

        for (int o = 0; o < 4; o += 1)
        {
            Vector3 startPosToCheck = new Vector3(o * range, 0f, 0f);
            for (int i = 0; i < 360; i += 8)
            {
                Vector3 posToCheck = targetPos + Quaternion.AngleAxis(i + o * 2, Vector3.up) * startPosToCheck;
                if (HasLineOfSight(posToCheck, targetPos, shooter))
                {
                    NavMeshHit hit;
                    NavMesh.SamplePosition(posToCheck, out hit, 2.5f, 268435455);
                    if (hit.distance <= 2.5f)
                    {
                        posToCheck.y = 0f;
                        possiblePositions.Add(posToCheck);
                    }
                }
            }
        }

        // With no candidates, one Failed pair is yielded. FightRanged forwards it, which ends the
        // task.
        if (possiblePositions.Count == 0)
        {
            yield return new Pair<YieldResult, Vector3>(YieldResult.Failed, Vector3.zero);
            yield break;
        }

        Vector3 tempDest = possiblePositions[0];

        // The agent must be enabled before path planning. Its waiting frames are forwarded as
        // WaitFrame pairs.
        foreach (YieldResult yr in EnableNavMeshAgent())
            yield return new Pair<YieldResult, Vector3>(YieldResult.WaitFrame, Vector3.zero);

        // Candidates are tried nearest to the shooter first. Completed carries the first reachable
        // one. Otherwise a single WaitFrame pair ends the sequence, and FightRanged treats that as
        // no spot found.
        bool reachableLOS = GetReachablePosition(possiblePositions
            .OrderBy(x => Vector3.SqrMagnitude(x - shooter.GetPosition()))
            .Select(x => new TransformStruct(x, Quaternion.identity)),
            Vector3.zero, out tempDest);

        yield return new Pair<YieldResult, Vector3>(reachableLOS ? YieldResult.Completed : YieldResult.WaitFrame, tempDest);
    }

    /// <summary>
    /// Each collider on the segment is traced up through its parents to a HumanMonoBehaviour. A hit
    /// on anything that is not a human, or on a human other than the target or the shooter, blocks
    /// the line. No hits means a clear line.
    /// </summary>
    private bool HasLineOfSight(Vector3 start, Vector3 end, HumanAI shooter)
    {
        Vector3 dir = end - start;
        var hits = Physics.RaycastAll(start, dir, dir.magnitude);

        foreach (var hit in hits)
        {
            GameObject hitObj = hit.collider.gameObject;
            while (hitObj.transform.parent != null && hitObj.GetComponent<HumanMonoBehaviour>() == null)
                hitObj = hitObj.transform.parent.gameObject;

            if (hitObj == null || hitObj.GetComponent<HumanMonoBehaviour>() == null)
                return false;

            HumanAI hitHuman = hitObj.GetComponent<HumanMonoBehaviour>().human;

            if (hitHuman != InteractionTarget.GetPrimaryHolder<HumanAI>() && hitHuman != shooter)
                return false;
        }

        return true;
    }

    /// <summary>
    /// A locked-up colonist allowed to sit where it is skips the walk and keeps its current
    /// position control. Sitting lasts 40 seconds.
    /// </summary>
    private IEnumerable<YieldResult> Sit()
    {
        if (!(human.IsLockedUp() && Interactable.CanDoWhileLockedUp(Interaction, InteractionTarget, human)))
            foreach (YieldResult yr in Walk(InteractionTarget, 0.3f))
                yield return yr;

        // Lock interaction
        yield return LockInteraction();

        if (!human.IsLockedUp())
            human.SetIsPositionControlledBy(human, false);
        human.SetAnimationParameter("isSitting", true);

        if (InteractionTarget is FurnitureInteractable && InteractionTarget.GetPrimaryHolder<Furniture>().GetModule<SitModule>() != null)
        {
            SitModule module = InteractionTarget.GetPrimaryHolder<Furniture>().GetModule<SitModule>();
            human.SetPosition(module.sitPoint.transform.position);
            human.SetRotation(module.sitPoint.transform.rotation);
        }

        human.onInteractionStarted.Invoke();

        foreach (YieldResult yr in Wait(40f))
            yield return yr;

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// The colonist sleeps where it stands when it is unconscious-sleeping, cannot walk, or is
    /// within 3 units of the target (squared distance 9). SleepOnGround never walks.
    /// </summary>
    private IEnumerable<YieldResult> Sleep()
    {
        bool sleepOnSpot = human.IsUnconsciousSleeping() || !human.CanWalk() || Vector3.SqrMagnitude(InteractionTarget.GetWorldPosition() - human.GetPosition()) < 9f;

        if (Interaction != global::Interaction.SleepOnGround && !sleepOnSpot)
            foreach (YieldResult yr in Walk(InteractionTarget, 0.3f))
                yield return yr;

        // Lock interaction
        yield return LockInteraction();

        human.asleep = true;
        human.SetAnimationParameter("isSleeping", true);
        if (human.IsUnconsciousSleeping())
            human.avatarObject.GetComponent<Animator>().CrossFade("Sleep", 0);

        Furniture bed = InteractionTarget.GetPrimaryHolder<Furniture>();

        if (bed != null && bed.GetModule<PositionControlModule>() != null)
            bed.GetModule<PositionControlModule>().SetOccupant(human);

        if (bed != null && bed.GetModule<SleepModule>() != null)
            yield return Interact();

        // Energy gain per second is 0.006 on the ground and 0.008 otherwise, times the sleep trait
        // factor. At factor 1 in a bed, going from 0 to 0.99 energy takes about 124 seconds.
        float sleepPerSec = (Interaction == global::Interaction.SleepOnGround) ? 0.006f : 0.008f;
        sleepPerSec *= human.traitSet.GetSleepFactor();
        float timeSlept = 0f;

        // Half of all sleeps have a dream. Weights for a mood of 30 are GoodDream 2, BadDream 1,
        // Nightmare 0.25. For a mood of 50 they are 1, 1.5 and 0.75. A mood between 35 and 40 gets
        // both bonuses: 2, 1.5 and 0.75.
        bool hasDream = UnityEngine.Random.Range(0f, 1f) < 0.5f;
        Thought.Type dreamType = Thought.Type.None;
        if (hasDream)
        {
            float nightmareBonus = human.thoughtSet.GetMood(human) < 40 ? 1f : 0f;
            float badDreamBonus = human.thoughtSet.GetMood(human) > 35 ? 0.5f : 0f;
            dreamType = Helper.ShuffleWithProbability(new List<Pair<Thought.Type, float>> {
                new Pair<Thought.Type, float>(Thought.Type.GoodDream, 1f + nightmareBonus),
                new Pair<Thought.Type, float>(Thought.Type.BadDream, 1f + badDreamBonus),
                new Pair<Thought.Type, float>(Thought.Type.Nightmare, 0.25f + badDreamBonus)}).First();
        }


        // Sleep goes on until energy reaches 0.99, and for SleepUntilHealthy until full health,
        // and in every case while unconscious. The ground thought arrives after 10 seconds and the
        // dream thought after 50.
        while ((human.energy < 0.99 || (Interaction == global::Interaction.SleepUntilHealthy && !human.IsFullyHealthy()) || !human.conscious))
        {
            human.AddAttribute(HumanAttribute.Energy, sleepPerSec * Time.deltaTime);
            timeSlept += Time.deltaTime;

            if (timeSlept > 10f && Interaction == global::Interaction.SleepOnGround && !human.thoughtSet.HasThought(Thought.Type.SleptOnGround))
                human.thoughtSet.AddThought(new TimedThought(Thought.Type.SleptOnGround, human), human);
            if (timeSlept > 50f && hasDream && !human.thoughtSet.HasThought(dreamType))
                human.thoughtSet.AddThought(new TimedThought(dreamType, human), human);

            yield return YieldResult.WaitFrame;
        }

        // WellRested needs more than 20 seconds of sleep somewhere other than the ground.
        if (Interaction != global::Interaction.SleepOnGround && timeSlept > 20f)
            human.thoughtSet.AddThought(new TimedThought(Thought.Type.WellRested, human), human);

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Gains 0.001 energy per second for at most 60 seconds, so a full session adds about 0.06
    /// energy.
    /// </summary>
    private IEnumerable<YieldResult> Relax()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 1.2f))
            yield return yr;

        human.SetIsPositionControlledBy(human, false);
        human.SetAnimationParameter("isRelaxing", true);

        float timeRelaxed = 0f;
        float energyPerSec = 0.001f;

        human.onInteractionStarted.Invoke();

        while (human.energy < 0.99 && timeRelaxed < 60f)
        {
            human.AddAttribute(HumanAttribute.Energy, energyPerSec * Time.deltaTime);
            timeRelaxed += Time.deltaTime;

            yield return YieldResult.WaitFrame;
        }

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Lasts 36 seconds. It counts as a fire only when the FireModule offers Enjoy to this
    /// colonist; only then does the colonist get the EnjoyedFire thought and control of the
    /// effects. The campfire animation plays for any furniture target.
    /// </summary>
    private IEnumerable<YieldResult> Enjoy()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 0.1f))
            yield return yr;

        TurnToTransform();

        bool isFire = false;
        Furniture furniture = InteractionTarget.GetPrimaryHolder<Furniture>();
        if (furniture != null)
        {
            if (furniture.GetModule<FireModule>() != null && furniture.GetModule<FireModule>().GetPossibleInteractions(human, InteractionInfo.issuedByAI, false).Contains(global::Interaction.Enjoy))
            {
                isFire = true;
                if (furniture.HasModule<EffectsModule>())
                    human.StartControllingEffect(furniture.GetModule<EffectsModule>());
            }

            human.SetAnimationParameter("isInteractingCampfire", true);
        }

        float timeEnjoyed = 0f;

        human.onInteractionStarted.Invoke();

        while (timeEnjoyed < 36f)
        {
            timeEnjoyed += Time.deltaTime;
            yield return YieldResult.WaitFrame;
        }

        if (isFire)
            human.thoughtSet.AddThought(new TimedThought(Thought.Type.EnjoyedFire, human), human);

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Drums for 60 seconds measured with Time.deltaTime, then clears the animation.
    /// </summary>
    private IEnumerable<YieldResult> Drum()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 0.1f))
            yield return yr;

        TurnToTransform();

        human.SetAnimationParameter("isDrumming", true);

        float time = 0f;

        human.onInteractionStarted.Invoke();

        while (time < 60f)
        {
            time += Time.deltaTime;
            yield return YieldResult.WaitFrame;
        }

        human.SetAnimationParameter("isDrumming", false);

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Colonists play a refusal animation and show a thought bubble with the interaction icon for
    /// 15 seconds, turning slowly toward the main camera. Other factions just fail.
    /// </summary>
    private IEnumerable<YieldResult> RefuseInteraction(Sprite icon)
    {
        if (human.faction.GetFactionType() != FactionType.Colony)
        {
            yield return YieldResult.Failed;
            yield break;
        }

        human.SetAnimationParameter("cantDoThat", true);
        human.ShowThought(icon, Resources.Load<Sprite>("Sprites/pathBlocked"));

        foreach (YieldResult yr in Wait(15f))
        {
            SlowTurnTo(Camera.main.transform.position);
            yield return yr;
        }

        human.SetAnimationParameter("cantDoThat", false);
        human.ShowThought(null, null);

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// The partner is given a Hug task aimed back at this colonist. If the partner is already
    /// hugging someone else, an AI-issued hug fails and a player-issued one replaces the partner's
    /// task. An AI-issued hug also needs the partner's talkative score to be at least 0.2.
    /// </summary>
    private IEnumerable<YieldResult> Hug()
    {
        HumanAI partner = InteractionTarget.GetPrimaryHolder<HumanAI>();

        // Inform partner
        if (partner.GetCurrentInteraction() == global::Interaction.Hug)
        {
            if (partner.GetCurrentInteractionInfo().interactable != human.GetInteractable())
            {
                if (InteractionInfo.issuedByAI)
                    yield return YieldResult.Failed;

                else
                    partner.SetCurrentTask(new InteractionInfo(global::Interaction.Hug, human.GetInteractable(), null, true, InteractionInfo.priority, false, false, false), false);
            }
        }
        else
        {
            if (InteractionInfo.issuedByAI && partner.GetTalkativeScore(human) < 0.2f)
                yield return YieldResult.Failed;

            partner.SetCurrentTask(new InteractionInfo(global::Interaction.Hug, human.GetInteractable(), null, true, InteractionInfo.priority, false, false, false), false);
        }

        foreach (YieldResult yr in Walk(InteractionTarget, 0.4f))
            yield return yr;

        if (!IsPartnerDoingPartnerInteraction(partner, global::Interaction.Hug))
            yield return YieldResult.Failed;

        if (!FigureOutWhoLeadsInteraction(partner))
            yield return YieldResult.Failed;

        // Waits up to 10 seconds for the partner to return to its default animation state. If it
        // does not, or if the partner is helpless, the hug fails.
        bool partnerReadyToHug = false;
        foreach (YieldResult yr in Wait(10f))
        {
            partnerReadyToHug = partner.InDefaultAnimationState();
            if (partnerReadyToHug)
                break;

            yield return yr;
        }

        if (!partnerReadyToHug || partner.IsHelpless())
            yield return YieldResult.Failed;

        human.SetAnimationParameter("isHugging", true);
        float hugStartTime = Time.time;

        // The leader takes position control of the partner, then pulls it over 0.4 seconds to a
        // point 1.35 units from the leader along the line between them. Lerp clamps progress above
        // 1.
        if (human.isLeadingPartnerInteraction && !partner.SetIsPositionControlledBy(human, false))
            yield return YieldResult.Failed;

        const float HUG_MOVEMENT = 1.35f;

        Vector3 partnerStartPos = partner.GetPosition();
        Vector3 deltaPos = partnerStartPos - human.GetPosition();
        Vector3 partnerEndPos = human.GetPosition() + deltaPos.normalized * HUG_MOVEMENT;

        // The hug lasts 4 seconds and completes early if the partner stops hugging this colonist.
        foreach (YieldResult yr in Wait(4f))
        {
            TurnToTarget();

            if (!IsPartnerDoingPartnerInteraction(partner, global::Interaction.Hug))
                yield return YieldResult.Completed;

            if (human.isLeadingPartnerInteraction)
            {
                const float HUG_TIMER = 0.4f;
                float progress = (Time.time - hugStartTime) / HUG_TIMER;
                partner.SetPosition(Vector3.Lerp(partnerStartPos, partnerEndPos, progress));
            }
            yield return yr;
        }

        // Afterwards the partner is moved back to its start position over 0.4 seconds, inside a
        // 1-second wait.
        human.SetAnimationParameter("isHugging", false);
        float hugEndTime = Time.time;
        partnerEndPos = partner.GetPosition();
        foreach (YieldResult yr in Wait(1f))
        {
            const float HUG_TIMER = 0.4f;
            float progress = (Time.time - hugEndTime) / HUG_TIMER;
            partner.SetPosition(Vector3.Lerp(partnerEndPos, partnerStartPos, progress));
            yield return yr;
        }

        human.thoughtSet.AddThought(new TimedThought(Thought.Type.Hugged, human), human);

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Dances for 20 seconds, facing the nearest other partying human within 3 units. Party
    /// enjoyment is triggered once, after 10 seconds.
    /// </summary>
    private IEnumerable<YieldResult> Dance()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 0.6f))
            yield return yr;

        human.SetIsPositionControlledBy(human, false);
        human.SetAnimationParameter("isDancing", true);

        float danceStartTime = Time.time;
        bool partyEnjoyTriggered = false;

        foreach (YieldResult yr in Wait(20f))
        {
            HumanAI otherPartyMember = human.humanManager.GetHumans().Where(y => y.IsPartying() && y != human).MinBy(y => Vector3.SqrMagnitude(y.GetPosition() - human.GetPosition()));
            if (otherPartyMember != null && Vector3.SqrMagnitude(otherPartyMember.GetPosition() - human.GetPosition()) < 3f * 3f)
                TurnTo(otherPartyMember.GetPosition());

            if (Time.time - danceStartTime > 10f && !partyEnjoyTriggered)
            {
                human.EnjoyParty();
                partyEnjoyTriggered = true;
            }

            yield return yr;
        }

        yield return YieldResult.Completed;
    }

    private IEnumerable<YieldResult> Cheer()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 0.2f))
            yield return yr;

        human.SetIsPositionControlledBy(human, false);
        human.SetAnimationParameter("isCheering", true);

        foreach (YieldResult yr in Wait(40f))
            yield return yr;

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// After the walk, the furniture's PositionControlModule records the colonist as occupant, and
    /// the routine ends without yielding a further result.
    /// </summary>
    private IEnumerable<YieldResult> GuardTower()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 1.2f))
            yield return yr;

        InteractionTarget.GetPrimaryHolder<Furniture>().GetModule<PositionControlModule>().SetOccupant(human);
        yield break;
    }

    /// <summary>
    /// Six seconds of work animation, then a single Interact.
    /// </summary>
    private IEnumerable<YieldResult> Remove()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 0.9f))
            yield return yr;

        TurnToTransform();
        human.SetAnimationParameter("isWorking", true);

        foreach (YieldResult yr in Wait(6f))
            yield return yr;

        yield return Interact();
        yield return YieldResult.Completed;
    }

    /// <summary>
    /// Uses the same partner handshake, walk and leader choice as Hug, but for Talk.
    /// </summary>
    private IEnumerable<YieldResult> Talk()
    {
        HumanAI partner = InteractionTarget.GetPrimaryHolder<HumanAI>();

        // Inform partner
        if (partner.GetCurrentInteraction() == global::Interaction.Talk)
        {
            if (partner.GetCurrentInteractionInfo().interactable != human.GetInteractable())
            {
                if (InteractionInfo.issuedByAI)
                    yield return YieldResult.Failed;

                else
                    partner.SetCurrentTask(new InteractionInfo(global::Interaction.Talk, human.GetInteractable(), null, true, InteractionInfo.priority, false, false, false), false);
            }
        }
        else
        {
            if (InteractionInfo.issuedByAI && partner.GetTalkativeScore(human) < 0.2f)
                yield return YieldResult.Failed;

            partner.SetCurrentTask(new InteractionInfo(global::Interaction.Talk, human.GetInteractable(), null, true, InteractionInfo.priority, false, false, false), false);
        }

        foreach (YieldResult yr in Walk(InteractionTarget, 0.4f))
            yield return yr;

        if (!IsPartnerDoingPartnerInteraction(partner, global::Interaction.Talk))
            yield return YieldResult.Failed;

        if (!FigureOutWhoLeadsInteraction(partner))
            yield return YieldResult.Failed;

        UpdateTalkingAnimations();
        // The leader hands over the lead after a random 5 to 14 seconds, since the integer
        // Random.Range excludes 15.
        float nextSwitchTime = UnityEngine.Random.Range(5, 15);
        float talkStartTime = Time.time;
        float lastObjectInWayCheckTime = Time.time;

        human.onInteractionStarted.Invoke();
        // The tone is drawn once with a 30% chance of bad, so every 30-second thought in this
        // conversation has the same tone.
        bool isBadConversation = UnityEngine.Random.Range(0f, 1f) < 0.3f;

        foreach (YieldResult yr in Wait(50f))
        {
            TurnToTarget();

            if (Time.time - talkStartTime > 30f)
            {
                human.thoughtSet.AddThought(new TimedThought(isBadConversation ? Thought.Type.BadConversation : Thought.Type.PleasantConversation, partner), human);
                talkStartTime = Time.time;
                human.EnjoyParty();
            }

            if (!IsPartnerDoingPartnerInteraction(partner, global::Interaction.Talk))
                yield return YieldResult.Completed;

            if (human.isLeadingPartnerInteraction && Time.time - human.leadingTime > nextSwitchTime)
            {
                if (!SwitchInteractionLead(partner))
                    yield return YieldResult.Failed;
                nextSwitchTime = UnityEngine.Random.Range(5, 15);
            }

            // Every 3 seconds the colonist checks for an obstacle between the two heads. Finding
            // one fails the talk.
            if (Time.time - lastObjectInWayCheckTime > 3f)
            {
                lastObjectInWayCheckTime = Time.time;
                if (Helper.IsAnythingInWayOfInteraction(human.GetRagdoll().GetHeadPosition(), partner.GetRagdoll().GetHeadPosition(), human.GetGameObject(), partner.GetGameObject()))
                {
                    human.Log("I was talking but now there is something in the way");
                    yield return YieldResult.Failed;
                }
            }

            UpdateTalkingAnimations();

            yield return yr;
        }

        yield return YieldResult.Completed;
    }

    private void UpdateTalkingAnimations()
    {
        if (human.isLeadingPartnerInteraction)
        {
            human.SetAnimationParameter("isListening", false);
            human.SetAnimationParameter("isTalking", true);
        }

        else
        {
            human.SetAnimationParameter("isListening", true);
            human.SetAnimationParameter("isTalking", false);
        }
    }

    /// <summary>
    /// True only while the partner is conscious and its current task is this interaction aimed at
    /// this colonist.
    /// </summary>
    private bool IsPartnerDoingPartnerInteraction(HumanAI partner, Interaction interaction)
    {
        return partner.conscious &&
            partner.GetCurrentInteraction() == interaction &&
            partner.GetCurrentInteractionInfo().interactable == human.GetInteractable();
    }

    /// <summary>
    /// When neither or both lead, this colonist becomes leader and the partner becomes follower.
    /// When exactly one already leads, roles stay as they are. If either setter refuses, the result
    /// is false.
    /// </summary>
    private bool FigureOutWhoLeadsInteraction(HumanAI partner)
    {
        if (!partner.isLeadingPartnerInteraction && !human.isLeadingPartnerInteraction ||
            (partner.isLeadingPartnerInteraction && human.isLeadingPartnerInteraction))
        {
            if (!partner.SetIsLeadingPartnerInteraction(false, human))
                return false;

            if (!human.SetIsLeadingPartnerInteraction(true, partner))
                return false;

            return true;
        }

        return true;
    }

    /// <summary>
    /// Swaps the roles, setting the partner first. Either setter refusing returns false.
    /// </summary>
    private bool SwitchInteractionLead(HumanAI partner)
    {
        bool humanIsLeading = human.isLeadingPartnerInteraction;

        if (!partner.SetIsLeadingPartnerInteraction(humanIsLeading, human))
            return false;

        if (!human.SetIsLeadingPartnerInteraction(!humanIsLeading, partner))
            return false;

        return true;
    }

    /// <summary>
    /// Returns Continue on success, so Handle moves straight on in the same frame. Failed ends the
    /// task.
    /// </summary>
    private YieldResult Interact()
    {
        if (InteractionTarget.Interact(Interaction, human, InteractionInfo.issuedByAI))
            return YieldResult.Continue;
        else
            return YieldResult.Failed;
    }

    private YieldResult Interact(HumanAI targetHuman)
    {
        if (targetHuman.GetInteractable().Interact(Interaction, human, InteractionInfo.issuedByAI))
            return YieldResult.Continue;
        else
            return YieldResult.Failed;
    }

    private YieldResult ObjectInteract(Interactable objectToInteractWith)
    {
        if (objectToInteractWith.ObjectInteract(Interaction, human, InteractionInfo.issuedByAI, InteractionTarget))
            return YieldResult.Continue;
        else
            return YieldResult.Failed;
    }

    /// <summary>
    /// A lock ID of 0 means unlocked. Fails when another ID holds the lock, unless the target is
    /// this colonist's own interactable. Otherwise claims the lock with this colonist's ID.
    /// </summary>
    private YieldResult LockInteraction()
    {
        if (InteractionTarget.interactionLockID != 0 && InteractionTarget.interactionLockID != human.GetID() && InteractionTarget != human.GetInteractable())
            return YieldResult.Failed;

        InteractionTarget.SetInteractionLockID(human.GetID());
        return YieldResult.Continue;
    }

    /// <summary>
    /// Yields one WaitFrame per frame until Time.time has passed the start time plus seconds. Zero
    /// or negative seconds yield nothing.
    /// </summary>
    private IEnumerable<YieldResult> Wait(float seconds)
    {
        float time = Time.time;
        while (time + seconds > Time.time)
            yield return YieldResult.WaitFrame;

        yield break;
    }

    /// <summary>
    /// Enables the navigation agent and waits while it is being enabled. Throws if it is still
    /// disabled afterwards.
    /// </summary>
    private IEnumerable<YieldResult> EnableNavMeshAgent()
    {
        human.humanNavigation.EnableAgent(true);

        while (human.humanNavigation.IsWaitingUntilAgentEnabled())
            yield return YieldResult.WaitFrame;

        if (!human.humanNavigation.IsAgentEnabled())
            throw new Exception("Failed to enable agent");
    }

    private IEnumerable<YieldResult> GoHere()
    {
        foreach (YieldResult yr in Walk(InteractionTarget, 0.7f))
            yield return yr;

        yield return YieldResult.Completed;
    }

    /// <summary>
    /// When the walk fails, colonists first play the 15-second refusal. The Failed that follows
    /// then ends the task.
    /// </summary>
    private IEnumerable<YieldResult> Walk(Interactable target, float distance, Vector3 offset = new Vector3())
    {
        foreach (YieldResult yr in WalkImpl(target, distance, offset))
        {
            if (yr == YieldResult.Failed)
            {
                Sprite sprite = InteractionTarget.GetInteractionIcon(Interaction);
                foreach (YieldResult yrr in RefuseInteraction(sprite))
                    yield return yrr;

                yield return YieldResult.Failed;
            }
            else
                yield return yr;
        }
    }

    /// <summary>
    /// Enables the agent first, then aims for the nearest valid interaction transform, with the
    /// offset rotated into that transform's frame.
    /// </summary>
    private IEnumerable<YieldResult> WalkImpl(Interactable target, float distance, Vector3 offset = new Vector3())
    {
        foreach (YieldResult yr in EnableNavMeshAgent())
            yield return yr;

        bool constructOrDestroyInteraction = Interaction == global::Interaction.Destroy || Interaction == global::Interaction.Construct;
        List<TransformStruct> validInteractionPositions = target.GetValidInteractionTransforms(human.GetGameObject(), constructOrDestroyInteraction);
        if (validInteractionPositions.Count() == 0)
        {
            human.humanNavigation.CouldntReachInteractable(target.GetGameRepresentationID());
            human.Log("Can't walk to target because no validInteractionPositions exist (start walk)");
            yield return YieldResult.Failed;
        }
        // Sorted by distance to the colonist, then one frame passes before the target is checked
        // and the reachability search runs.
        List<TransformStruct> sorted = validInteractionPositions.OrderBy(x => Vector3.Distance(x.position, human.GetPosition())).ToList();
        yield return YieldResult.WaitFrame;

        Vector3 lastDestination = sorted[0].position + sorted[0].rotation * offset;

        if (target == null || !target.IsValid())
            yield return YieldResult.Failed;

        Vector3 lastTargetPosition = target.GetWorldPosition();

        // Replaces the destination with the first candidate that has a complete navmesh path.
        if (!GetReachablePosition(sorted, offset, out lastDestination))
        {
            human.humanNavigation.CouldntReachInteractable(target.GetGameRepresentationID());
            human.Log("Can't walk to target because no interaction position is reachable (start target)");
            yield return YieldResult.Failed;
        }

        human.Log("Seems like I can walk");

        human.humanNavigation.SetDestination(lastDestination);
        float lastDestUpdateTime = Time.time;

        bool targetIsHuman = target.GetPrimaryHolder<HumanAI>() != null;

        // Arrival is tested on squared values: a distance of 0.3 means a squared gap of at most
        // 0.09.
        while (Vector3.SqrMagnitude(human.GetPosition() - lastDestination) > distance * distance)
        {
            // The agent is re-enabled and re-routed only on frames longer than 0.01 seconds, and
            // only when it is disabled while nothing controls the position, or when its path is
            // invalid.
            if (Time.deltaTime > 0.01)
            {
                // Check if agent is disabled
                if (!human.humanNavigation.IsAgentEnabled() && !human.IsPositionControlled() || human.humanNavigation.DoesAgentHaveInvalidPath())
                {
                    foreach (YieldResult yr in EnableNavMeshAgent())
                        yield return yr;

                    human.humanNavigation.SetDestination(lastDestination);
                }
            }

            // Within 6 units (36 squared) of a human target, avoidance is turned off.
            if (targetIsHuman && Vector3.SqrMagnitude(human.GetPosition() - lastDestination) < 36f)
                human.humanNavigation.DisableAvoidance();

            if (target == null || !target.IsValid())
                yield return YieldResult.Failed;

            // While the colonist moves freely, the destination is recomputed when the target has
            // moved more than 0.3 units (0.09 squared) or 4 seconds have passed.
            if (!human.IsPositionControlled())
            {
                if (Vector3.SqrMagnitude(lastTargetPosition - target.GetWorldPosition()) > 0.09f || Time.time - lastDestUpdateTime > 4f)
                {
                    validInteractionPositions = target.GetValidInteractionTransforms(human.GetGameObject(), constructOrDestroyInteraction);
                    if (validInteractionPositions.Count == 0)
                    {
                        human.humanNavigation.CouldntReachInteractable(target.GetGameRepresentationID());
                        human.Log("Can't walk to target because no validInteractionPositions exist (during walk)");
                        yield return YieldResult.Failed;
                    }
                    sorted = validInteractionPositions.OrderBy(x => Vector3.Distance(x.position, human.GetPosition())).ToList();
                    lastDestination = sorted[0].position + sorted[0].rotation * offset;

                    if (target == null || !target.IsValid())
                        yield return YieldResult.Failed;

                    lastTargetPosition = target.GetWorldPosition();

                    foreach (YieldResult yr in EnableNavMeshAgent())
                        yield return yr;

                    if (!GetReachablePosition(sorted, offset, out lastDestination))
                    {
                        human.humanNavigation.CouldntReachInteractable(target.GetGameRepresentationID());
                        human.Log("Can't walk to target because no interaction position is reachable (during walk)");
                        yield return YieldResult.Failed;
                    }

                    human.humanNavigation.SetDestination(lastDestination);
                    lastDestUpdateTime = Time.time;
                }
            }

            Debug.DrawLine(human.GetPosition() + Vector3.up, lastDestination, Color.cyan, 0.02f);

            yield return YieldResult.WaitFrame;
        }

        // On arrival, the interaction transform closest to the colonist, with offset applied, is
        // stored in tf for later TurnToTransform calls.
        human.humanNavigation.StopAgent(true);

        tf = target.GetInteractionTransforms(constructOrDestroyInteraction).OrderBy(x => Vector3.SqrMagnitude(x.position + x.rotation * offset - human.GetPosition())).First();
        human.Log("Walking completed successfully");
    }

    /// <summary>
    /// Snaps the colonist and each candidate to the navmesh within 0.5 units. The first candidate
    /// with a complete path wins, and its snapped point is returned. With no navmesh point near the
    /// colonist it returns false at once, leaving finalPosition as the first candidate plus offset.
    /// </summary>
    private bool GetReachablePosition(IEnumerable<TransformStruct> sortedInteractionTransforms, Vector3 offset, out Vector3 finalPosition)
    {
        finalPosition = sortedInteractionTransforms.First().position + sortedInteractionTransforms.First().rotation * offset;
        var areaMask = human.humanNavigation.GetAreaMask();

        NavMeshHit samplePosHit = new NavMeshHit();
        if (!NavMesh.SamplePosition(human.GetPosition(), out samplePosHit, 0.5f, areaMask))
        {
            human.Log("Walk: human position sampling failed, obstacle enabled: " + human.humanNavigation.IsObstacleEnabled());
            return false;
        }

        foreach (var interactionTransform in sortedInteractionTransforms)
        {
            NavMeshHit samplePosHit2 = new NavMeshHit();
            if (!NavMesh.SamplePosition(interactionTransform.position + interactionTransform.rotation * offset, out samplePosHit2, 0.5f, areaMask))
            {
                human.Log("Walk: pos position sampling failed");
                continue;
            }

            NavMeshPath path = new NavMeshPath();
            if (NavMesh.CalculatePath(samplePosHit.position, samplePosHit2.position, human.humanNavigation.GetAreaMask(), path) && path.status == NavMeshPathStatus.PathComplete)
            {
                finalPosition = samplePosHit2.position;
                Debug.DrawLine(finalPosition, finalPosition + Vector3.up * 3f, Color.green, 10f);
                return true;
            }
            else
                human.Log("Path failed. Status: " + path.status + ", " + path.ToString());
        }

        human.Log("GetReachablePosition(): no path found");
        return false;
    }

    /// <summary>
    /// Searches around the current position before aborting. The new task is AI-issued, with the
    /// same interaction, restrictions and priority. If no target is found, the task just ends.
    /// </summary>
    private void Continue(float distance)
    {
        Interactable continueTarget = human.SearchForInteractableWithInteraction(Interaction, distance, InteractionInfo.restrictions);

        human.AbortInteractionAt(0, false);
        if (continueTarget != null)
            human.SetCurrentTask(new InteractionInfo(Interaction, continueTarget, InteractionInfo.restrictions, true, InteractionInfo.priority, false, false, true), false);
    }

    /// <summary>
    /// Faces the target in the horizontal plane, with the height difference removed.
    /// </summary>
    private void TurnToTarget()
    {
        Vector3 dir = InteractionTarget.GetWorldPosition() - human.GetPosition();
        dir.y = 0f;

        human.SetRotation(Quaternion.LookRotation(dir, Vector3.up));
    }

    /// <summary>
    /// Turns toward the point by at most 80 degrees per second about the vertical axis, so a
    /// 180-degree turn takes over two seconds.
    /// </summary>
    private void SlowTurnTo(Vector3 target)
    {
        float startY = human.GetRotation().eulerAngles.y;

        Vector3 dir = target - human.GetPosition();
        dir.y = 0f;
        float desiredY = Quaternion.LookRotation(dir, Vector3.up).eulerAngles.y;

        desiredY = Mathf.MoveTowardsAngle(startY, desiredY, Time.deltaTime * 80f);

        human.SetRotation(Quaternion.Euler(0f, desiredY, 0f));
    }

    private void TurnTo(Vector3 target)
    {
        Vector3 dir = target - human.GetPosition();
        dir.y = 0f;

        human.SetRotation(Quaternion.LookRotation(dir, Vector3.up));
    }

    private void TurnToTransform()
    {
        human.SetRotation(tf.rotation);
    }

    /// <summary>
    /// Both return false for any target that is not a HumanInteractable.
    /// </summary>
    private bool IsConscious(Interactable interactable)
    {
        return interactable is HumanInteractable && interactable.GetPrimaryHolder<HumanAI>().conscious;
    }

    private bool IsAlive(Interactable interactable)
    {
        return interactable is HumanInteractable && interactable.GetPrimaryHolder<HumanAI>().alive;
    }
}
