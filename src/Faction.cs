using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A group of humans with one attitude towards other factions. HumanManager creates factions (it
/// sets ID and humanManager) and adds the humans; members are not saved with the faction but
/// re-added when the humans are loaded.
/// </summary>
public abstract class Faction : Referenceable
{
    public long ID;
    public HumanManager humanManager;

    /// <summary>
    /// Members, dead ones included until they are removed from the game.
    /// </summary>
    protected List<HumanAI> humans = new List<HumanAI>();

    public abstract FactionType GetFactionType();

    public abstract FactionRelationship GetFactionRelationship(Faction faction);

    public abstract Faction.Serializable GetSerializable();

    public long GetID()
    {
        return ID;
    }

    public void AddHuman(HumanAI human)
    {
        humans.Add(human);
    }

    public void RemoveHuman(HumanAI human)
    {
        humans.Remove(human);
    }

    public void RemoveAllHumans()
    {
        humans.Clear();
    }

    /// <summary>
    /// The live member list, not a copy.
    /// </summary>
    public List<HumanAI> GetHumans()
    {
        return humans;
    }

    public List<HumanAI> GetLivingHumans()
    {
        return humans.Where(x => x.alive).ToList();
    }

    public int GetLivingHumanCount()
    {
        return humans.Count(x => x.alive);
    }

    /// <summary>
    /// Interactions other humans get on a member of this faction.
    /// </summary>
    public virtual List<InteractionRestricted> GetInteractions(HumanAI interactionTargetHuman)
    {
        return new List<InteractionRestricted>();
    }

    public virtual bool Interact(Interaction interaction, HumanAI interactionTargetHuman)
    {
        return false;
    }

    public virtual void InitFromSerialization(Faction.Serializable serial)
    {
        ID = serial.ID;
    }

    public virtual void InitReferencesFromSerializable(Faction.Serializable serial, Dictionary<long, Referenceable> references)
    {
    }

    [Serializable]
    public class Serializable
    {
        public long ID;

        public Serializable(Faction faction)
        {
            ID = faction.GetID();
        }
    }
}
