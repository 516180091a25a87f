using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class PartyEvent : GameEvent
{
    public const int partyCostCoins = 100;

    public PartyModule partyCenterModule = null;
    public PartyEvent.Serializable mySerial;

    public float timeLeft { get; private set; }

    public override GameEventType GetEventType()
    {
        return GameEventType.Party;
    }

    public PartyEvent(PartyModule partyCenterModule)
    {
        this.partyCenterModule = partyCenterModule;
    }

    public PartyEvent(PartyEvent.Serializable serial)
    {
        timeLeft = serial.timeLeft;
        mySerial = serial;
    }

    public override void Start()
    {
        MusicManager.RequestTheme(this, MusicManager.MusicTheme.Party);

        NotificationPanel.ShowNotification(NotificationMessage.Party, partyCenterModule.parent, true);
    }

    public override string GetHumanReadableEventName()
    {
        return "incident_party";
    }

    public override bool TryStartEvent(GameObject worldScripts, bool forceStart)
    {
        GameState.Instance.AddResource(Resource.Coins, -partyCostCoins);

        foreach (HumanAI human in worldScripts.GetComponent<HumanManager>().colonyFaction.GetLivingHumans())
        {
            human.AbortInteractionsWhere(x => Interactable.IsIdle(x.interaction) || Interactable.IsWork(x.interaction) || Interactable.IsSleeping(x.interaction));
            human.partyPoints = 0;
        }

        foreach (HumanAI human in worldScripts.GetComponent<HumanManager>().GetHumans().Where(x => x.alive))
        {
            human.partyPoints = 0;
        }

        partyCenterModule.SetPartyEvent(this);

        timeLeft = 180f;

        this.Start();
        return true;
    }

    public Vector3 GetPartyPosition()
    {
        return partyCenterModule.parent.GetPosition();
    }

    protected override void UpdateImpl(GameObject worldScripts)
    {
        if (!partyCenterModule.parent.IsValid() || worldScripts.GetComponent<HumanManager>().colonyFaction.GetLivingHumans().All(x => x.controlMode == ControlMode.Combat))
        {
            Finish();
            return;
        }

        timeLeft -= Time.deltaTime;

        if (timeLeft < 0)
        {
            Finish();
        }
    }

    public override void OnDestroy()
    {
        MusicManager.UnrequestTheme(this);
    }

    protected override void OnFinish()
    {
        partyCenterModule.SetPartyEvent(null);

        MusicManager.UnrequestTheme(this);

        foreach (HumanAI human in GameObject.FindWithTag("WorldScripts").GetComponent<HumanManager>().GetHumans().Where(x => x.alive))
        {
            if (human.partyPoints >= 4)
            {
                human.thoughtSet.AddThought(new TimedThought(Thought.Type.HadFunAtParty, human), human);
            }
        }
    }

    public override GameEvent.Serializable GetSerializable()
    {
        return new PartyEvent.Serializable(this);
    }

    public override void InitReferencesFromSerializable(Dictionary<long, Referenceable> references)
    {
        partyCenterModule = (references[mySerial.partyCenterID] as Furniture).GetModule<PartyModule>();
        partyCenterModule.SetPartyEvent(this);
        mySerial = null;
    }

#if UNITY_EDITOR
    public void RemoveReferences()
    {
        if (partyCenterModule != null)
        {
            if (partyCenterModule.partyEvent == this)
            {
                partyCenterModule.partyEvent = null;
            }
        }
    }
#endif

    [Serializable]
    public class Serializable : GameEvent.Serializable
    {
        public long partyCenterID;
        public float timeLeft;

        public Serializable(PartyEvent e) : base(e)
        {
            partyCenterID = e.partyCenterModule.parent.GetID();
            timeLeft = e.timeLeft;
        }
    }
}
