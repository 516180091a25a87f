/*
 * Picks the crop with the most infestable soil tiles, plus some random noise, infests about a
 * fifth of them, and keeps the event running until every tracked tile is cured or gone.
 * TryStartEvent builds the infested list, SpreadInfestation adds nearby tiles of the same
 * resource, and UpdateImpl prunes the list each tick and calls Finish once it is empty. On load,
 * the constructor that takes a Serializable keeps the record, and InitReferencesFromSerializable
 * must run afterwards to turn the stored furniture IDs back into soil modules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BugInfestationEvent : GameEvent {

    // CAREFUL: ADD SERIALIZATION FOR NEW VARIABLES

    private Resource infestedResource;
    private List<SoilModule> infestedModules;

    // Only for serialization
    [Serializable]
    public class Serializable : GameEvent.Serializable
    {
        public Resource infestedResource;
        public List<long> infestedModuleIDs;

        public Serializable(BugInfestationEvent e) : base(e)
        {
            this.infestedResource = e.infestedResource;
            // Modules are saved by the ID of their parent furniture, so loading resolves them
            // through the furniture and then its SoilModule.
            infestedModuleIDs = e.infestedModules.Select(x => x.parent.GetID()).ToList();
        }
    }


    BugInfestationEvent.Serializable mySerial;

    public BugInfestationEvent() {}

    public BugInfestationEvent(BugInfestationEvent.Serializable serial) : base(serial)
    {
        this.infestedResource = serial.infestedResource;

        mySerial = serial;
    }

    public override void InitReferencesFromSerializable(Dictionary<long, Referenceable> references)
    {
        // Every saved ID must be a key in references and map to a Furniture with a SoilModule.
        // This must run exactly once after the Serializable constructor, because mySerial is
        // cleared here and a second call would dereference null.
        infestedModules = mySerial.infestedModuleIDs.Select(x => (references[x] as Furniture).GetModule<SoilModule>()).ToList();
        mySerial = null; // don't need data anymore
    }

    public override GameEventType GetEventType()
    {
        return GameEventType.BugInfestation;
    }

    public override string GetHumanReadableEventName()
    {
        return "incident_bugInfestation";
    }

    protected override void OnFinish()
    {
        NotificationPanel.ShowNotification(NotificationMessage.BugInfestationOver);
		GameStatsCollector.LogGameEvent ("incident_end_bugInfestation");
    }

    protected override void UpdateImpl(GameObject worldScripts)
    {
        // Pruning before the count check lets a cure or demolished furniture end the event on the
        // same tick.
        infestedModules.RemoveAll(x => x.parent == null || !x.IsInfested()); // remove disappeared or cured

        if (infestedModules.Count == 0)
        {
            Finish();
            return;
        }
    }

    public override bool TryStartEvent(GameObject worldScripts, bool forceStart)
    {
        Dictionary<Resource, List<SoilModule>> contentOfResources = new Dictionary<Resource, List<SoilModule>>();

        if (!FurnitureFactory.HasModules<SoilModule>())
        {
            return false;
        }

        // Sum all soil tiles for every resource
        foreach(SoilModule s in FurnitureFactory.GetModules<SoilModule>())
        {
            // Every resource gets an entry even if none of its tiles can be infested, so such a
            // resource can still be picked and is then rejected by the minimum-size check below.
            if(!contentOfResources.ContainsKey(s.GetResource()))
            {
                contentOfResources[s.GetResource()] = new List<SoilModule>();
            }

            if(s.CanBeInfested()) // Plants are planted, not grown
            {
                contentOfResources[s.GetResource()].Add(s);
            }
        }

        System.Random rand = new System.Random ();
        // Each count gets a Unity random bonus of 0 to 9, so the largest crop does not always win:
        // 12 eligible tiles lose to 8 when the smaller crop's bonus is more than 4 higher.
        var mostGrownResource = Extensions.MaxBy(contentOfResources, x => x.Value.Count + UnityEngine.Random.Range (0, 10));

        if(mostGrownResource.Value == null)
        {
            return false;
        }
        // Choose resource with the most planted tiles
        infestedResource = mostGrownResource.Key;

        // Infest 20%, at least a few tiles
        List<SoilModule> tiles = mostGrownResource.Value;
        // Rounding 20% means 7 tiles give 1.4, which rounds to 1 and aborts, while 8 tiles give
        // 1.6, which rounds to 2, so at least 8 eligible tiles are needed.
        int toInfest = Mathf.RoundToInt(tiles.Count * 0.2f);
        if(toInfest < 2)
        {
            return false;
        }

        infestedModules = new List<SoilModule>();

        // Ordering by random keys shuffles the tiles, and the loop stops when toInfest reaches
        // zero, so exactly the rounded count is infested.
        foreach(SoilModule m in tiles.OrderBy(x => rand.Next()))
        {
            if(toInfest == 0)
            {
                break;
            }

            m.Infest(this);
            infestedModules.Add(m);

            toInfest -= 1;
        }

        // The 20% check guarantees at least two entries here, so index 0 exists.
        MessagePanel.ShowMessage(GameMessageType.BugInfestation, infestedModules[0].parent);
        return true;
    }

    public void SpreadInfestation(Vector3 location)
    {
        foreach(SoilModule s in FurnitureFactory.GetModules<SoilModule>())
        {
            // Compares squared distance with 2.5 squared to avoid a square root. Each tile of the
            // infested resource within 2.5 units has a 50% chance to be infested.
            if(s.GetResource() == infestedResource && Vector3.SqrMagnitude(location - s.parent.GetPosition()) < 2.5f*2.5f && UnityEngine.Random.Range(0f, 1f) < 0.5f)
            {
                s.Infest(this);
                infestedModules.Add(s);
            }
        }
    }

    public override GameEvent.Serializable GetSerializable()
    {
        return new Serializable(this);
    }
}
