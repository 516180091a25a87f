/*
 * Tracks one colonist's thoughts, sums their mood impacts into a mood score, and turns that score
 * into timed mood events and the short text shown as the colonist's current thought. Update must
 * run regularly. It ticks each thought, drops expired ones and applies additions queued during the
 * tick. Then, at most every half second, it re-checks pain, envy, floors, winter food, hunger and
 * energy before advancing the negative-mood countdowns and the legendary timer. A new mood event
 * only starts when none of the three event flags is set, because every trigger checks HasMoodEvent
 * first. Saving goes through the nested Serializable, and loading needs the restoring constructor
 * followed by InitReferencesFromSerializable.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ThoughtSet
{
    public List<Thought> thoughts { get; private set; }
    public bool legendaryMoodEvent { get; private set; }
    public bool terribleMoodEvent { get; private set; }
    public bool badMoodEvent { get; private set; }
    /// <summary>
    /// Countdowns in seconds; Update subtracts the real time elapsed between its periodic checks,
    /// not a fixed 0.5.
    /// </summary>
    public float remainingLegendaryMoodTime;
    public float timeUntilTerribleMoodGoesOff;
    public float timeUntilBadMoodGoesOff;

    public ColonistMoodEvent colonistMoodEvent { get; private set; }

    /// <summary>
    /// Category behind the current thought string; when it changes, GetThoughtString picks new text
    /// at once.
    /// </summary>
    ThoughtStringCategory lastThoughtStringCategory;
    /// <summary>
    /// Set when a bad or terrible mood starts, and returned as the string category for as long as
    /// either event lasts.
    /// </summary>
    ThoughtStringCategory negativeMoodCategory;

    /// <summary>
    /// Thoughts added while Update enumerates the list; adding directly would change the collection
    /// inside its foreach, so they wait here until the tick ends.
    /// </summary>
    List<Thought> thoughtsToAdd = new List<Thought>();
    /// <summary>
    /// Time of the last periodic check; Start backdates it by a random part of the period.
    /// </summary>
    float lastThoughtUpdateTime = -1;
    const float thoughtUpdatePeriod = 0.5f;
    bool isUpdatingThoughts = false;

    string lastThoughtString;
    /// <summary>
    /// Seconds left before GetThoughtString picks new text; zero or below forces a refresh.
    /// </summary>
    float timeUntilThoughtStringUpdate;

    /// <summary>
    /// Prepared for winter means edible food strictly above this amount per living colonist, so 4
    /// colonists need more than 60.
    /// </summary>
    public const int desiredFoodPerPersonForWinter = 15;

    /// <summary>
    /// Starts with a NewColony timed thought; no human is passed, so no smiley reaction plays, and
    /// both negative-mood countdowns start full.
    /// </summary>
    public ThoughtSet(HumanAI human)
    {
        thoughts = new List<Thought>();
        AddThought(new TimedThought(Thought.Type.NewColony, null), null);

        ResetTimeUntilNegativeMoodGoesOff();
    }

    /// <summary>
    /// The colonist's mood event stays null here and is resolved later by
    /// InitReferencesFromSerializable, which depends on the thoughts keeping their saved order.
    /// </summary>
    public ThoughtSet(Serializable serial, HumanAI human)
    {
        thoughts = serial.thoughts.Select(x => x.GetThought()).ToList();
        legendaryMoodEvent = serial.legendaryMoodEvent;
        terribleMoodEvent = serial.terribleMoodEvent;
        badMoodEvent = serial.badMoodEvent;
        remainingLegendaryMoodTime = serial.remainingLegendaryMoodTime;
        timeUntilTerribleMoodGoesOff = serial.timeUntilTerribleMoodGoesOff;
        timeUntilBadMoodGoesOff = serial.timeUntilBadMoodGoesOff;
        lastThoughtStringCategory = serial.lastThoughtStringCategory;
        negativeMoodCategory = serial.negativeMoodCategory;
    }

    /// <summary>
    /// Passing null clears the event; replacing one non-null event with another throws.
    /// </summary>
    public void SetColonistMoodEvent(ColonistMoodEvent colonistMoodEvent)
    {
        if (this.colonistMoodEvent != null && colonistMoodEvent != null)
        {
            throw new Exception("colonistMoodEvent shouldn't be overridden: " + this.colonistMoodEvent + ", " + colonistMoodEvent);
        }

        this.colonistMoodEvent = colonistMoodEvent;
    }

    /// <summary>
    /// During a terrible mood this ends it; otherwise it tries a legendary mood, which does nothing
    /// while a bad or legendary mood is already running.
    /// </summary>
    public void MotivationBoost(HumanAI human)
    {
        if (terribleMoodEvent)
        {
            StopNegativeMood(human);
        }
        else
        {
            TriggerLegendaryMood();
        }
    }

    public IEnumerable<Thought> GetOrderedThoughts(HumanAI human)
    {
        // Positive thoughts get 1000 added, so all of them come first, then each group is ordered
        // by rounded magnitude: impacts +1, +5 and -20 score 1001, 1005 and 20, giving +5, +1,
        // -20.
        return thoughts.OrderByDescending(x => (x.GetMoodImpact(human) > 0 ? 1000 : 0) + Mathf.RoundToInt(Mathf.Abs(x.GetMoodImpact(human))));
    }

    public void Start()
    {
        // The random backdating spreads the periodic checks of different colonists over different
        // frames.
        lastThoughtUpdateTime = Time.time - UnityEngine.Random.Range(0, thoughtUpdatePeriod);
    }

    public void AddThought(Thought newThought, HumanAI human)
    {
        if (newThought.type == Thought.Type.None)
        {
            throw new Exception("Can't add 'None' thought");
        }

        // The queued thought comes back through this method after the tick, so its smiley reaction
        // and merging happen then.
        if (isUpdatingThoughts)
        {
            thoughtsToAdd.Add(newThought);
        }
        else
        {
            if (human != null)
            {
                // Zero-impact thoughts count as happy here.
                if (newThought.GetMoodImpact(human) >= 0)
                {
                    human.smiley.GetComponent<Smiley>().TriggerHappy();
                }
                else
                {
                    human.smiley.GetComponent<Smiley>().TriggerSad();
                }
            }

            Thought modifiedThought = null;
            // The loop stops at the first existing thought that is either replaced or absorbs the
            // new one.
            foreach (Thought thought in thoughts)
            {
                // A weaker exclusive thought is dropped and the new thought is then appended
                // below, since nothing absorbed it; the immediate break keeps the removal from
                // disturbing the foreach.
                if (Thought.AreThoughtsExclusive(thought, newThought) && newThought.GetMoodImpact(human) > thought.GetMoodImpact(human))
                {
                    thoughts.Remove(thought);
                    break;
                }

                // A true result means the existing thought merged the new one, so the new instance
                // is not stored.
                if (thought.AddThought(newThought))
                {
                    modifiedThought = thought;
                    break;
                }
            }

            if (modifiedThought == null)
            {
                thoughts.Add(newThought);
                modifiedThought = newThought;
            }

            // Whichever thought ended up in the list is shown immediately as the thought string.
            SetThoughtString(modifiedThought);
        }
    }

    public void RemoveThought(Thought.Type type)
    {
        // Removal during the tick is not queued like additions; it throws instead.
        if (isUpdatingThoughts)
        {
            throw new NotImplementedException("dynamic thought removal not implemented");
        }
        else
        {
            thoughts.RemoveAll(x => x.type == type);
        }
    }

    public void ForgetEverything()
    {
        thoughts.Clear();
    }

    public void ForgetBadThoughts(HumanAI human)
    {
        // Thoughts with zero impact are kept.
        thoughts.RemoveAll(x => x.GetMoodImpact(human) < 0);
    }

    public int GetMood(HumanAI human)
    {
        int mood = 0;
        for (int i = 0; i < thoughts.Count; i++)
        {
            mood += thoughts[i].GetMoodImpact(human);
        }
        return mood;
    }


    public float GetBarPercentage(HumanAI human)
    {
        // Maps mood -50..50 onto 0..1 and clamps: mood -20 gives 0.3, and mood 60 gives 1.1, which
        // clamps to 1.
        return Mathf.Max(0, Mathf.Min(1, ((GetMood(human) + 50) / 100f)));
    }

    public void Update(HumanAI human)
    {
        // While this flag is set, AddThought queues instead of touching the list being enumerated.
        isUpdatingThoughts = true;
        foreach (Thought thought in thoughts)
        {
            thought.Update(human);
        }
        isUpdatingThoughts = false;

        // Expired thoughts are removed before the queued ones are added, so a thought added during
        // this tick survives it.
        thoughts.RemoveAll(x => x.ShouldBeRemoved());

        foreach (Thought thought in thoughtsToAdd)
        {
            AddThought(thought, human);
        }
        thoughtsToAdd.Clear();

        var timeSinceLastUpdate = Time.time - lastThoughtUpdateTime;
        // Everything below runs at most once per half second, and timeSinceLastUpdate is the exact
        // elapsed time used to advance every timer.
        if (timeSinceLastUpdate > thoughtUpdatePeriod)
        {
            lastThoughtUpdateTime = Time.time;

            bool isInPain = human.health / human.maxHealth < 0.8f && human.traitSet.CanBeInPain();
            // Only MinorPain is added here; an existing pain thought of any level is left alone,
            // and all three levels are removed once the colonist is out of pain.
            if (isInPain && !HasThought(Thought.Type.MinorPain) && !HasThought(Thought.Type.MediumPain) && !HasThought(Thought.Type.ExtremePain))
            {
                AddThought(new Thought(Thought.Type.MinorPain, human), human);
            }
            else if (!isInPain)
            {
                thoughts.RemoveAll(x => x.type == Thought.Type.MinorPain || x.type == Thought.Type.MediumPain || x.type == Thought.Type.ExtremePain);
            }

            UpdateEnvy(human);

            bool noFloorInBedroom = human.GetBedroom() != null && human.GetBedroom().GetConnectedRooms().Any(x => x.hasFloor == false);
            if (!HasThought(Thought.Type.MissingFloor) & noFloorInBedroom)
            {
                AddThought(new Thought(Thought.Type.MissingFloor, human), human);
            }

            bool isBeforeWinter = (SeasonManager.GetCurrentSeason() == Season.Summer || SeasonManager.GetCurrentSeason() == Season.Fall) ? true : false;
            // Compares colony-wide edible food with the need of all living colonists; this method
            // only adds the thought before winter and never removes it.
            bool preparedForWinter = human.humanManager.colonyFaction.GetLivingHumanCount() * desiredFoodPerPersonForWinter < GameState.Instance.GetResource(Resource.FoodEdible);

            if (isBeforeWinter && !preparedForWinter && !HasThought(Thought.Type.UnpreparedForWinter))
            {
                AddThought(new Thought(Thought.Type.UnpreparedForWinter, human), human);
            }

            // The small tolerance treats an attribute at or near zero as fully depleted; energy
            // below uses the same rule.
            bool isHungry = human.GetAttribute(HumanAttribute.Hunger) <= 0.0001f;
            if (isHungry && !HasThought(Thought.Type.Hungry))
            {
                AddThought(new Thought(Thought.Type.Hungry, human), human);
            }
            else if (!isHungry)
            {
                thoughts.RemoveAll(x => x.type == Thought.Type.Hungry);
            }

            bool isExhausted = human.GetAttribute(HumanAttribute.Energy) <= 0.0001f;
            if (isExhausted && !HasThought(Thought.Type.Exhausted))
            {
                AddThought(new Thought(Thought.Type.Exhausted, human), human);
            }
            else if (!isExhausted)
            {
                thoughts.RemoveAll(x => x.type == Thought.Type.Exhausted);
            }

            // Terrible takes precedence: while mood stays below -30 only its 180-second countdown
            // runs, and firing restarts both countdowns. Unconscious colonists don't count down.
            if (PotentialForTerribleMoodEvent(human) && human.conscious)
            {
                timeUntilTerribleMoodGoesOff -= timeSinceLastUpdate;
                NotificationPanel.ShowNotification(NotificationMessage.ColonistTerribleMood, human, false);
                if (timeUntilTerribleMoodGoesOff < 0)
                {
                    GameObject.FindWithTag("WorldScripts").GetComponent<IncidentManager>().ColonistHasTerribleMood(human);
                    ResetTimeUntilNegativeMoodGoesOff();
                }
            }
            else
            {
                // Leaving the terrible band restarts only the terrible countdown; the 210-second
                // bad countdown keeps its progress while the colonist still qualifies, so mood
                // held at -20 fires after about 210 seconds.
                ResetTimeUntilTerribleMoodGoesOff();
                if (PotentialForBadMoodEvent(human) && human.conscious)
                {
                    timeUntilBadMoodGoesOff -= timeSinceLastUpdate;
                    NotificationPanel.ShowNotification(NotificationMessage.ColonistBadMood, human, false);
                    if (timeUntilBadMoodGoesOff < 0)
                    {
                        
                        GameObject.FindWithTag("WorldScripts").GetComponent<IncidentManager>().ColonistHasBadMood(human);
                        ResetTimeUntilNegativeMoodGoesOff();
                    }
                }
                else
                {
                    ResetTimeUntilNegativeMoodGoesOff();
                }
            }

            // A mood of 50 or more starts an inspiration unless another mood event is running.
            if (GetMood(human) >= 50 && !HasMoodEvent())
            {
                TriggerLegendaryMood();
            }

            // These resets run after the countdowns: a mood of at least -30 never keeps terrible
            // progress, and a non-negative mood clears both countdowns.
            if (GetMood(human) >= -30)
            {
                ResetTimeUntilTerribleMoodGoesOff();
            }

            if (GetMood(human) >= 0)
            {
                ResetTimeUntilNegativeMoodGoesOff();
            }

            // The legendary mood lasts 150 seconds of these checks, then StopLegendaryMood adds
            // InspirationOver and clears the flag.
            if (legendaryMoodEvent)
            {
                remainingLegendaryMoodTime -= timeSinceLastUpdate;

                if (remainingLegendaryMoodTime <= 0)
                {
                    StopLegendaryMood(human);
                }
            }

            // The string timer only advances here, so it moves in the same half-second steps.
            timeUntilThoughtStringUpdate -= timeSinceLastUpdate;
        }
    }

    /// <summary>
    /// The bad band is mood from -30 up to -11 for a colony member who isn't locked up and has no
    /// mood event, since below -30 the terrible check is true and excludes this one.
    /// </summary>
    public bool PotentialForBadMoodEvent(HumanAI human)
    {
        return
            !human.IsLockedUp() &&
            !PotentialForTerribleMoodEvent(human) &&
            GetMood(human) < -10 &&
            !HasMoodEvent() &&
            human.faction.GetFactionType() == FactionType.Colony;
    }

    public bool PotentialForTerribleMoodEvent(HumanAI human)
    {
        return
            !human.IsLockedUp() &&
            GetMood(human) < -30 &&
            !HasMoodEvent() &&
            human.faction.GetFactionType() == FactionType.Colony;
    }

    bool HasMoodEvent()
    {
        return terribleMoodEvent || badMoodEvent || legendaryMoodEvent;
    }

    void UpdateEnvy(HumanAI human)
    {
        var bedroom = human.GetBedroom();
        if (bedroom == null)
        {
            return;
        }

        HumanAI envied;
        if (EnvyThought.IsEnvyConditionMet(human, out envied) && !HasThought(Thought.Type.EnvyBedroomBeauty))
        {
            AddThought(new EnvyThought(Thought.Type.EnvyBedroomBeauty, envied), human);
        }
    }

    /// <summary>
    /// Starts 150 seconds of legendary mood and logs the event, unless another mood event is
    /// already running.
    /// </summary>
    void TriggerLegendaryMood()
    {
        if (HasMoodEvent())
        {
            return;
        }

        legendaryMoodEvent = true;
        remainingLegendaryMoodTime = 150;
        GameStatsCollector.LogGameEvent("legendary_mood");
    }

    /// <summary>
    /// Returns false and changes nothing while any mood event runs; otherwise it stores the event
    /// and category, clears the colonist's interactions and zeroes the string timer so the new
    /// category shows on the next GetThoughtString call.
    /// </summary>
    public bool TriggerBadMood(HumanAI human, ThoughtStringCategory badMoodCategory, ColonistMoodEvent colonistMoodEvent)
    {
        if (HasMoodEvent())
        {
            return false;
        }

        SetColonistMoodEvent(colonistMoodEvent);
        badMoodEvent = true;
        negativeMoodCategory = badMoodCategory;
        human.ClearInteractions(false, false);
        timeUntilThoughtStringUpdate = 0;
        return true;
    }

    /// <summary>
    /// Same steps as TriggerBadMood, but sets the terrible flag.
    /// </summary>
    public bool TriggerTerribleMood(HumanAI human, ThoughtStringCategory terribleMoodCategory, ColonistMoodEvent colonistMoodEvent)
    {
        if (HasMoodEvent())
        {
            return false;
        }

        SetColonistMoodEvent(colonistMoodEvent);
        terribleMoodEvent = true;
        negativeMoodCategory = terribleMoodCategory;
        human.ClearInteractions(false, false);
        timeUntilThoughtStringUpdate = 0;
        MonoBehaviour.print("set negativeMoodCategory: " + negativeMoodCategory);
        return true;
    }

    /// <summary>
    /// Each ending event leaves a follow-up timed thought: BlewOffSteam after a terrible mood,
    /// LookingForwardToNewDay after a bad one. Clearing the linked event lets a later trigger set a
    /// new one.
    /// </summary>
    public void StopNegativeMood(HumanAI human)
    {
        if (terribleMoodEvent)
        {
            AddThought(new TimedThought(Thought.Type.BlewOffSteam, human), human);
        }

        if (badMoodEvent)
        {
            AddThought(new TimedThought(Thought.Type.LookingForwardToNewDay, human), human);
        }

        SetColonistMoodEvent(null);
        terribleMoodEvent = false;
        badMoodEvent = false;
    }

    public void ResetTimeUntilTerribleMoodGoesOff()
    {
        timeUntilTerribleMoodGoesOff = 180;
    }

    /// <summary>
    /// The bad countdown is 30 seconds longer than the terrible one, and this refills both.
    /// </summary>
    public void ResetTimeUntilNegativeMoodGoesOff()
    {
        ResetTimeUntilTerribleMoodGoesOff();
        timeUntilBadMoodGoesOff = 210;
    }

    public void StopLegendaryMood(HumanAI human)
    {
        AddThought(new TimedThought(Thought.Type.InspirationOver, human), human);
        legendaryMoodEvent = false;
    }

    public bool HasThought(Thought.Type type)
    {
        return thoughts.Any(x => x.type == type);
    }

    // The last thought string is kept for a while to prevent flickering
    public string GetThoughtString(HumanAI human)
    {
        // A missing string or a changed category forces a refresh before the 30-second timer runs
        // out.
        if (lastThoughtString == null || lastThoughtStringCategory != GetThoughtStringCategory(human))
        {
            timeUntilThoughtStringUpdate = 0;
        }

        if (timeUntilThoughtStringUpdate <= 0)
        {
            // With mood 0 or below, the strongest non-positive thought is picked; above 0, the
            // strongest positive one. If none matches, importantThought is null.
            bool happy = GetMood(human) > 0;

            Thought importantThought = thoughts.Where(x => (x.GetMoodImpact(human) > 0) == happy).OrderByDescending(x => Mathf.Abs(x.GetMoodImpact(human))).DefaultIfEmpty(null).FirstOrDefault();
            lastThoughtStringCategory = GetThoughtStringCategory(human);

            // A coin flip chooses between the thought's own description and a generic category
            // phrase; during a mood event the phrase is always used.
            if (importantThought != null && UnityEngine.Random.Range(0, 2) == 0 && !HasMoodEvent())
            {
                lastThoughtString = importantThought.GetDescription();
            }
            else
            {
                lastThoughtString = "\"" + GetStringForThoughtStringCategory(lastThoughtStringCategory, human.gender) + "\"";
            }

            timeUntilThoughtStringUpdate = 30;
        }

        return lastThoughtString;
    }

    private void SetThoughtString(Thought thought)
    {
        // The description stays for 30 seconds unless the category changes sooner.
        lastThoughtString = thought.GetDescription();
        timeUntilThoughtStringUpdate = 30;
    }

    public enum ThoughtStringCategory
    {
        Legendary,
        Crazy,
        RefusingWork,
        Bad,
        Neutral,
        Good,
        Fighting,
        Unconscious,
        DestroyFurniture
    }

    /// <summary>
    /// Precedence is legendary, then the stored negative category, then unconscious, then fighting,
    /// and finally mood bands: below -15 Bad, below 15 Neutral, otherwise Good.
    /// </summary>
    private ThoughtStringCategory GetThoughtStringCategory(HumanAI human)
    {
        if (legendaryMoodEvent)
        {
            return ThoughtStringCategory.Legendary;
        }

        if (badMoodEvent || terribleMoodEvent)
        {
            return negativeMoodCategory;
        }

        var mood = GetMood(human);
        if (!human.conscious)
        {
            return ThoughtStringCategory.Unconscious;
        }
        else if (human.GetCurrentInteraction() == Interaction.Fight || human.GetCurrentInteraction() == Interaction.Kill)
        {
            return ThoughtStringCategory.Fighting;
        }
        else if (mood < -15)
        {
            return ThoughtStringCategory.Bad;
        }
        else if (mood < desiredFoodPerPersonForWinter)
        {
            return ThoughtStringCategory.Neutral;
        }
        else
        {
            return ThoughtStringCategory.Good;
        }
    }

    private string GetStringForThoughtStringCategory(ThoughtStringCategory category, Gender gender)
    {
        var phrases = new List<string>();

        // Collects moodPhrase_<Category>1, 2 and so on until the first missing key, up to 999: if
        // Bad1 and Bad2 exist but Bad3 doesn't, two phrases are collected.
        for (int i = 1; i < 1000; i++)
        {
            var key = "moodPhrase_" + category + i;
            if (!Localization.HasText(key))
            {
                break;
            }
            else
            {
                phrases.Add(Localization.GetText(key));
            }
        }

        // A category without phrases falls back to the first neutral phrase.
        if (phrases.Count == 0)
        {
            phrases.Add(Localization.GetText("moodPhrase_Neutral1"));
        }

        // No placeholder pairs are passed, only the gender.
        return Helper.SubstituteText(
            phrases[UnityEngine.Random.Range(0, phrases.Count)],
            new Pair<string, string>[] { },
            gender);
    }

    public void InitReferencesFromSerializable(Serializable serial, Dictionary<long, Referenceable> references)
    {
        // The indexes line up because the restoring constructor built thoughts in the saved order.
        for (int i = 0; i < thoughts.Count; i++)
        {
            thoughts[i].InitReferencesFromSerializable(serial.thoughts[i], references);
        }

        // An id of 0 or less means no event, matching the 0 written when a null event is saved.
        colonistMoodEvent = serial.colonistMoodEventId <= 0 ? null : references[serial.colonistMoodEventId] as ColonistMoodEvent;
    }

    /// <summary>
    /// Holds the thoughts, event flags, timers and categories; the displayed string has no saved
    /// copy, so the first GetThoughtString call after loading builds it anew.
    /// </summary>
    [Serializable]
    public class Serializable
    {
        public List<Thought.Serializable> thoughts;
        public bool legendaryMoodEvent;
        public bool terribleMoodEvent;
        public bool badMoodEvent;
        public float remainingLegendaryMoodTime;
        public float timeUntilTerribleMoodGoesOff;
        public float timeUntilBadMoodGoesOff;
        public ThoughtStringCategory lastThoughtStringCategory;
        public ThoughtStringCategory negativeMoodCategory;

        public long colonistMoodEventId;

        public Serializable(ThoughtSet thoughtSet)
        {
            thoughts = thoughtSet.thoughts.Select(x => x.GetSerializable()).ToList();
            legendaryMoodEvent = thoughtSet.legendaryMoodEvent;
            terribleMoodEvent = thoughtSet.terribleMoodEvent;
            badMoodEvent = thoughtSet.badMoodEvent;
            remainingLegendaryMoodTime = thoughtSet.remainingLegendaryMoodTime;
            timeUntilTerribleMoodGoesOff = thoughtSet.timeUntilTerribleMoodGoesOff;
            timeUntilBadMoodGoesOff = thoughtSet.timeUntilBadMoodGoesOff;
            lastThoughtStringCategory = thoughtSet.lastThoughtStringCategory;
            negativeMoodCategory = thoughtSet.negativeMoodCategory;

            // The event is saved by id and resolved back through the reference table on load.
            colonistMoodEventId = thoughtSet.colonistMoodEvent == null ? 0 : thoughtSet.colonistMoodEvent.GetID();
        }
    }
}
