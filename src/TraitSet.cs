/*
 * Holds a colonist's traits and turns them into gameplay effects: factors for learning, sleep,
 * walking and treatment chance, whether fighting is allowed, food preferences and allergies, and
 * mood thoughts. RandomizeTraits rolls a new set against the forbiddenPairs rules through
 * TraitAllowed and adjusts a point total by each accepted trait's value. Update is meant to run
 * each frame: it keeps the Optimist and Pessimist thoughts present in the colonist's ThoughtSet
 * and runs down the Survivor cooldown that TrySurvive sets. The nested Serializable saves the
 * traits as a list and rebuilds the set with the same comparer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Compares traits by enum value and hashes by their integer value.
/// </summary>
[Serializable]
public struct TraitTypeComparer : IEqualityComparer<TraitType>
{
    public bool Equals(TraitType x, TraitType y)
    {
        return x == y;
    }

    public int GetHashCode(TraitType obj)
    {
        return (int)obj;
    }
}

/// <summary>
/// Two traits that can't be held together; TraitAllowed treats both positions the same, so the
/// order inside a pair doesn't matter.
/// </summary>
public struct TraitPair
{
    public TraitType trait1;
    public TraitType trait2;

    public TraitPair(TraitType trait1, TraitType trait2)
    {
        this.trait1 = trait1;
        this.trait2 = trait2;
    }
}

public class TraitSet
{
    /// <summary>
    /// Static, so all instances share one generator; only the Limping check draws from
    /// UnityEngine.Random instead.
    /// </summary>
    public static System.Random random = new System.Random();
    public HashSet<TraitType> traits = new HashSet<TraitType>(new TraitTypeComparer());
    /// <summary>
    /// Seconds until Survivor can save the colonist again; Update decrements it by the frame time.
    /// </summary>
    public float survivorCooldown;

    public static readonly TraitType[] changableTraits = new TraitType[]
    {
        TraitType.Optimist,
        TraitType.GoodHealth,
        TraitType.BattleHardened,
        TraitType.Survivor,
        TraitType.Smart,
        TraitType.Tireless,
        TraitType.FavoriteFoodAppleStrudel,
        TraitType.FavoriteFoodFruitSalad,
        TraitType.FavoriteFoodPumpkingStew,
        TraitType.Killer
    };

    private static readonly TraitPair[] forbiddenPairs = new TraitPair[]
    {
        new TraitPair(TraitType.Pacifist, TraitType.BattleHardened),
        new TraitPair(TraitType.Pacifist, TraitType.Killer),
        new TraitPair(TraitType.GoodHealth, TraitType.BadHealth),
        new TraitPair(TraitType.Optimist, TraitType.Pessimist),
        new TraitPair(TraitType.Insomnia, TraitType.Tireless),
        new TraitPair(TraitType.Smart, TraitType.Dumb),
        new TraitPair(TraitType.FavoriteFoodPumpkingStew, TraitType.FavoriteFoodFruitSalad),
        new TraitPair(TraitType.FavoriteFoodPumpkingStew, TraitType.FavoriteFoodAppleStrudel),
        new TraitPair(TraitType.FavoriteFoodFruitSalad, TraitType.FavoriteFoodAppleStrudel),
        new TraitPair(TraitType.AllergicToApples, TraitType.FavoriteFoodFruitSalad),
        new TraitPair(TraitType.AllergicToApples, TraitType.FavoriteFoodAppleStrudel),
        new TraitPair(TraitType.AllergicToPotatoes, TraitType.FavoriteFoodPumpkingStew),
        new TraitPair(TraitType.AllergicToPotatoes, TraitType.AllergicToTomatoes)
    };

    /// <summary>
    /// A trait is allowed when it isn't held yet and, for every pair that contains it, neither
    /// trait of the pair is held: Killer with Pacifist active fails on the Pacifist/Killer pair,
    /// while Smart with Optimist active passes because no pair links them.
    /// </summary>
    public static bool TraitAllowed(TraitType attemptedTrait, IEnumerable<TraitType> activeTraits)
    {
        return
            !activeTraits.Contains(attemptedTrait) &&
            forbiddenPairs.All(x =>
                attemptedTrait != x.trait1 && attemptedTrait != x.trait2 ||
                !activeTraits.Contains(x.trait1) && !activeTraits.Contains(x.trait2));
    }

    public static string GetTraitTitle(TraitType trait, Gender gender)
    {
        // Looks up traitTitle_<TraitName> with gender-specific text; the description key below
        // takes no gender.
        return Localization.GetText("traitTitle_" + trait.ToString(), gender);
    }

    public static string GetTraitDescription(TraitType trait)
    {
        return Localization.GetText("traitDesc_" + trait.ToString());
    }

    /// <summary>
    /// Clears the traits, then rolls 2 or 3 of them (the upper bound of Next is exclusive), for
    /// HumanType.Colonist only. Other types get no traits and the points come back unchanged. There
    /// are at most 20 draws, so fewer traits can result. Each accepted trait's points are added to
    /// the returned total.
    /// </summary>
    public int RandomizeTraits(int points, HumanType humanType)
    {
        traits.Clear();

        if (humanType != HumanType.Colonist)
        {
            return points;
        }

        int traitCount = random.Next(2, 4);
        Array values = Enum.GetValues(typeof(TraitType));

        for (int i = 0; i < 20; i++)
        {
            if (traits.Count >= traitCount) break;

            // Draws over every enum member, so a repeated or rejected draw simply uses up one of
            // the 20 attempts.
            TraitType trait = (TraitType)values.GetValue(random.Next(values.Length));
            bool condition = !traits.Contains(trait);
            // Limping draws are rejected 40% of the time, on top of the usual checks.
            if (trait == TraitType.Limping && UnityEngine.Random.Range(0f, 1f) < 0.4f)
                condition = false;

            condition = condition && TraitAllowed(trait, traits);

            if (condition)
            {
                traits.Add(trait);
                // With 10 starting points, accepting Pacifist (6) and Smart (-4) returns 12.
                points += GetTraitPoints(trait);
            }
        }

        return points;
    }

    /// <summary>
    /// Opposite traits carry opposite values, such as Smart -4 and Dumb 4; Killer and any unlisted
    /// trait give 0.
    /// </summary>
    public static int GetTraitPoints(TraitType trait)
    {
        switch (trait)
        {
            case TraitType.Pacifist: return 6;
            case TraitType.BattleHardened: return -4;

            case TraitType.Optimist: return -3;
            case TraitType.Pessimist: return 3;

            case TraitType.Killer: return 0;

            case TraitType.GoodHealth: return -3;
            case TraitType.BadHealth: return 3;

            case TraitType.Overeater: return 2;

            case TraitType.Survivor: return -5;

            case TraitType.Insomnia: return 2;
            case TraitType.Tireless: return -2;

            case TraitType.Smart: return -4;
            case TraitType.Dumb: return 4;

            case TraitType.Limping: return 4;

            case TraitType.AllergicToApples: return 1;
            case TraitType.AllergicToPotatoes: return 1;
            case TraitType.AllergicToTomatoes: return 1;

            case TraitType.FavoriteFoodPumpkingStew: return -1;
            case TraitType.FavoriteFoodFruitSalad: return -1;
            case TraitType.FavoriteFoodAppleStrudel: return -1;

            default: return 0;
        }
    }

    /// <summary>
    /// Each change is followed by the colonist's UI refresh callback; neither this method nor
    /// AddTrait checks forbiddenPairs.
    /// </summary>
    public void RemoveTrait(TraitType trait, HumanAI human)
    {
        traits.Remove(trait);
        human.onShouldUpdateUI.Invoke(human);
    }

    public void AddTrait(TraitType trait, HumanAI human)
    {
        traits.Add(trait);
        human.onShouldUpdateUI.Invoke(human);
    }

    /// <summary>
    /// Checked in this order, so if several favorite traits were held, AppleStrudel would win;
    /// Resource.None means no favorite.
    /// </summary>
    public Resource GetFavoriteFood()
    {
        if (traits.Contains(TraitType.FavoriteFoodAppleStrudel))
        {
            return Resource.AppleStrudel;
        }

        if (traits.Contains(TraitType.FavoriteFoodFruitSalad))
        {
            return Resource.FruitSalad;
        }

        if (traits.Contains(TraitType.FavoriteFoodPumpkingStew))
        {
            return Resource.PumpkinStew;
        }

        return Resource.None;
    }

    /// <summary>
    /// A union over all allergy traits; PotatoSoup is listed under both potatoes and tomatoes, and
    /// the set keeps it once. Empty when no allergy trait is held.
    /// </summary>
    public HashSet<Resource> GetAllergicFood()
    {
        HashSet<Resource> result = new HashSet<Resource>();
        if (traits.Contains(TraitType.AllergicToApples))
        {
            result.Add(Resource.Apple);
            result.Add(Resource.FruitSalad);
            result.Add(Resource.AppleStrudel);
            result.Add(Resource.BakedApple);
        }

        if (traits.Contains(TraitType.AllergicToPotatoes))
        {
            result.Add(Resource.Potato);
            result.Add(Resource.PotatoSoup);
            result.Add(Resource.BakedPotato);
        }

        if (traits.Contains(TraitType.AllergicToTomatoes))
        {
            result.Add(Resource.Tomato);
            result.Add(Resource.BakedTomato);
            result.Add(Resource.PotatoSoup);
        }

        return result;
    }

    /// <summary>
    /// A missing Optimist or Pessimist thought is added on each call, so removing one brings it
    /// back on the next call while the trait is held.
    /// </summary>
    public void Update(HumanAI human)
    {
        if (HasTrait(TraitType.Optimist) && !human.thoughtSet.HasThought(Thought.Type.Optimist))
        {
            human.thoughtSet.AddThought(new Thought(Thought.Type.Optimist, human), human);
        }

        if (HasTrait(TraitType.Pessimist) && !human.thoughtSet.HasThought(Thought.Type.Pessimist))
        {
            human.thoughtSet.AddThought(new Thought(Thought.Type.Pessimist, human), human);
        }

        if (survivorCooldown > 0)
        {
            survivorCooldown -= Time.deltaTime;
        }
    }

    public bool HasTrait(TraitType traitType)
    {
        return traits.Contains(traitType);
    }

    public bool IsFightingAllowed(HumanAI human)
    {
        // A Pacifist may still fight once health falls below half of its maximum.
        return !HasTrait(TraitType.Pacifist) || human.health / human.maxHealth < 0.5f;
    }

    public bool CanBeInPain()
    {
        return !HasTrait(TraitType.BattleHardened);
    }

    public bool IsShockedByDeath()
    {
        // Battle-hardened and Killer colonists are both unaffected by deaths.
        return !HasTrait(TraitType.BattleHardened) && !EnjoysKilling();
    }

    public bool EnjoysKilling()
    {
        return HasTrait(TraitType.Killer);
    }

    public bool DoesOvereat()
    {
        return HasTrait(TraitType.Overeater);
    }

    /// <summary>
    /// Succeeds at most once per day length: a success arms the cooldown, and later calls fail
    /// until Update has counted it down to 0 or below.
    /// </summary>
    public bool TrySurvive()
    {
        if (survivorCooldown > 0 || !HasTrait(TraitType.Survivor))
        {
            return false;
        }

        survivorCooldown = DayTimeController.GetDayDuration();
        return true;
    }

    public float GetLearningFactor()
    {
        // Smart is checked first, and Dumb gives a factor of 0.
        if (HasTrait(TraitType.Smart))
        {
            return 2;
        }
        else if (HasTrait(TraitType.Dumb))
        {
            return 0;
        }
        else
        {
            return 1;
        }
    }

    public float GetSleepFactor()
    {
        // Insomnia halves and Tireless doubles; Insomnia is checked first.
        if (HasTrait(TraitType.Insomnia))
        {
            return 0.5f;
        }
        else if (HasTrait(TraitType.Tireless))
        {
            return 2f;
        }

        return 1;
    }

    public float GetTreatmentProbabilitySummand()
    {
        // An additive term of plus or minus 0.2, not a multiplier.
        if (HasTrait(TraitType.GoodHealth))
        {
            return 0.2f;
        }
        else if (HasTrait(TraitType.BadHealth))
        {
            return -0.2f;
        }
        else
        {
            return 0;
        }
    }

    public float GetWalkSpeedFactor()
    {
        // Limping colonists walk at 70% speed.
        if (HasTrait(TraitType.Limping))
        {
            return 0.7f;
        }

        return 1;
    }

    [Serializable]
    public class Serializable
    {
        public List<TraitType> traits;
        public float survivorCooldown;

        public Serializable(TraitSet traitSet)
        {
            traits = traitSet.traits.ToList();
            survivorCooldown = traitSet.survivorCooldown;
        }

        public TraitSet GetTraitSet()
        {
            // Rebuilds the set with TraitTypeComparer, so lookups behave as in a freshly created
            // TraitSet, and keeps the remaining survivor cooldown.
            return new TraitSet()
            {
                traits = traits.ToHashSet(new TraitTypeComparer()),
                survivorCooldown = survivorCooldown
            };
        }
    }
}
