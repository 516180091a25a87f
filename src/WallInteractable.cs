using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Interactable representation of a wall in the world
/// </summary>
public class WallInteractable : Interactable
{
    private Wall wall; // The wall that is represented

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="wall">The wall that is represented</param>
    public WallInteractable(Wall wall)
    {
        this.wall = wall;
        // Registers as soon as the wall is set.
        RegisterInteractable();
    }

    /// <summary>
    /// Returns the wall the interactable belongs to
    /// </summary>
    public override T GetPrimaryHolder<T>()
    {
        // Returns null when T is not a type the wall can be cast to.
        if (wall is T)
        {
            return wall as T;
        }
        return null;
    }

    /// <summary>
    /// Returns all of the interactions that are possible with this object during runtime without restrictions
    /// </summary>
    public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        return new List<Interaction>() { Interaction.Destroy };
    }

    /// <summary>
    /// Sets the walls build status
    /// </summary>
    /// <param name="isBuilt">Is the wall build</param>
    public void SetIsBuilt(bool isBuilt)
    {
        // Construct is offered through registration only while the wall is unbuilt.
        if (isBuilt)
        {
            UnregisterInteractionWithFilter(new InteractionWithFilter(Interaction.Construct));
        }
        else
        {
            RegisterInteractionWithFilter(new InteractionWithFilter(Interaction.Construct));
        }
    }

    /// <summary>
    /// Returns all of the interactions currently available for this wall
    /// </summary>
    public override IEnumerable<InteractionRestricted> GetInteractionsImpl(HumanAI actor, bool issuedByAI, bool objectInteraction)
    {
        // Construct is offered directly only for an unbuilt wall outside object interaction.
        if (!wall.IsBuilt() && !objectInteraction)
        {
            yield return new InteractionRestricted(Interaction.Construct);
        }
    }

    /// <summary>
    /// Returns the icon of the interaction
    /// </summary>
    public override Sprite GetInteractionIcon(Interaction interaction)
    {
        // Every interaction uses the wall's construction sprite.
        return ConstructionDescription.GetDescription(wall.buildName).GetSprite();
    }

    /// <summary>
    /// Performs interaction to the wall
    /// </summary>
    public override bool Interact(Interaction interaction, HumanAI human, bool issuedByAI)
    {
        // Construct on an already built wall does nothing and returns false.
        if (interaction == Interaction.Construct && !wall.IsBuilt())
        {
            wall.SetIsBuilt(true);
            return true;
        }
        else if (interaction == Interaction.Destroy && wall.IsBuilt())
        {
            // Each Destroy takes one point of health from a built wall.
            wall.AddHealth(-1);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Handles what happens once the game object of the wall is destroyed
    /// </summary>
    public override void GameObjectDestroyedImpl()
    {
        // Removes the Construct registration so a wall that no longer exists cannot be picked for
        // building.
        UnregisterInteractionWithFilter(new InteractionWithFilter(Interaction.Construct));
    }

    /// <summary>
    /// Returns the position of the wall
    /// </summary>
    public override Vector3 GetWorldPosition()
    {
        return wall.transform.position;
    }

    /// <summary>
    /// Returns the transforms from all the interaction points of the wall
    /// </summary>
    public override List<TransformStruct> GetInteractionTransforms(bool constructOrDestroyInteraction)
    {
        // Four points around the wall: 0.8 in front and behind, 1 to each side, each facing the
        // wall, then moved into the wall's transform.
        return new List<TransformStruct>()
        {
            new TransformStruct(new Vector3(0, 0, -0.8f), 0),
            new TransformStruct(new Vector3(1, 0, 0), 270),
            new TransformStruct(new Vector3(0, 0, 0.8f), 180),
            new TransformStruct(new Vector3(-1, 0, 0), 90)
        }.Select(x => new TransformStruct(wall.transform) * x).ToList();
    }

    /// <summary>
    /// Returns the game object of the wall
    /// </summary>
    public override GameObject GetGameObject()
    {
        return wall.gameObject;
    }

    /// <summary>
    /// Returns wether the interactable is still valid
    /// </summary>
    public override bool IsValid()
    {
        // Checks against null after the wall object is destroyed.
        return wall != null;
    }

    /// <summary>
    /// Returns the unique ID of the wall the interactable belongs to
    /// </summary>
    public override long GetGameRepresentationID()
    {
        return wall.GetID();
    }

    /// <summary>
    /// Returns the serialized form of the interactable
    /// </summary>
    public override Serializable GetSerializable()
    {
        return new IDSerializable(wall.GetID());
    }
}
