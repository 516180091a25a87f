/*
 * Gives the flu to one random colonist and keeps the event alive while any colony human has the
 * flu effect. TryStartEvent refuses when there are five or fewer living colonists. UpdateImpl,
 * called each frame through GameEvent.Update, finishes once every human from GetHumans lacks
 * Effect.Type.Flu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FluEvent : GameEvent 
{
    public FluEvent()
    {
    }

    public FluEvent(Serializable serial) : base(serial)
    {
    }

    public override GameEventType GetEventType()
    {
        return GameEventType.Flu;
    }

    public override bool TryStartEvent(GameObject worldScripts, bool forceStart)
    {
        List<HumanAI> colonists = worldScripts.GetComponent<HumanManager>().colonyFaction.GetLivingHumans().ToList();
        if(colonists.Count <= 5)
        {
            return false;
        }

        // The int Range excludes its upper bound, so every index from 0 to Count-1 can be picked.
        HumanAI unlucky = colonists[UnityEngine.Random.Range(0, colonists.Count)];
        unlucky.effectSet.AddEffect(new HealthEffect(Effect.Type.Flu), unlucky);

        GameStatsCollector.LogGameEvent("incident_illness");

        return true;
    }

    protected override void UpdateImpl(GameObject worldScripts)
    {
        if(worldScripts.GetComponent<HumanManager>().colonyFaction.GetHumans().All(x => !x.effectSet.HasEffect(Effect.Type.Flu)))
        {
            Finish();
        }
    }

    public override string GetHumanReadableEventName()
    {
        return "incident_illness";
    }

    public override GameEvent.Serializable GetSerializable()
    {
        return new Serializable(this);
    }

    protected override void OnFinish()
    {
        GameStatsCollector.LogGameEvent("incident_end_illness");
    }

    [Serializable]
    public new class Serializable : GameEvent.Serializable
    {
        public Serializable(FluEvent e) : base(e)
        {
        }
    }
}
