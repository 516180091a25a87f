/*
 * Runs a colonist's breakdown in which they smash furniture until a random quota is met or time
 * runs out. The constructor subscribes to the colonist's onFinishedDestruction. TryStartEvent then
 * either drops that subscription or marks the colonist uncontrollable and unwilling to work and
 * attaches a DestroyFurnitureInteractionController to its decision maker. Each finished
 * destruction lowers the quota, UpdateImpl ends the event through Finish, and OnFinish undoes
 * every registration. A loaded event restores only counters in its constructor and redoes the
 * registrations in InitReferencesFromSerializable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DestroyFurnitureEvent : GameEvent, ColonistMoodEvent 
{
    HumanAI colonist;
    DestroyFurnitureInteractionController interactionController;
    int furnitureLeftToDestroy;
    /// <summary>
    /// Kept from the load constructor until InitReferencesFromSerializable can resolve colonistID,
    /// once every referenceable exists.
    /// </summary>
    Serializable mySerial;

    private const float duration = 150f;

    public DestroyFurnitureEvent(HumanAI colonist)
    {
        this.colonist = colonist;
        colonist.onFinishedDestruction.AddListener(FinishedDestruction);
        // Random.Range with int bounds excludes the upper bound, so the quota is 2, 3, 4 or 5.
        furnitureLeftToDestroy = UnityEngine.Random.Range(2, 6);
    }

    public DestroyFurnitureEvent(Serializable serial) : base(serial)
    {
        mySerial = serial;

        furnitureLeftToDestroy = serial.furnitureLeftToDestroy;
    }

    public override bool TryStartEvent(GameObject worldScripts, bool forceStart)
    {
        if(!colonist.alive || !colonist.conscious)
        {
            colonist.onFinishedDestruction.RemoveListener(FinishedDestruction);
            return false;
        }
        // The mood system may refuse the breakdown; returning false here only has to drop the
        // destruction listener that the constructor added.
        if(!colonist.thoughtSet.TriggerBadMood(colonist, ThoughtSet.ThoughtStringCategory.DestroyFurniture, this))
        {
            colonist.onFinishedDestruction.RemoveListener(FinishedDestruction);
            return false;
        }

        // These additions are mirrored by the removals in OnFinish; keep both in step, or the
        // colonist stays uncontrollable and idle after the event.
        colonist.uncontrollableReasons.Add(this);
        colonist.wontWorkReasons.Add(this);

        interactionController = new DestroyFurnitureInteractionController();
        colonist.decisionMaker.AddInteractionController(interactionController);

        worldScripts.GetComponent<TimeManager>().SetTimeState(TimeState.Normal, true, false);
        MessagePanel.ShowMessage(GameMessageType.BreakdownDestroyFurniture, colonist, HelpMenu.Page.None, null, null);

        GameStatsCollector.LogGameEvent("incident_destroy_furniture");

        return true;
    }

    protected override void UpdateImpl(GameObject worldScripts)
    {
        // Any one condition ends it: death, unconsciousness, more than 150 seconds since start, or
        // the colonist's thoughtSet no longer flagging a bad mood event.
        if (!colonist.alive || !colonist.conscious || timeSinceStart > duration || !colonist.thoughtSet.badMoodEvent)
        {
            Finish();
        }
    }

    public float GetTimeLeft()
    {
        // Can dip slightly below zero, because timeSinceStart grows by a whole frame before
        // UpdateImpl checks it; e.g. 149.99 plus a 0.02 frame gives -0.01.
        return duration - timeSinceStart;
    }

    protected override void OnFinish()
    {
        colonist.uncontrollableReasons.Remove(this);
        colonist.wontWorkReasons.Remove(this);
        colonist.onFinishedDestruction.RemoveListener(FinishedDestruction);

        colonist.decisionMaker.RemoveInteractionController(interactionController);

        colonist.thoughtSet.StopNegativeMood(colonist);

        GameStatsCollector.LogGameEvent("incident_end_destroy_furniture");
    }

    public override GameEventType GetEventType()
    {
        return GameEventType.DestroyFurniture;
    }

    public override string GetHumanReadableEventName()
    {
        return "incident_destroy_furniture";
        
    }

    public string GetColonistMoodDescription()
    {
        return Localization.GetText("colonistMoodDesc_destroyFurniture");
    }

    private void FinishedDestruction()
    {
        // Example: a quota of 3 reaches 0 on the third call, which stops the negative mood; later
        // calls before OnFinish go below zero and stop it again.
        --furnitureLeftToDestroy;
        if(furnitureLeftToDestroy <= 0)
        {
            colonist.thoughtSet.StopNegativeMood(colonist);
        }
    }

    public override GameEvent.Serializable GetSerializable()
    {
        return new Serializable(this);
    }

    public override void InitReferencesFromSerializable(Dictionary<long, Referenceable> references)
    {
        colonist = references[mySerial.colonistID] as HumanAI;
        // Redoes TryStartEvent's registrations on the resolved colonist without retriggering the
        // mood, message or time change, and restores the saved victim into a fresh controller.
        colonist.onFinishedDestruction.AddListener(FinishedDestruction);

        colonist.uncontrollableReasons.Add(this);
        colonist.wontWorkReasons.Add(this);

        interactionController = new DestroyFurnitureInteractionController();
        interactionController.InitReferencesFromSerializable(mySerial.interactionController, references);
        colonist.decisionMaker.AddInteractionController(interactionController);
    }

    [Serializable]
    public new class Serializable : GameEvent.Serializable
    {
        public long colonistID;
        public int furnitureLeftToDestroy;

        public DestroyFurnitureInteractionController.Serializable interactionController;

        public Serializable(DestroyFurnitureEvent e) : base(e)
        {
            colonistID = e.colonist.GetID();
            furnitureLeftToDestroy = e.furnitureLeftToDestroy;

            interactionController = new DestroyFurnitureInteractionController.Serializable(e.interactionController);
        }
    }
}
