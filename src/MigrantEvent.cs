using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.AI;

public class MigrantEvent : GameEvent
{
    public Furniture boat = null;
    public MigrantFaction migrantFaction = null;
    public float timeToLeave = 120;
    public float timeToLeaveFinal = 600;

    private MigrantEvent.Serializable mySerial;

    public MigrantEvent()
    {
    }

    public MigrantEvent(MigrantEvent.Serializable serial) : base(serial)
    {
        timeToLeave = serial.timeToLeave;
        timeToLeaveFinal = serial.timeToLeaveFinal;

        mySerial = serial;
    }

    public override GameEventType GetEventType()
    {
        return GameEventType.Migrant;
    }

    public override string GetHumanReadableEventName() { return "incident_migrant"; }

    public static bool HasTooManyColonists(HumanManager humanManager)
    {
        return (humanManager.GetColonistCount() >= 11);
    }

    public static bool AreExpectationsMet(HumanManager humanManager)
    {
        return humanManager.colonyFaction.GetLivingHumans().Where(x => !x.IsLockedUp()).All(x => x.expectations.IsReadyForImmigrants(x));
    }

    public override bool TryStartEvent(GameObject worldScripts, bool forceStart)
    {
        if (!forceStart)
        {
            if (HasTooManyColonists(worldScripts.GetComponent<HumanManager>()) || (!AreExpectationsMet(worldScripts.GetComponent<HumanManager>())) || (GameState.Instance.gameMode == GameMode.GameOver))
            {
                return false;
            }
        }

        AttentionManager attentionManager = worldScripts.GetComponent<AttentionManager>();

        if (!attentionManager.IsAttentionDrawn())
        {
            return false;
        }

        WorldCreator worldCreator = worldScripts.GetComponent<WorldCreator>();

        //Create a boat for migrants


        //Find a position for the boat
        CoastPoint coastPoint = default(CoastPoint);
        Vector3 boatPos = Vector3.zero;
        Quaternion boatRot = Quaternion.identity;

        if (!worldCreator.GetLandingForShip(FurnitureFactory.GetFurnitureDescription("boatTrader"), ref coastPoint, ref boatPos, ref boatRot))
        {
            return false;
        }

        HumanManager humanManager = worldScripts.GetComponent<HumanManager>();

        boat = FurnitureFactory.GetFurniture("boat", null);
        boat.SetPosition(boatPos);
        boat.SetRotation(boatRot);
        boat.SetIsPlaced(true);
        boat.SetIsBuilt(true);

        migrantFaction = humanManager.CreateFaction<MigrantFaction>(-1);
        migrantFaction.Init(boat.GetInteractable());

        SpawnMigrant(boatPos, humanManager);

        MessagePanel.ShowMessage(GameMessageType.MigrantsArrived, boat);

        GameStatsCollector.LogGameEvent("migrants_arrived");

        return true;
    }
        
    private void SpawnMigrant(Vector3 pos, HumanManager humanManager)
    {
        NavMeshHit navHit;
        if (NavMesh.SamplePosition(pos, out navHit, 10, humanManager.colonyFaction.GetLivingHumans().First().humanNavigation.GetAreaMask()))
        {
            pos = navHit.position;
        }

        HumanConfiguration config = new HumanConfiguration(HumanType.Colonist);
        humanManager.SpawnHuman(config, pos, migrantFaction, true, true);
    }

    protected override void UpdateImpl(GameObject worldScripts)
    {
        timeToLeave -= Time.deltaTime;
        timeToLeaveFinal -= Time.deltaTime;

        if (!migrantFaction.rejected && timeToLeave < 0)
        {
            migrantFaction.Reject();
        }

        if (timeToLeaveFinal < 0)
        {
            //Destroy stragglers
            foreach (HumanAI human in migrantFaction.GetLivingHumans().ToList())
            {
                worldScripts.GetComponent<HumanManager>().DestroyHuman(human);
            }
        }

        if (migrantFaction.GetLivingHumanCount() == 0)
        {
            boat.Destroy();
            this.Finish();
        }
    }

    public override GameEvent.Serializable GetSerializable()
    {
        return new MigrantEvent.Serializable(this);
    }

    public override void InitReferencesFromSerializable(Dictionary<long, Referenceable> references)
    {
        boat = references[mySerial.boatId] as Furniture;
        migrantFaction = references[mySerial.traderFactionId] as MigrantFaction;
    }

#if UNITY_EDITOR
    public void RemoveReferences()
    {
        boat.Destroy();
    }
#endif

    [Serializable]
    public class Serializable : GameEvent.Serializable
    {
        public long boatId;
        public long traderFactionId;

        public float timeToLeave = 240;
        public float timeToLeaveFinal = 1000;

        public Serializable(MigrantEvent e) : base(e)
        {
            timeToLeave = e.timeToLeave;
            timeToLeaveFinal = e.timeToLeaveFinal;

            boatId = e.boat.GetID();
            traderFactionId = e.migrantFaction.GetID();
        }
    }
}
