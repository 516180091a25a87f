// Tending: a farmer waters the field from the well, a promoted doctor bandages a wound.
using System.Linq;
using Xunit;

public partial class ColonistTests
{
    [Fact]
    public void FarmerWithACanFromTheRackWatersTheFieldFromTheWell()
    {
        Cheat("resourcesButton", "unlockEverythingButton");
        HumanAI farmer = Become(ProfessionType.Farmer, 0);
        Build("wellWood", 0.5f, 4.5f);
        SoilModule field = Build("farmTomatoSoil", 4.5f, 0.5f).GetModule<SoilModule>();
        // Last, so the order to own the rack also ends any idling (relax resumed after each talk).
        StockRack(farmer, Build("equipmentRackTool0", -3.5f, 0.5f), "Watering can");
        Assert.True(WaitFor(() => ((SoilModule.Serializable)field.GetModuleSerializable()).watered1, 300), string.Join(",", Colonists.Select(Doing)));
        Assert.Equal("wateringCan", farmer.equipmentSet.actionEquipment.equipmentName);
    }

    [Fact]
    public void DoctorPromotedInThePanelBandagesAKnockedOutBleedingColonist()
    {
        HumanAI doctor = Colonists.OrderBy(c => c.profession.GetProfessionLevel(ProfessionType.Doctor)).First(), patient = Colonists.First(c => c != doctor);
        Select(patient);
        Cheat("loseConsciousnessButton");
        doctor.traitSet.traits.Remove(TraitType.Dumb);
        Select(doctor);
        Become(ProfessionType.Doctor, 1);
        ProfPromote(doctor);
        Assert.True(doctor.profession.HasSkill(Skill.BandageWounds));
        // Knocked out and bleeding as after a lost fight (HumanAI.GetAttacked); the cheat menu has no wound.
        patient.effectSet.AddEffect(new HealthEffect(Effect.Type.Bleeding), patient);
        Assert.True(WaitFor(() => patient.effectSet.HasEffect(Effect.Type.Bandage), 180), Doing(doctor) + "");
        Assert.True(WaitFor(() => !patient.effectSet.HasEffect(Effect.Type.Bleeding), 15));
    }
}
