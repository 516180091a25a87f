using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Goblins of one camp, hostile to everyone but goblins. Its members gather around centerPosition.
/// </summary>
public class GoblinFaction : Faction
{
    public Vector3 centerPosition;

    public override FactionType GetFactionType()
    {
        return FactionType.Goblins;
    }

    public override FactionRelationship GetFactionRelationship(Faction faction)
    {
        return faction.GetFactionType() == FactionType.Goblins ? FactionRelationship.Friendly : FactionRelationship.Aggressive;
    }

    /// <summary>
    /// True when a living member carries a weapon or armor.
    /// </summary>
    public bool HasAdvancedWeapons()
    {
        return GetLivingHumans().Any(x => x.equipmentSet.HasSomeEquipment());
    }

    public override Faction.Serializable GetSerializable()
    {
        return new Serializable(this);
    }

    public override void InitFromSerialization(Faction.Serializable serial)
    {
        base.InitFromSerialization(serial);
        centerPosition = (serial as GoblinFaction.Serializable).centerPosition.toVector3();
    }

    [Serializable]
    public new class Serializable : Faction.Serializable
    {
        public Vector3Serializable centerPosition;

        public Serializable(GoblinFaction faction)
            : base(faction)
        {
            centerPosition = new Vector3Serializable(faction.centerPosition);
        }
    }
}
