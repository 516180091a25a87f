/*
 * Puts a colonist into a crazy breakdown for up to 150 seconds. On start, the event registers
 * itself as a reason the colonist is uncontrollable, refuses work and attacks friends. On finish,
 * it removes those reasons and ends the negative mood. The event object is the token in all three
 * reason collections, so adding and removing must use the same instance. After loading,
 * InitReferencesFromSerializable finds the colonist by saved ID and adds the reasons again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CrazyColonistEvent : GameEvent, ColonistMoodEvent, Referenceable {

    // CAREFUL: ADD SERIALIZATION FOR NEW VARIABLES

    private HumanAI colonist;

    [Serializable]
    public class Serializable : GameEvent.Serializable
    {
        public long crazyColonistId;
        
        public Serializable(CrazyColonistEvent e) : base(e)
        {
            this.crazyColonistId = e.colonist.GetID();
        }
    }

    CrazyColonistEvent.Serializable mySerial;

	private const float duration = 150; // in seconds

    public CrazyColonistEvent(HumanAI colonist)
    {
        this.colonist = colonist;
    }

    public CrazyColonistEvent(CrazyColonistEvent.Serializable serial) : base(serial)
    {
        mySerial = serial;
    }

    public override GameEventType GetEventType()
    {
        return GameEventType.CrazyColonist;
    }

    public override bool TryStartEvent (GameObject worldScripts, bool forceStart)
    {
            // A dead or unconscious colonist can't break down, and if the mood system declines the
            // terrible mood, nothing is registered.
            if (!colonist.alive || !colonist.conscious)
                return false;

			if(!colonist.thoughtSet.TriggerTerribleMood(colonist, ThoughtSet.ThoughtStringCategory.Crazy, this))
            {
                return false;
            }

            colonist.uncontrollableReasons.Add (this);
            colonist.wontWorkReasons.Add (this);
            colonist.attacksFriendsReasons.Add (this);
			MessagePanel.ShowMessage (GameMessageType.BreakdownAttackFriends, colonist);
			GameStatsCollector.LogGameEvent ("incident_crazy_colonist");
            return true;
    }

    protected override void UpdateImpl (GameObject worldScripts)
    {
        // Ends on whichever comes first: death, unconsciousness, 150 seconds elapsed, or the mood
        // system clearing its terrible-mood flag.
        if (!colonist.alive || !colonist.conscious || timeSinceStart > duration || !colonist.thoughtSet.terribleMoodEvent)
        {

            Finish();
        }
    }

	public float GetTimeLeft()
	{
		// Can go negative between passing the duration and the next UpdateImpl call that finishes
		// the event.
		return duration - timeSinceStart;
	}

    protected override void OnFinish ()
    {
        colonist.uncontrollableReasons.Remove(this);
        colonist.wontWorkReasons.Remove(this);
        colonist.attacksFriendsReasons.Remove (this);
        colonist.thoughtSet.StopNegativeMood(colonist);
        GameStatsCollector.LogGameEvent ("incident_end_crazy_colonist");
    }

	public override string GetHumanReadableEventName()
	{
		return "incident_crazy_colonist";
	}

    public string GetColonistMoodDescription()
    {
        return Localization.GetText("colonistMoodDesc_crazy");
    }

    public override GameEvent.Serializable GetSerializable()
    {
        return new Serializable(this);
    }


    public override void InitReferencesFromSerializable(Dictionary<long, Referenceable> references)
    {
        // The saved ID must map to a HumanAI; the three reason registrations mirror those made in
        // TryStartEvent.
        colonist = references[mySerial.crazyColonistId] as HumanAI;
        colonist.uncontrollableReasons.Add (this);
        colonist.wontWorkReasons.Add (this);
        colonist.attacksFriendsReasons.Add (this);
    }
}
