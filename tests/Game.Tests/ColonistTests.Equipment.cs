// Equipment: tool racks owned, stocked from the status panel's
// overview, equipped by choice or by order, put away and taken off.
using System.Linq;
using UnityEngine;
using Xunit;

public partial class ColonistTests
{
    // The colonist takes ownership of the rack; the rack's status panel stocks it from the overview.
    void StockRack(HumanAI owner, Furniture rack, string equipment)
    {
        Select(owner);
        Order(rack.GetPosition().x - spawn.x, rack.GetPosition().z - spawn.z, "Take ownership");
        Assert.True(WaitFor(() => rack.GetModule<OwnershipModule>().owner == owner, 30));
        SelectFurniture(rack);
        Assert.Contains("equipmentStoragePanel/ownerNameText: " + owner.GetFullName(), Play.Screen());
        GameObject.Find("Canvas/FurnitureStatusPanel/equipmentStoragePanel/equipmentOverview").GetComponentsInChildren<EquipmentDetailPanel>().First(p => p.title.text == equipment).button.onClick.Invoke();
    }

    [Fact]
    public void OwnerOfAStockedRackEquipsItsToolAndThePanelShowsIt()
    {
        Cheat("resourcesButton");
        Furniture rack = Build("equipmentRackTool0", 4.5f, 0.5f);
        HumanAI h = Colonists[0];
        StockRack(h, rack, "Watering can");
        Assert.Equal("wateringCan", rack.GetModule<EquipmentStorageModule>().equipment.equipmentName);
        Assert.Equal(0, GameState.Instance.GetEquipment("wateringCan"));
        // Nobody orders it: the owner fetches the tool.
        Assert.True(WaitFor(() => h.equipmentSet.actionEquipment?.equipmentName == "wateringCan", 60));
        Select(h);
        Play.Do("click Canvas/CharacterPanel/InfoSelectionPanel/equipmentButton", "frames 1");
        Assert.Contains("CharacterEquipmentPanel/weaponNameText: Watering can", Play.Screen());
        // Cleared, the rack no longer holds it; the can stays worn.
        SelectFurniture(rack);
        Play.Do("click Canvas/FurnitureStatusPanel/equipmentStoragePanel/equipmentClearButton");
        Assert.Null(rack.GetModule<EquipmentStorageModule>().equipment);
        Assert.Same(h, h.equipmentSet.actionEquipment.wornByHuman);
    }

    [Fact]
    public void ToolEquippedByOrderIsPutAwayAndTakenFromTheUnconscious()
    {
        Cheat("resourcesButton");
        Furniture rack = Build("equipmentRackTool0", 4.5f, 0.5f), other = Build("equipmentRackTool0", -3.5f, 0.5f);
        HumanAI h = Colonists[0], helper = Colonists[1];
        StockRack(h, rack, "Watering can");
        Select(h);
        Order(4.5f, 0.5f, "Equip");
        Assert.Equal(Interaction.Equip, Doing(h));
        Assert.True(WaitFor(() => h.equipmentSet.actionEquipment != null, 60));

        // Put away in the other rack, which it then belongs to.
        Order(-3.5f, 0.5f, "Take ownership");
        Assert.True(WaitFor(() => other.GetModule<OwnershipModule>().owner == h, 30));
        Order(-3.5f, 0.5f, "Put tool away");
        Assert.True(WaitFor(() => h.equipmentSet.actionEquipment == null, 30));
        Assert.Null(rack.GetModule<EquipmentStorageModule>().equipment);
        Assert.Equal("wateringCan", other.GetModule<EquipmentStorageModule>().equipment.equipmentName);

        // Fetched again, then taken off the unconscious owner (away from the rack, where a click
        // finds them) by another colonist: back to the rack.
        Assert.True(WaitFor(() => h.equipmentSet.actionEquipment != null, 60));
        Order(0.5f, -4f, "Go here");
        Assert.True(WaitFor(() => Vector3.Distance(h.GetPosition(), spawn + new Vector3(0.5f, 0, -4f)) < 1f, 30));
        Cheat("loseConsciousnessButton");
        Select(helper);
        Order(h.GetPosition().x - spawn.x, h.GetPosition().z - spawn.z, "Remove equipment");
        Assert.True(WaitFor(() => h.equipmentSet.actionEquipment == null, 30));
        Assert.Null(other.GetModule<EquipmentStorageModule>().equipment.wornByHuman);
    }
}
