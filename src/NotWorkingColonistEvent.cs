using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

public class NotWorkingColonistEvent : GameEvent, ColonistMoodEvent, Referenceable
{
    private HumanAI colonist;
    private NotWorkingColonistEvent.Serializable mySerial;

    private const float duration = 700;

    public NotWorkingColonistEvent(HumanAI colonist)
    {
        this.colonist = colonist;
    }

    public NotWorkingColonistEvent(NotWorkingColonistEvent.Serializable serial) : base(serial)
    {
        mySerial = serial;
    }

    public override GameEventType GetEventType()
    {
        return GameEventType.NotWorkingColonist;
    }

    public override bool TryStartEvent(GameObject worldScripts, bool forceStart)
    {
        if (!colonist.alive || !colonist.conscious)
        {
            return false;
        }

        if (!forceStart)
        {
            if (worldScripts.GetComponent<IncidentManager>().currentEvents.Any(x => x is CrazyColonistEvent || x is NotWorkingColonistEvent))
            {
                return false;
            }
        }

        if (!colonist.thoughtSet.TriggerTerribleMood(colonist, ThoughtSet.ThoughtStringCategory.RefusingWork, this))
        {
            return false;
        }

        colonist.uncontrollableReasons.Add(this);
        colonist.wontWorkReasons.Add(this);

        MessagePanel.ShowMessage(GameMessageType.BreakdownRefusingWork, colonist);

        GameStatsCollector.LogGameEvent("incident_not_working_colonist");

        return true;
    }

    protected override void UpdateImpl(GameObject worldScripts)
    {
        if (!colonist.alive || !colonist.conscious || (timeSinceStart > duration) || (!colonist.thoughtSet.terribleMoodEvent))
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
        colonist.uncontrollableReasons.Remove(this);
        colonist.wontWorkReasons.Remove(this);
        colonist.thoughtSet.StopNegativeMood(colonist);

        GameStatsCollector.LogGameEvent("incident_end_not_working_colonist");
    }

    public override string GetHumanReadableEventName()
    {
        return "incident_not_working_colonist";
    }

    public string GetColonistMoodDescription()
    {
        return Localization.GetText("colonistMoodDesc_notWorking");
    }

    public override GameEvent.Serializable GetSerializable()
    {
        return new NotWorkingColonistEvent.Serializable(this);
    }

    public override void InitReferencesFromSerializable(Dictionary<long, Referenceable> references)
    {
        colonist = references[mySerial.colonistId] as HumanAI;
        colonist.uncontrollableReasons.Add(this);
        colonist.wontWorkReasons.Add(this);
    }

#if UNITY_EDITOR
    public void RemoveReferences()
    {
        colonist.uncontrollableReasons.Remove(this);
        colonist.wontWorkReasons.Remove(this);
    }
#endif

    [Serializable]
    public class Serializable : GameEvent.Serializable
    {
        public long colonistId;

        public Serializable(NotWorkingColonistEvent e) : base(e)
        {
            colonistId = e.colonist.GetID();
        }
    }
}
