using System;
using System.Collections.Generic;

using UnityEngine;

public class LazyDayEvent : GameEvent, ColonistMoodEvent, Referenceable
{
    private HumanAI colonist;
    private const float duration = 500;

    private LazyDayEvent.Serializable mySerial;

    public LazyDayEvent(HumanAI colonist)
    {
        this.colonist = colonist;
    }

    public LazyDayEvent(LazyDayEvent.Serializable serial) : base(serial)
    {
        mySerial = serial;
    }

    public override bool TryStartEvent(GameObject worldScripts, bool forceStart)
    {
        if (!colonist.alive || !colonist.conscious)
        {
            return false;
        }

        if (!colonist.thoughtSet.TriggerBadMood(colonist, ThoughtSet.ThoughtStringCategory.DestroyFurniture, this))
        {
            return false;
        }

        colonist.lazyReasons.Add(this);
        colonist.thoughtSet.AddThought(new Thought(Thought.Type.LazyDay, colonist), colonist);

        MessagePanel.ShowMessage(GameMessageType.BreakdownLazyDay, colonist);

        GameStatsCollector.LogGameEvent("incident_lazy_day");

        return true;
    }

    protected override void UpdateImpl(GameObject worldScripts)
    {
        if (!colonist.alive || !colonist.conscious || (timeSinceStart > duration) || (!colonist.thoughtSet.badMoodEvent))
        {
            this.Finish();
        }
    }

    public float GetTimeLeft()
    {
        return duration - timeSinceStart;
    }

    protected override void OnFinish()
    {
        colonist.lazyReasons.Remove(this);
        colonist.thoughtSet.StopNegativeMood(colonist);

        GameStatsCollector.LogGameEvent("incident_end_lazy_day");
    }

    public override GameEventType GetEventType()
    {
        return GameEventType.LazyDay;
    }

    public override string GetHumanReadableEventName()
    {
        return "incident_lazy_day";
    }

    public string GetColonistMoodDescription()
    {
        return Localization.GetText("colonistMoodDesc_lazyDay");
    }

    public override GameEvent.Serializable GetSerializable()
    {
        return new LazyDayEvent.Serializable(this);
    }

    public override void InitReferencesFromSerializable(Dictionary<long, Referenceable> references)
    {
        colonist = references[mySerial.colonistID] as HumanAI;
        colonist.lazyReasons.Add(this);
    }

#if UNITY_EDITOR
    public void RemoveReferences()
    {
        colonist.lazyReasons.Remove(this);
    }
#endif

    [Serializable]
    public class Serializable : GameEvent.Serializable
    {
        public long colonistID;

        public Serializable(LazyDayEvent e) : base(e)
        {
            colonistID = e.colonist.GetID();
        }
    }
}
