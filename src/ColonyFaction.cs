using System;

/// <summary>
/// The player's colonists. Goblins are enemies; visitors decide for themselves whether they are
/// friends (a trader turns hostile when attacked).
/// </summary>
public class ColonyFaction : Faction
{
    public override FactionType GetFactionType()
    {
        return FactionType.Colony;
    }

    public override FactionRelationship GetFactionRelationship(Faction faction)
    {
        switch (faction.GetFactionType())
        {
            case FactionType.Colony:
                return FactionRelationship.Friendly;
            case FactionType.Goblins:
                return FactionRelationship.Aggressive;
        }
        return faction.GetFactionRelationship(this);
    }

    public override Faction.Serializable GetSerializable()
    {
        return new Serializable(this);
    }

    [Serializable]
    public new class Serializable : Faction.Serializable
    {
        public Serializable(ColonyFaction faction)
            : base(faction)
        {
        }
    }
}
