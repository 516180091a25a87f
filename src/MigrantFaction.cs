using System;
using System.Collections.Generic;

/// <summary>
/// Newcomers who arrived by boat and wait to be accepted into the colony. Rejected (or attacked)
/// migrants go back to their boat and leave.
/// </summary>
public class MigrantFaction : Faction, VisitorFaction
{
    public bool rejected { get; private set; }
    private Interactable boat;

    /// <summary>
    /// The migrants own the furniture boat they came with.
    /// </summary>
    public void Init(Interactable boat)
    {
        this.boat = boat;
        if (boat != null && boat.IsValid() && boat is FurnitureInteractable)
        {
            boat.GetPrimaryHolder<Furniture>().SetOwner(this);
        }
    }

    public void Reject()
    {
        rejected = true;
        if (humans.Count > 0)
        {
            NotificationPanel.ShowNotification(NotificationMessage.MigrantsAreLeaving, humans[0]);
        }
    }

    public override FactionType GetFactionType()
    {
        return FactionType.Migrants;
    }

    public override FactionRelationship GetFactionRelationship(Faction faction)
    {
        return faction.GetFactionType() == FactionType.Goblins ? FactionRelationship.Aggressive : FactionRelationship.Friendly;
    }

    public bool IsLeaving()
    {
        return rejected;
    }

    /// <summary>
    /// A boat that is no longer valid is dropped, so callers and saving never see it.
    /// </summary>
    public Interactable GetBoat()
    {
        if (boat != null && !boat.IsValid())
        {
            boat = null;
        }
        return boat;
    }

    public void AttackedByColony()
    {
        if (!rejected)
        {
            Reject();
        }
    }

    /// <summary>
    /// Colonists may accept or reject a conscious migrant until the group has been rejected.
    /// </summary>
    public override List<InteractionRestricted> GetInteractions(HumanAI interactionTargetHuman)
    {
        var interactions = new List<InteractionRestricted>();
        if (!rejected && interactionTargetHuman.conscious)
        {
            interactions.Add(new InteractionRestricted(Interaction.AcceptMigrants));
            interactions.Add(new InteractionRestricted(Interaction.RejectMigrants));
        }
        return interactions;
    }

    /// <summary>
    /// Accepting moves the whole group into the colony and ends this faction.
    /// </summary>
    public override bool Interact(Interaction interaction, HumanAI interactionTargetHuman)
    {
        if (rejected || !interactionTargetHuman.conscious)
        {
            return false;
        }
        if (interaction == Interaction.AcceptMigrants)
        {
            humanManager.AddFactionToColony(this);
            return true;
        }
        if (interaction == Interaction.RejectMigrants)
        {
            Reject();
            return true;
        }
        return false;
    }

    public override Faction.Serializable GetSerializable()
    {
        return new Serializable(this);
    }

    public override void InitFromSerialization(Faction.Serializable serial)
    {
        base.InitFromSerialization(serial);
        rejected = (serial as MigrantFaction.Serializable).rejected;
    }

    public override void InitReferencesFromSerializable(Faction.Serializable serial, Dictionary<long, Referenceable> references)
    {
        base.InitReferencesFromSerializable(serial, references);
        long boatId = (serial as MigrantFaction.Serializable).boatId;
        // An id of 0 means no boat was saved.
        if (boatId > 0)
        {
            Init((references[boatId] as InteractableHolder).GetInteractable());
        }
    }

    [Serializable]
    public new class Serializable : Faction.Serializable
    {
        public bool rejected;
        public long boatId;

        public Serializable(MigrantFaction faction)
            : base(faction)
        {
            rejected = faction.rejected;
            boatId = faction.GetBoat() == null ? 0 : faction.GetBoat().GetGameRepresentationID();
        }
    }
}
