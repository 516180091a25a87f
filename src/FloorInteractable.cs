/*
 * Exposes a floor tile to the interaction system, where the only action it ever offers is
 * Construct. Construct availability is tracked in two ways: SetIsBuilt registers or unregisters a
 * Construct filter, and GetInteractionsImpl yields Construct only while the floor reports itself
 * unbuilt. Interact carries out Construct by marking the floor built and refuses every other
 * interaction. Actors can stand at eight points in a ring around the tile, which are placed in
 * world space through the floor's transform.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class FloorInteractable : Interactable
{
    Floor floor;

    public FloorInteractable(Floor floor)
    {
        this.floor = floor;
        RegisterInteractable();
    }

    public override T GetPrimaryHolder<T>()
    {
        if (floor is T)
        {
            return floor as T;
        }
        return default(T);
    }

    public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        // Always empty, because Construct is the only interaction here and it is covered by the
        // filter registration and by GetInteractionsImpl.
        return new List<Interaction>();
    }

    public void SetIsBuilt(bool isBuilt)
    {
        if (isBuilt)
        {
            UnregisterInteractionWithFilter(new InteractionWithFilter(Interaction.Construct));
        }
        else
        {
            RegisterInteractionWithFilter(new InteractionWithFilter(Interaction.Construct));
        }
    }

    public override IEnumerable<InteractionRestricted> GetInteractionsImpl(HumanAI actor, bool issuedByAI,
        bool objectInteraction)
    {
        // Nothing is offered to object interactions, and nothing is offered to any actor once the
        // floor is built.
        if (!floor.IsBuilt() && !objectInteraction)
        {
            yield return new InteractionRestricted(Interaction.Construct);
        }
    }

    public override Sprite GetInteractionIcon(Interaction interaction)
    {
        return ConstructionDescription.GetDescription(floor.buildName).GetSprite();
    }

    public override bool Interact(Interaction interaction, HumanAI human, bool issuedByAI)
    {
        switch (interaction)
        {
            case Interaction.Construct:
                // Calls the floor's own SetIsBuilt, not the SetIsBuilt method on this class.
                floor.SetIsBuilt(true);
                return true;
            default:
                return false;
        }
    }

    protected override float GetInteractionHeight()
    {
        return 0.06f;
    }

    public override List<TransformStruct> GetInteractionTransforms(bool constructOrDestroyInteraction)
    {
        // Eight points lie 0.8 units from the centre, one every 45 degrees (0.56 is about 0.8
        // times cos 45°), and each angle rises by 45 degrees per step. For example, (0, 0, -0.8)
        // has 0 degrees and (-0.8, 0, 0) has 90 degrees.
        List<TransformStruct> transforms = new List<TransformStruct>()
        {
            new TransformStruct(new Vector3(0f, 0f, -0.8f), 0f),
            new TransformStruct(new Vector3(-0.56f, 0f, -0.56f), 45f),
            new TransformStruct(new Vector3(-0.8f, 0f, 0f), 90f),
            new TransformStruct(new Vector3(-0.56f, 0f, 0.56f), 135f),
            new TransformStruct(new Vector3(0f, 0f, 0.8f), 180f),
            new TransformStruct(new Vector3(0.56f, 0f, 0.56f), 225f),
            new TransformStruct(new Vector3(0.8f, 0f, 0f), 270f),
            new TransformStruct(new Vector3(0.56f, 0f, -0.56f), 315f),
        };

        // Each local offset is combined with the floor's transform by TransformStruct's *
        // operator, which gives the world-space transforms.
        return transforms.Select(x => new TransformStruct(floor.transform) * x).ToList();
    }

    public override void GameObjectDestroyedImpl()
    {
        // Drops the Construct filter so that a destroyed floor no longer stays registered for
        // construction.
        UnregisterInteractionWithFilter(new InteractionWithFilter(Interaction.Construct));
    }

    public override Vector3 GetWorldPosition()
    {
        return floor.transform.position;
    }

    public override GameObject GetGameObject()
    {
        return floor.gameObject;
    }

    public override bool IsValid()
    {
        return floor != null;
    }

    public override long GetGameRepresentationID()
    {
        return floor.GetID();
    }

    public override Serializable GetSerializable()
    {
        return new IDSerializable(floor.GetID());
    }
}
