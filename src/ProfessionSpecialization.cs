/*
 * Defines value types that describe professions: an equality comparer for ProfessionType, a
 * profession paired with a level, and a specialization with an active flag and a localized name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct ProfessionTypeComparer : IEqualityComparer<ProfessionType>
{
    public bool Equals(ProfessionType x, ProfessionType y)
    {
        return x == y;
    }

    public int GetHashCode(ProfessionType obj)
    {
        // Hashes by the enum's underlying integer, so equal values always hash alike.
        return (int) obj;
    }
}
public struct SkillUnlockLevel
{
    public ProfessionType profession;
    public int level;

    public SkillUnlockLevel(ProfessionType profession, int level)
    {
        this.profession = profession;
        this.level = level;
    }
}
[Serializable]
public struct ProfessionSpecialization
{
    public enum Type
    {
        /// <summary>
        /// Members take implicit consecutive integers, so inserting one mid-list shifts the value
        /// of every later member.
        /// </summary>
        None,
        
        CraftsmanCarpenting,
        CraftsmanTailoring,
        CraftsmanMasonry,
        CraftsmanForging,
        
        MinerStone,
        MinerIronOre,
        MinerCrystal,
        
        FarmerTendToFields,
        FarmerCook,
        FarmerCotton,
        FarmerApples,
        
        DoctorTendToPatients,
        DoctorProduceMedicine,
        DoctorBuryDead,
        DoctorBrewBeer,

        ScholarAnalyzeCrystals,
    }
    /// <summary>
    /// Specialization type of the unit. Not always equal to the profession type because some types may be subtypes (i.e. of the Farm)
    /// </summary>
    public Type type;
    public bool active;

    public ProfessionSpecialization(Type type, bool active)
    {
        this.type = type;
        this.active = active;
    }
    
    public string GetName()
    {
        // Builds the localization key from the member name, e.g. FarmerCook gives
        // professionSpecialization_FarmerCook.
        return Localization.GetText($"professionSpecialization_{type.ToString()}");
    }
}
