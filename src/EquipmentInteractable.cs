/*
 * Adapts an equipment component to the interactable interface: the constructor stores the
 * component and registers the instance, and every later query reads from that component. Icons,
 * never-registered interactions and the interactions offered to an actor all come from the
 * component's equipment. Position, game object, validity, ID and the serialized form come from the
 * component itself, which is saved only as its ID.
 */
using UnityEngine;
using System.Collections.Generic;

public class EquipmentInteractable : Interactable
{
    public EquipmentComponent equipmentComponent;

    public EquipmentInteractable(EquipmentComponent equipmentComponent)
    {
        this.equipmentComponent = equipmentComponent;
        RegisterInteractable();
    }

    public override T GetPrimaryHolder<T>()
    {
        // Hands back the component only when it is of the requested type; any other request yields
        // default(T).
        if (equipmentComponent is T)
        {
            return equipmentComponent as T;
        }
        return default(T);
    }
    public override Sprite GetInteractionIcon(Interaction interaction)
    {
        return equipmentComponent.equipment.GetDescription().GetSprite();
    }
    public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        return equipmentComponent.equipment.GetEverPossibleInteractions();
    }
    public override IEnumerable<InteractionRestricted> GetInteractionsImpl(HumanAI actor, bool issuedByAI,
        bool objectInteraction = false)
    {
        return equipmentComponent.equipment.GetInteractions(actor, issuedByAI, objectInteraction);
    }

    public override Vector3 GetWorldPosition()
    {
        return equipmentComponent.transform.position;
    }

    public override GameObject GetGameObject()
    {
        return equipmentComponent.gameObject;
    }

    public override bool IsValid()
    {
        return equipmentComponent != null;
    }

    public override long GetGameRepresentationID()
    {
        return equipmentComponent.GetID();
    }

    public override Serializable GetSerializable()
    {
        return new IDSerializable(equipmentComponent.GetID());
    }
}
