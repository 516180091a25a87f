using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Storage slot for one equipment item. The item stays assigned to the slot while its owner wears
/// it, so it comes back here when taken off; only its model leaves the slot.
/// </summary>
[Serializable]
public class EquipmentStorageModule : Module
{
    /// <summary>
    /// Storage shapes (EquipmentDescription.storageShape) this slot takes. An item lies on the
    /// child transform named after its shape, or on the furniture itself without such a child.
    /// </summary>
    public string[] storageShapes = new string[0];

    public Equipment equipment;

    private Dictionary<string, Transform> transforms;
    private GameObject storedModel;

    public Dictionary<string, Transform> storageTransforms
    {
        get
        {
            if (transforms == null)
            {
                transforms = new Dictionary<string, Transform>();
                foreach (string shape in storageShapes)
                {
                    Transform child = parent.GetTransform().Find(shape);
                    transforms[shape] = child != null ? child : parent.GetTransform();
                }
            }
            return transforms;
        }
    }

    /// <summary>
    /// Assigns the item to this slot, returning any other item to the colony stock first. With
    /// allowStacking the item is laid into the slot; without it the slot only becomes its home, as
    /// for an item a human wears when a save is loaded.
    /// </summary>
    public void PutInStorage(Equipment equipment, bool allowStacking)
    {
        if (this.equipment != null && this.equipment != equipment)
        {
            RemoveFromStorage();
        }
        this.equipment = equipment;
        equipment.SetPlacedOnFurniture(this);
        if (allowStacking)
        {
            ShowModel();
        }
    }

    /// <summary>
    /// Puts a new item of that name into the slot; the caller has taken it from the stock.
    /// </summary>
    public void PutInStorage(string equipmentName)
    {
        Equipment newEquipment = GameObject.FindWithTag("WorldScripts").GetComponent<EquipmentManager>().GetEquipment(equipmentName);
        PutInStorage(newEquipment, true);
    }

    /// <summary>
    /// Called when the item is equipped: its model leaves the slot, the assignment stays.
    /// </summary>
    public void TakeFromStorage()
    {
        HideModel();
    }

    /// <summary>
    /// Clears the slot. A lying item goes back to the colony stock; a worn item stays with its
    /// wearer and goes to the stock when taken off.
    /// </summary>
    public void RemoveFromStorage()
    {
        if (equipment == null)
        {
            return;
        }
        HideModel();
        equipment.SetPlacedOnFurniture(null);
        if (equipment.wornByHuman == null)
        {
            GameState.Instance.AddEquipment(equipment.equipmentName, 1);
        }
        equipment = null;
    }

    public override void OnDestroy()
    {
        RemoveFromStorage();
    }

    private void ShowModel()
    {
        HideModel();
        string shape = equipment.GetDescription().storageShape;
        Transform place = storageTransforms.ContainsKey(shape) ? storageTransforms[shape] : parent.GetTransform();
        storedModel = UnityEngine.Object.Instantiate(Equipment.LoadGameObject(equipment.equipmentName, true), place);
        storedModel.transform.localPosition = Vector3.zero;
        storedModel.transform.localRotation = Quaternion.identity;
    }

    private void HideModel()
    {
        if (storedModel != null)
        {
            UnityEngine.Object.Destroy(storedModel);
        }
        storedModel = null;
    }

    private bool Fits(Equipment item)
    {
        return storageShapes.Contains(item.GetDescription().storageShape);
    }

    public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        return new List<Interaction> { Interaction.Equip, Interaction.PlaceTool, Interaction.PlaceClothes };
    }

    /// <summary>
    /// Equip takes the lying item; PlaceTool and PlaceClothes put the actor's fitting worn item
    /// into the empty slot. Only the owner may use an owned slot.
    /// </summary>
    public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction = false)
    {
        if (objectInteraction)
        {
            yield break;
        }

        var restrictions = new List<InteractionRestriction>();
        if (parent.GetModule<OwnershipModule>() != null)
        {
            restrictions.Add(new InteractionRestrictionOwned());
        }

        if (equipment != null)
        {
            if (equipment.wornByHuman == null)
            {
                if (equipment.GetDescription().GetRequiredSkill() != Skill.Undefined)
                {
                    restrictions.Add(new InteractionRestrictionSkill(equipment.GetDescription().GetRequiredSkill()));
                }
                yield return new InteractionRestricted(Interaction.Equip, restrictions);
            }
            yield break;
        }

        if (actor.equipmentSet.actionEquipment != null && Fits(actor.equipmentSet.actionEquipment))
        {
            yield return new InteractionRestricted(Interaction.PlaceTool, restrictions);
        }
        if (actor.equipmentSet.clothingEquipment != null && Fits(actor.equipmentSet.clothingEquipment))
        {
            yield return new InteractionRestricted(Interaction.PlaceClothes, restrictions);
        }
    }

    /// <summary>
    /// Equipping itself is done by the human's equipment set; placing takes the worn item off,
    /// which returns it to this slot.
    /// </summary>
    public override bool Interact(Interaction interaction, HumanAI human)
    {
        if (interaction == Interaction.Equip)
        {
            return equipment != null;
        }
        if (interaction != Interaction.PlaceTool && interaction != Interaction.PlaceClothes)
        {
            return false;
        }

        bool weapon = interaction == Interaction.PlaceTool;
        Equipment worn = weapon ? human.equipmentSet.actionEquipment : human.equipmentSet.clothingEquipment;
        if (equipment != null || worn == null || !Fits(worn))
        {
            return false;
        }
        // The item leaves the slot it came from, which is then empty.
        if (worn.placedOnStorageModule != null)
        {
            worn.placedOnStorageModule.equipment = null;
        }
        worn.SetPlacedOnFurniture(this);
        human.equipmentSet.Unequip(weapon, human);
        return true;
    }
}
