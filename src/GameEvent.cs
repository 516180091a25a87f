/*
 * Serves as the base for timed incidents held in IncidentManager's currentEvents. A new event
 * takes a fresh ID from GameState; a loaded one restores its ID, elapsed time and finished flag.
 * Update adds frame time to timeSinceStart and calls the subclass's UpdateImpl until Finish has
 * run. Finish runs OnFinish cleanup before setting the flag, after which IncidentManager drops the
 * event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class GameEvent : Referenceable
{
    protected float timeSinceStart = 0f;
    bool finished = false;
    long ID;

    public abstract GameEventType GetEventType();
    public abstract bool TryStartEvent(GameObject worldScripts, bool forceStart);

    public abstract Serializable GetSerializable();

    public abstract string GetHumanReadableEventName();

    public GameEvent()
    {
        ID = GameState.Instance.GetNextID();
    }

    public GameEvent(Serializable serial)
    {
        timeSinceStart = serial.timeSinceStart;
        finished = serial.finished;

        ID = serial.ID;
    }

    public bool TryStartEvent(GameObject worldScripts)
    {
        // The one-argument form never forces; scheduled and mood events use it, while parties and
        // cheats pass true.
        return TryStartEvent(worldScripts, false);
    }

    public virtual void Start()
    {

    }

    public void Update(GameObject worldScripts)
    {
        if(finished)
        {
            return;
        }

        timeSinceStart += Time.deltaTime;

        UpdateImpl(worldScripts);
    }

    protected virtual void UpdateImpl(GameObject worldScripts)
    {

    }

    public virtual void InitReferencesFromSerializable(Dictionary <long, Referenceable> references)
    {

    }

    public bool IsFinished()
    {
        return finished;
    }

    public void Finish()
    {
        OnFinish();

        finished = true;
    }

    protected virtual void OnFinish()
    {

    }

    public virtual void OnDestroy()
    {
    }

    [Serializable]
    public abstract class Serializable
    {
        public float timeSinceStart;
        public bool finished;
        public GameEventType type;

        public long ID;

        public Serializable(GameEvent e)
        {
            timeSinceStart = e.timeSinceStart;
            finished = e.finished;
            // type records the concrete kind, but loading picks the class to rebuild from the
            // serializable's runtime class.
            type = e.GetEventType();
            ID = e.ID;
        }
    }

    public long GetID()
    {
        return ID;
    }
}
