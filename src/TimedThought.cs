/*
 * Adds expiry to thoughts: every merged instance keeps its own countdown, and the stack always
 * equals the number of countdowns still running. The lifetime of each new instance is chosen per
 * type by GetRemainingTime. Update first runs the base checks, then ages every countdown by
 * Time.deltaTime and drops the ones that expired. Serialization stores the countdown list so the
 * timers survive a save and load.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimedThought:Thought
{
    /// <summary>
    /// One entry per stacked instance, holding the time it has left.
    /// </summary>
    public List<float> remainingTime;

    public TimedThought(Thought.Type type, HumanAI thoughtTarget):base (type, thoughtTarget)
    {
        remainingTime = new List<float>();
        remainingTime.Add(GetRemainingTime());
    }

    public TimedThought(TimedThought.Serializable serial):base (serial)
    {
        remainingTime = serial.remainingTime;
    }

    public float GetRemainingTime()
    {
        // Lifetimes are spent through Time.deltaTime; e.g. Hugged lasts 240 and any type not
        // listed lasts 60.
        switch (type)
        {
        case Thought.Type.DebugGood:
        case Thought.Type.DebugBad:
            return 2000f;
        case Thought.Type.EnjoyingParty:
            return 50f;
        case Thought.Type.WellRested:
        case Thought.Type.EnjoyedFire:
        case Thought.Type.Hugged:
            return 240f;
        case Thought.Type.FightWon:
        case Thought.Type.FightLost:
        case Thought.Type.YeahKilledSomeone:
        case Thought.Type.PleasantConversation:
        case Thought.Type.BadConversation:
        case Thought.Type.AteFavoriteMeal:
        case Thought.Type.AteGoodMeal:
        case Thought.Type.AteGreatMeal:
        case Thought.Type.AteVarietyOfGoodFood:
        case Thought.Type.DietLacksVarietyOfGoodFood:
        case Thought.Type.AteRawFoodHasHigherExpectations:
        case Thought.Type.AteRawFoodHasMuchHigherExpectations:
        case Thought.Type.AteSimpleMealHasHigherExpectations:
        case Thought.Type.AteSimpleMealHasMuchHigherExpectations:
            return 450f;
        case Thought.Type.SleptOnGround:
        case Thought.Type.GoodDream:
        case Thought.Type.BadDream:
        case Thought.Type.Nightmare:
            return 530f;
        case Thought.Type.ColonistKilled:
        case Thought.Type.BlewOffSteam:
        case Thought.Type.InspirationOver:
        case Thought.Type.WishFulfilled:
        case Thought.Type.WishDenied:
        case Thought.Type.LookingForwardToNewDay:
        case Thought.Type.MyFurnitureDestroyed:
        case Thought.Type.BarelySurvivedRaid:
        case Thought.Type.DrankBeer:
            return 600f;
        case Thought.Type.NewColony:
        case Thought.Type.ColonistDied:
            return 1200f;
        case Thought.Type.HadFunAtParty:
            return 2400f;
        default:
            return 60f;
        }
    }

    public override void Update(HumanAI human)
    {
        base.Update(human);
        for(int i=0; i<remainingTime.Count; i++)
        {
            // Example: countdowns [10, 0.01] with deltaTime 0.02 become [9.98, -0.01]; the second
            // is removed, and the stack becomes 1.
            remainingTime[i] -= Time.deltaTime;
        }
        remainingTime.RemoveAll(x => x <= 0);
        // The stack is rebuilt from the countdown list on every update.
        stack = remainingTime.Count;

        if (type == Thought.Type.EnjoyingParty)
        {
            // EnjoyingParty ends at once when the human stops partying, whatever countdowns
            // remain.
            if (!human.IsPartying())
            {
                stack = 0;
            }
        }
    }

    public override bool AddThought(Thought thought)
    {
        var success = base.AddThought(thought);
        if (success)
        {
            // Each successful merge starts a fresh full-length countdown, and the stack catches up
            // with the count on the next Update.
            remainingTime.Add(GetRemainingTime());
        }

        return success;
    }

    public override Thought.Serializable GetSerializable()
    {
        return new TimedThought.Serializable(this);
    }

[System.Serializable]
    public new class Serializable:Thought.Serializable
    {
        /// <summary>
        /// Holds the remaining time of each stacked instance, so that after loading, the stack and
        /// expiry carry on from where they were saved.
        /// </summary>
        public List<float> remainingTime;

        public Serializable(TimedThought thought):base(thought)
        {
            remainingTime = thought.remainingTime;
        }

        public override Thought GetThought()
        {
            return new TimedThought(this);
        }
    }
}
