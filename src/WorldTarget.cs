using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Interactable representation of an interactable target in the world
/// </summary>
public class WorldTarget : Interactable
{
    public TransformStruct tf { get; private set; }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="position">The position the worldtarget belongs to</param>
    public WorldTarget(Vector3 position)
    {
        // The facing angle is random between 0 and 360.
        this.tf = new TransformStruct(position, UnityEngine.Random.Range(0, 360));
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="tf">The transform the worldtarget belongs to</param>
    public WorldTarget(TransformStruct tf)
    {
        this.tf = tf;
    }

    /// <summary>
    /// Returns null since the worldtarget has no game object
    /// </summary>
    public override GameObject GetGameObject()
    {
        return null;
    }

    /// <summary>
    /// Returns -1 since the worldtarget has no ID
    /// </summary>
    public override long GetGameRepresentationID()
    {
        return -1;
    }

    /// <summary>
    /// Changes the world target 
    /// </summary>
    /// <param name="position">New target</param>
    public void SetTarget(Vector3 position)
    {
        // Whether this changes the stored transform depends on TransformStruct being a value or
        // reference type.
        tf.SetPosition(position);
    }

    /// <summary>
    /// Returns all of the interactions that are possible with this object during runtime without restrictions
    /// </summary>
    public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        return new List<Interaction>() { Interaction.GoHere, Interaction.WaitHere, Interaction.Relax, Interaction.Dance, Interaction.Cheer };
    }

    /// <summary>
    /// Returns all of the interactions currently available for this worldtarget
    /// </summary>
    public override IEnumerable<InteractionRestricted> GetInteractionsImpl(HumanAI actor, bool issuedByAI, bool objectInteraction)
    {
        if (!objectInteraction)
        {
            yield return new InteractionRestricted(Interaction.GoHere);
            yield return new InteractionRestricted(Interaction.WaitHere);
            // Relax is offered only at points outside any room; the scene is searched by tag on
            // each call.
            if (!GameObject.FindWithTag("WorldScripts").GetComponent<ConstructionManager>().IsInRoom(tf.position))
            {
                yield return new InteractionRestricted(Interaction.Relax);
            }
            yield return new InteractionRestricted(Interaction.Dance);
            yield return new InteractionRestricted(Interaction.Cheer);
        }
    }

    /// <summary>
    /// Returns the position of the world target
    /// </summary>
    public override Vector3 GetWorldPosition()
    {
        return tf.position;
    }

    /// <summary>
    /// Returns the transform of the world target
    /// </summary>
    public override List<TransformStruct> GetInteractionTransforms(bool constructOrDestroyInteraction)
    {
        return new List<TransformStruct>() { tf };
    }

    /// <summary>
    /// Returns the icon of the interaction
    /// </summary>
    public override Sprite GetInteractionIcon(Interaction interaction)
    {
        // The sprite must sit under Resources/Sprites, named exactly as the interaction.
        return Resources.Load<Sprite>("Sprites/" + interaction.ToString());
    }

    /// <summary>
    /// Returns the serialized form of the interactable
    /// </summary>
    public override Interactable.Serializable GetSerializable()
    {
        return new Serializable(this);
    }

    /// <summary>
    /// Only the transform is saved, and a fresh target is rebuilt from it.
    /// </summary>
    [System.Serializable]
    public class Serializable : Interactable.Serializable
    {
        public TransformStruct.Serializable tf;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="target">The worldtarget to serialize</param>
        public Serializable(WorldTarget target)
        {
            this.tf = new TransformStruct.Serializable(target.tf);
        }

        /// <summary>
        /// Deserializes the serializable into the interactable
        /// </summary>
        public override Interactable GetDeserializedInteractable(Dictionary<long, Referenceable> references)
        {
            // References are not needed, since the target has no links to other objects.
            return new WorldTarget(tf.GetTF());
        }
    }
}
