/*
 * A visiting trader faction that may own a boat, stays friendly to the colony until attacked, and
 * offers trading while it is neither leaving nor attacked. Being attacked also sets it leaving.
 * Loading takes two steps: InitFromSerialization restores the leaving flag and offers, then
 * InitReferencesFromSerializable resolves the boat from a saved ID once the reference map exists.
 * A boat ID of 0 means the faction has no boat.
 */
using UnityEngine;
using System.Collections.Generic;

public class TraderFaction : Faction, VisitorFaction
{
    public bool wasAttackedByColony = false;
    public bool isLeaving {get;private set;}
    private Interactable boat;
    public TraderOffers offers;

    public void Init(Interactable boat) 
    {
        this.boat = boat;
        // Boat may be null. Ownership is claimed only when the boat is a valid furniture
        // interactable.
        if (boat != null && boat.IsValid() && boat is FurnitureInteractable)
        {
            boat.GetPrimaryHolder<Furniture>().SetOwner(this);
        }
        offers = new TraderOffers();
    }

    public override FactionRelationship GetFactionRelationship(Faction faction) 
    {
        switch (faction.GetFactionType()) 
        {
            case FactionType.Colony:
                // Only an attack flips the colony from friendly to aggressive. Goblins are always
                // hostile, and any other faction type is friendly.
                return wasAttackedByColony ? FactionRelationship.Aggressive : FactionRelationship.Friendly;

            case FactionType.Goblins:
                return FactionRelationship.Aggressive;
        }
        
        return FactionRelationship.Friendly;
    }

    public void SetLeaving()
    {
        isLeaving = true;
        // The notification is anchored to the first member, so it is skipped for a faction with no
        // humans.
        if (humans.Count > 0)
        {
            NotificationPanel.ShowNotification(NotificationMessage.TraderIsLeaving, humans[0]);
        }
    }

    public void AttackedByColony()
    {
        SetLeaving();
        wasAttackedByColony = true;
    }

    public bool IsLeaving()
    {
        return isLeaving;
    }

    public Interactable GetBoat()
    {
        // Drops a boat that is no longer valid, so later calls and saving see null.
        if (boat != null && !boat.IsValid())
        {
            boat = null;
        }
        return boat;
    }

    public override FactionType GetFactionType()
    {
        return FactionType.Trader;
    }

    #region Interactions
    public override List<InteractionRestricted> GetInteractions(HumanAI interactionTargetHuman)
    {
        var interactions = new List<InteractionRestricted>();
        // Trade is listed only while the trader is not leaving, has not been attacked and the
        // target is conscious.
        if (!isLeaving && !wasAttackedByColony && interactionTargetHuman.conscious)
        {
            interactions.Add(new InteractionRestricted(Interaction.Trade));
        }
        return interactions;
    }

    public override bool Interact(Interaction interaction, HumanAI interactionTargetHuman)
    {
        if (interaction == Interaction.Trade)
        {
            // Repeats the listing checks, so a Trade request returns false in any state where
            // Trade would not be offered.
            if (isLeaving || wasAttackedByColony || !interactionTargetHuman.conscious)
            {
                return false;
            }
            TradePanel.OpenStatic(offers);
            return true;
        }
        return false;
    }
    #endregion

    public override Faction.Serializable GetSerializable()
    {
        return new Serializable(this);
    }

    public override void InitFromSerialization(Faction.Serializable serial)
    {
        base.InitFromSerialization(serial);
        var traderSerializable = serial as TraderFaction.Serializable;
        isLeaving = traderSerializable.isLeaving;
        offers = traderSerializable.offers;
    }

    public override void InitReferencesFromSerializable(Faction.Serializable serial, Dictionary<long, Referenceable> references)
    {
        base.InitReferencesFromSerializable(serial, references);
        var traderSerializable = serial as TraderFaction.Serializable;
        // IDs of 0 or below mean no boat was saved.
        if (traderSerializable.boatId > 0)
        {
            boat = (references[traderSerializable.boatId] as InteractableHolder).GetInteractable();
            if (boat is FurnitureInteractable)
            {
                boat.GetPrimaryHolder<Furniture>().SetOwner(this);
            }
        }
    }

    [System.Serializable]
    public new class Serializable : Faction.Serializable
    {
        public bool isLeaving;
        public long boatId;
        public TraderOffers offers;
        
        public Serializable(TraderFaction faction)
            : base(faction)
        {
            isLeaving = faction.isLeaving;
            // Goes through GetBoat, so an invalid boat is saved as 0.
            boatId = faction.GetBoat() == null ? 0 : faction.GetBoat().GetGameRepresentationID();
            offers = faction.offers;
        }
    }
}
