/*
 * Runs a trader visit as a game event. Starting it places a trader boat at a free landing, creates
 * a trader faction tied to the boat's interactable, spawns one trader carrying trader gear and
 * posts an arrival message. Each update counts down two timers: the first tells the faction to
 * leave, and the second removes any traders still present. As soon as the faction has no living
 * humans, the boat is destroyed and the event finishes. When the event is loaded from a save, the
 * timers come from the serialized copy, and the boat and faction are resolved by ID in
 * InitReferencesFromSerializable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Deals with the trading faction
/// </summary>
public class TraderEvent : GameEvent
{
    public static readonly Vector3 shipOffset = new Vector3(0, -0.6f, 0);

    public Furniture boat;
    public TraderFaction traderFaction;
    private Serializable mySerial;

    /// <summary>
    /// Time to stay in the settlement
    /// </summary>
    public float timeToLeave = 240f;

    /// <summary>
    /// Time until the event gets removed from game
    /// </summary>
    public float timeToLeaveFinal = 1000f;

    public TraderEvent() : base()
    {
    }

    public TraderEvent(Serializable serial) : base(serial)
    {
        // The serialized record is kept so that its IDs can be resolved once every referenced
        // object exists.
        timeToLeave = serial.timeToLeave;
        timeToLeaveFinal = serial.timeToLeaveFinal;
        mySerial = serial;
    }

    public override GameEventType GetEventType()
    {
        return GameEventType.Trader;
    }

    public override string GetHumanReadableEventName()
    {
        return "incident_trader";
    }

    /// <summary>
    /// Looks for unoccupied dock and spawns ship
    /// </summary>
    public override bool TryStartEvent(GameObject worldScripts, bool forceStart)
    {
        // The start is refused during game over, when the attention manager reports no drawn
        // attention, or when no landing fits the boat; in those cases nothing is created.
        if (GameState.Instance.gameMode == GameMode.GameOver)
        {
            return false;
        }

        AttentionManager attentionManager = worldScripts.GetComponent<AttentionManager>();
        if (!attentionManager.IsAttentionDrawn())
        {
            return false;
        }

        // Find a place for the boat
        CoastPoint landingPoint = new CoastPoint();
        Vector3 tpos = Vector3.zero;
        Quaternion trot = Quaternion.identity;
        WorldCreator worldCreator = worldScripts.GetComponent<WorldCreator>();
        FurnitureDescription boatDescription = FurnitureFactory.GetFurnitureDescription("boatTrader");
        // On success, fills tpos and trot with the boat's position and rotation through the ref
        // parameters.
        bool landingFound = worldCreator.GetLandingForShip(boatDescription, ref landingPoint, ref tpos, ref trot);
        if (!landingFound)
        {
            return false;
        }

        // Create ship
        boat = FurnitureFactory.GetFurniture("boatTrader");
        boat.SetPosition(tpos);
        boat.SetRotation(trot);
        boat.SetIsPlaced(true);
        boat.SetIsBuilt(true);

        // Create trader faction
        HumanManager humanManager = worldScripts.GetComponent<HumanManager>();
        traderFaction = humanManager.CreateFaction<TraderFaction>(-1);
        traderFaction.Init(boat.GetInteractable());
        SpawnTrader(tpos, humanManager, worldScripts.GetComponent<EquipmentManager>());

        // Show the message that you have received a trader
        MessagePanel.ShowMessage(GameMessageType.TraderArrived, boat);

        return true;
    }

    private void SpawnTrader(Vector3 pos, HumanManager humanManager, EquipmentManager equipmentManager)
    {
        // Adjust position to the navmesh
        NavMeshHit hit;
        // The first living colonist only supplies a navmesh area mask, and First throws if the
        // colony has no living humans.
        HumanAI otherHuman = humanManager.colonyFaction.GetLivingHumans().First();
        // Snaps the spawn point to the nearest navmesh position within 10 units; if none is found,
        // the original position is kept.
        if (NavMesh.SamplePosition(pos, out hit, 10f, otherHuman.humanNavigation.GetAreaMask()))
        {
            pos = hit.position;
        }

        HumanAI trader = humanManager.SpawnHuman(new HumanConfiguration(HumanType.Colonist), pos, traderFaction, true, true);
        Equipment tent = equipmentManager.GetEquipment("traderGear");
        trader.equipmentSet.Equip(tent, trader);
    }

    protected override void UpdateImpl(GameObject worldScripts)
    {
        // Both timers run down by frame time from their starting values, so a new event waits 240
        // seconds before leaving and 1000 seconds before forced removal.
        timeToLeave -= Time.deltaTime;
        timeToLeaveFinal -= Time.deltaTime;
        // The isLeaving check means SetLeaving is only called while the faction is not already
        // leaving.
        if (!traderFaction.isLeaving && timeToLeave < 0f)
        {
            // Trader leaves
            traderFaction.SetLeaving();
        }
        if (timeToLeaveFinal < 0f)
        {
            // Iterates a copy made by ToList, not the live collection, while the humans are
            // destroyed.
            foreach (HumanAI human in traderFaction.GetLivingHumans().ToList())
            {
                worldScripts.GetComponent<HumanManager>().DestroyHuman(human);
            }
        }

        // This is checked on every update, so the event ends whenever the last trader is gone, not
        // only after the final timeout.
        if (traderFaction.GetLivingHumanCount() == 0)
        {
            boat.Destroy();
            Finish();
        }
    }

    public override GameEvent.Serializable GetSerializable()
    {
        return new Serializable(this);
    }

    public override void InitReferencesFromSerializable(Dictionary<long, Referenceable> references)
    {
        // The indexer throws if an ID is missing, and the as casts give null if a referenced
        // object has a different type.
        boat = references[mySerial.boatId] as Furniture;
        traderFaction = references[mySerial.traderFactionId] as TraderFaction;
    }

    [Serializable]
    public class Serializable : GameEvent.Serializable
    {
        public long boatId;
        public long traderFactionId;
        /// <summary>
        /// These defaults match TraderEvent's own, and the constructor replaces them with the
        /// event's current values.
        /// </summary>
        public float timeToLeave = 240f;
        public float timeToLeaveFinal = 1000f;

        public Serializable(TraderEvent e) : base(e)
        {
            timeToLeave = e.timeToLeave;
            timeToLeaveFinal = e.timeToLeaveFinal;
            // Requires boat and traderFaction to be set, which is done by either TryStartEvent or
            // InitReferencesFromSerializable.
            boatId = e.boat.GetID();
            traderFactionId = e.traderFaction.GetID();
        }
    }
}
