using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Creates and keeps every equipment item that is out of the colony stock, i.e. worn by a human or
/// placed in a storage slot, and saves those items.
/// </summary>
public class EquipmentManager : MonoBehaviour
{
    private List<Equipment> equipments = new List<Equipment>();

    /// <summary>
    /// Makes a new item of the given kind; the caller puts it on a human or into storage.
    /// </summary>
    public Equipment GetEquipment(string equipmentName)
    {
        var equipment = new Equipment(equipmentName);
        equipments.Add(equipment);
        return equipment;
    }

    /// <summary>
    /// Removes the item with its hand object; null (an empty slot) is ignored.
    /// </summary>
    public void DestroyEquipment(Equipment equipment)
    {
        if (equipment == null)
        {
            return;
        }
        equipments.Remove(equipment);
        if (equipment.componentInHand != null)
        {
            Destroy(equipment.componentInHand.gameObject);
        }
    }

    /// <summary>
    /// Recreates the saved items; each puts itself back on its wearer or storage, so humans and
    /// furniture must exist in references first.
    /// </summary>
    public void InitReferencesFromSerializable(EquipmentManager.Serializable serial, Dictionary<long, Referenceable> references)
    {
        foreach (var equipmentSerial in serial.equipments)
        {
            equipments.Add(new Equipment(equipmentSerial, references));
        }
    }

    [Serializable]
    public class Serializable
    {
        public List<Equipment.Serializable> equipments;

        public Serializable(EquipmentManager manager)
        {
            // Items returned to the stock are no longer valid; the stock counts them in GameState.
            equipments = manager.equipments.Where(x => x.IsValid()).Select(x => new Equipment.Serializable(x)).ToList();
        }
    }
}
