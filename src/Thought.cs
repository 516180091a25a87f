/*
 * Defines a colonist thought: a typed mood modifier with a stack count, an optional target
 * colonist, and title and description text cached from localization. Repeats merge through
 * AddThought, Update checks the thought's condition again and zeroes the stack when it no longer
 * holds, and ShouldBeRemoved then reports it as finished. GetMoodImpact scales a per-type base
 * value by the stack. Loading takes two steps: Serializable.GetThought rebuilds the object, then
 * InitReferencesFromSerializable resolves the target id and refreshes the cached text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Thought
{
    // EXCLUSIVE GROUP
    // Only one thought from a group can be active at once
    public static readonly List<HashSet<Thought.Type>> exclusiveThoughtTypes = new List<HashSet<Thought.Type>>()
    {
        new HashSet<Thought.Type>()
        {
			// These nine meal-related types form one group.
			Thought.Type.AteGoodMeal, Thought.Type.AteGreatMeal, Thought.Type.AteVarietyOfGoodFood,
            Thought.Type.DietLacksVarietyOfGoodFood, Thought.Type.AteRawFoodHasHigherExpectations,
            Thought.Type.AteRawFoodHasMuchHigherExpectations, Thought.Type.AteSimpleMealHasHigherExpectations,
            Thought.Type.AteSimpleMealHasMuchHigherExpectations, Thought.Type.AteFavoriteMeal
        },
    };

    /// <summary>
    /// Returns true only when both types sit in the same group, so two identical grouped types also
    /// count as exclusive, while any type outside every group is exclusive with nothing.
    /// </summary>
    public static bool AreThoughtsExclusive(Thought.Type type1, Thought.Type type2)
    {
        foreach (HashSet<Thought.Type> group in Thought.exclusiveThoughtTypes)
        {
            if (group.Contains(type1) && group.Contains(type2))
            {
                return true;
            }
        }

        return false;
    }

    public static bool AreThoughtsExclusive(Thought thought1, Thought thought2)
    {
        return AreThoughtsExclusive(thought1.type, thought2.type);
    }

    public Thought.Type type { get; private set; }
    public HumanAI thoughtTarget;

    /// <summary>
    /// Number of merged instances of this thought; zero or below marks it for removal, and
    /// subclasses reset it to zero to end the thought early.
    /// </summary>
    protected int stack;
    protected string titleCached;
    protected string descriptionCached;

    public Thought(Thought.Type type, HumanAI thoughtTarget)
    {
        this.type = type;
        this.stack = 1;
        this.thoughtTarget = thoughtTarget;

        UpdateCached();
    }

    /// <summary>
    /// The target is not restored here; it stays null until InitReferencesFromSerializable runs, so
    /// this first UpdateCached yields text without name substitution.
    /// </summary>
    public Thought(Serializable serial)
    {
        type = serial.type;
        stack = serial.stack;

        UpdateCached();
    }

    protected virtual void UpdateCached()
    {
        // The type's enum name forms the localization key, so renaming a Type member changes which
        // text is looked up.
        titleCached = Localization.GetText("thoughtTitle_" + type.ToString());
        descriptionCached = "\"" + Localization.GetText("thoughtDesc_" + type.ToString()) + "\"";

        if (thoughtTarget != null)
        {
            var defs = new Pair<string, string>[]
            {
                new Pair<string, string>("firstName", thoughtTarget.firstName),
                new Pair<string, string>("fullName", thoughtTarget.GetFullName())
            };
            // Fills the firstName and fullName placeholders with the target's names, passing the
            // target's gender as well.
            titleCached = Helper.SubstituteText(titleCached, defs, thoughtTarget.gender);
            descriptionCached = Helper.SubstituteText(descriptionCached, defs, thoughtTarget.gender);
        }
    }

    public string GetTitle()
    {
        return titleCached;
    }

    public string GetDescription()
    {
        return descriptionCached;
    }

    public int GetMoodImpact(HumanAI human)
    {
        Thought.Type type = this.type;
        // These three types scale linearly with the stack; e.g. DebugBad at stack 3 gives -30.
        if (type == Type.DebugGood || type == Type.DebugBad || type == Type.WishDenied)
        {
            return Mathf.RoundToInt(GetBaseMoodImpact(human) * stack);
        }
        else
        {
            // All other types grow with diminishing returns toward double the base: the factor is
            // 1 at stack 1, 1.5 at stack 2 and 1.75 at stack 3, and 0 at stack 0. MinorPain at
            // stack 3 gives -15 × 1.75 = -26.25, which rounds to -26.
            return Mathf.RoundToInt(GetBaseMoodImpact(human) * (2 - Mathf.Pow(0.5f, stack - 1)));
        }
    }

    private int GetBaseMoodImpact(HumanAI human)
    {
        switch (type)
        {
            case Type.DebugGood:
                return 10;
            case Type.DebugBad:
                return -10;
            case Type.NewColony:
                return 7;

            case Type.MinorPain:
                return -15;
            case Type.MediumPain:
                return -20;
            case Type.ExtremePain:
                return -25;

            case Type.Hungry:
                // This is the only case that reads the human argument: the Overeater trait doubles
                // the hunger penalty.
                return human.traitSet.HasTrait(TraitType.Overeater) ? -20 : -10;
            case Type.Exhausted:
                return -20;
            case Type.WellRested:
                return 4;
            case Type.SleptOnGround:
                return -10;

            case Type.ColonistDied:
                return -20;

            case Type.FightWon:
                return 10;
            case Type.FightLost:
                return -10;
            case Type.ColonistKilled:
                return -15;
            case Type.LookingForwardToNewDay:
                return 15;
            case Type.BlewOffSteam:
                return 25;
            case Type.InspirationOver:
                return -15;
            case Type.MyFurnitureDestroyed:
                return -5;
            case Type.YeahKilledSomeone:
                return 15;

            case Type.Optimist:
                return 7;
            case Type.Pessimist:
                return -7;

            case Type.PleasantConversation:
                return 5;
            case Type.BadConversation:
                return -5;

            case Type.GoodDream:
                return 5;
            case Type.BadDream:
                return -7;
            case Type.Nightmare:
                return -15;

            case Type.AteFavoriteMeal:
                return 10;
            case Type.AteGoodMeal:
                return 5;
            case Type.AteGreatMeal:
                return 10;
            case Type.AteVarietyOfGoodFood:
                return 5;
            case Type.AteRawFoodHasHigherExpectations:
                return -5;
            case Type.AteRawFoodHasMuchHigherExpectations:
                return -10;
            case Type.AteSimpleMealHasHigherExpectations:
                return -5;
            case Type.AteSimpleMealHasMuchHigherExpectations:
                return -10;
            case Type.DietLacksVarietyOfGoodFood:
                return -5;

            case Type.SmallFoodRations:
                return -10;
            case Type.LargeFoodRations:
                return 10;

            case Type.WishFulfilled:
                return 10;
            case Type.WishDenied:
                return -15;

            case Type.BarelySurvivedRaid:
                return 15;

            case Type.LazyDay:
                return 2;
            case Type.EnvyBedroomBeauty:
                return -10;
            case Type.MissingPossessions:
                return -15;
            case Type.LowSalary:
                return -10;
            case Type.HighSalary:
                return 10;
            case Type.MissingFloor:
                return -5;
            case Type.UnpreparedForWinter:
                return -3;

            case Type.EnjoyingParty:
                return 5;
            case Type.HadFunAtParty:
                return 8;

            case Type.DrankBeer:
                return 5;
            case Type.EnjoyedFire:
                return 3;
            case Type.Hugged:
                return 3;

            // Any type without a case here, such as None, has no mood effect.
            default:
            {
                return 0;
            }
        }
    }

    public virtual bool AddThought(Thought thought)
    {
        if (type == thought.type)
        {
            // A repeated MissingPossessions is absorbed without raising the stack, but still
            // reports a merge.
            if (type == Type.MissingPossessions)
            {
                return true;
            }
            else
            {
                stack++;
            }

            // True means the incoming thought was folded into this one; false means the types
            // differ and nothing changed.
            return true;
        }
        else
        {
            return false;
        }
    }

    public virtual void Update(HumanAI human)
    {
        switch (type)
        {
            case Type.MinorPain:
            case Type.MediumPain:
            case Type.ExtremePain:
                // The health ratio picks the pain level: 0.3 gives MediumPain, 0.05 gives
                // ExtremePain, and 0.5 or more gives MinorPain.
                var health = human.health / human.maxHealth;

                var newType = Type.MinorPain;
                if (health < 0.1f)
                {
                    newType = Type.ExtremePain;
                }
                else if (health < 0.5f)
                {
                    newType = Type.MediumPain;
                }

                if (newType != type)
                {
                    // The current pain thought is ended, and a new one at the right level is added
                    // to the human's thought set.
                    stack = 0;
                    human.thoughtSet.AddThought(new Thought(newType, human), human);
                }

                break;
            case Type.LazyDay:
                // The thought lasts only while some lazy reason is a LazyDayEvent.
                if (!human.lazyReasons.Any(x => x is LazyDayEvent))
                {
                    stack = 0;
                }

                break;
            case Type.Pessimist:
                if (!human.traitSet.HasTrait(TraitType.Pessimist))
                {
                    stack = 0;
                }

                break;
            case Type.Optimist:
                if (!human.traitSet.HasTrait(TraitType.Optimist))
                {
                    stack = 0;
                }

                break;
            case Type.MissingFloor:
                // Ends when there is no bedroom or every connected room has a floor.
                if (human.GetBedroom() == null || human.GetBedroom().GetConnectedRooms()
                        .All(x => x.hasFloor))
                {
                    stack = 0;
                }

                break;
            case Type.UnpreparedForWinter:
                // The && binds tighter than ||, so the thought ends outside summer and fall, or
                // once edible food exceeds the living colonist count times the per-person winter
                // amount.
                if (SeasonManager.GetCurrentSeason() != Season.Summer &&
                    SeasonManager.GetCurrentSeason() != Season.Fall ||
                    human.humanManager.colonyFaction.GetLivingHumanCount() * ThoughtSet.desiredFoodPerPersonForWinter <
                    GameState.Instance.GetResource(Resource.FoodEdible))
                {
                    stack = 0;
                }

                break;
        }
    }

    public bool ShouldBeRemoved()
    {
        return (stack <= 0);
    }

    public virtual Serializable GetSerializable()
    {
        return new Serializable(this);
    }

    public virtual void InitReferencesFromSerializable(Serializable serial, Dictionary<long, Referenceable> references)
    {
        // A positive id that is missing from the references only logs an error, and the target
        // keeps its current value.
        if (serial.thoughtTargetId > 0 && !references.ContainsKey(serial.thoughtTargetId))
        {
            ExceptionReporter.LogException("Thought Target not in save", "Thought.cs");
        }
        else
        {
            // Ids of zero or less mean no target (Serializable writes -1 for none); a reference
            // that is not a HumanAI also yields null.
            thoughtTarget = (serial.thoughtTargetId > 0) ? references[serial.thoughtTargetId] as HumanAI : null;
        }

        // Runs again now that the target is known, so the cached text gets the target's names.
        UpdateCached();
    }

#region Enums

    /// <summary>
    /// Each member name is also used in the localization keys built by UpdateCached.
    /// </summary>
    public enum Type
    {
        None, DebugGood, DebugBad, MinorPain, MediumPain, ExtremePain, NewColony, WellRested, SleptOnGround,
        ColonistDied, FightWon, FightLost, ColonistKilled, BlewOffSteam, InspirationOver,
        Optimist, Pessimist, YeahKilledSomeone, Hungry, Exhausted, PleasantConversation, BadConversation,
        SmallFoodRations, LargeFoodRations, WishFulfilled, WishDenied, GoodDream, BadDream, Nightmare,
        LookingForwardToNewDay, MyFurnitureDestroyed, BarelySurvivedRaid, LazyDay, EnvyBedroomBeauty,
        MissingPossessions, LowSalary, HighSalary, MissingFloor, UnpreparedForWinter,
        EnjoyingParty, HadFunAtParty, DrankBeer, EnjoyedFire, Hugged,
        AteFavoriteMeal, AteGoodMeal, AteGreatMeal, AteVarietyOfGoodFood,
        DietLacksVarietyOfGoodFood,
        AteRawFoodHasHigherExpectations, AteRawFoodHasMuchHigherExpectations,
        AteSimpleMealHasHigherExpectations, AteSimpleMealHasMuchHigherExpectations
    }

#endregion

#region Serialization

    [Serializable]
    public class Serializable
    {
        public Type type;
        public int stack;
        public long thoughtTargetId;

        /// <summary>
        /// Stores the target as its id, or -1 when there is none, so objects can be linked again
        /// after loading.
        /// </summary>
        public Serializable(Thought thought)
        {
            type = thought.type;
            stack = thought.stack;
            thoughtTargetId = (thought.thoughtTarget == null ? -1 : thought.thoughtTarget.GetID());
        }

        /// <summary>
        /// Virtual factory so each subclass's Serializable rebuilds an object of its own type.
        /// </summary>
        public virtual Thought GetThought()
        {
            return new Thought(this);
        }
    }
#endregion

}
