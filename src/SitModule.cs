/*
 * Gives a furniture a seat. Start creates a sitPoint child at the configured local position and
 * Euler rotation. The module offers Sit to any actor, or, when onlyForPositionControlledHumans is
 * set, only to the occupant of the parent's PositionControlModule. HasTable reports whether a
 * table stands directly in front.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SitModule : Module
{
    public float[] position = new float[3];
    public float[] rotation = new float[3];

    public GameObject sitPoint;

    public bool onlyForPositionControlledHumans;

    public override void Start()
    {
        var pos = new Vector3(this.position[0], this.position[1], this.position[2]);
        var rot = Quaternion.Euler(this.rotation[0], this.rotation[1], this.rotation[2]);

        sitPoint = new GameObject("sitPoint");
        sitPoint.transform.SetParent(parent.GetTransform());
        sitPoint.transform.localPosition = pos;
        sitPoint.transform.localRotation = rot;
    }


    public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        return new List<Interaction>() { Interaction.Sit };
    }

    public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
    {
        if (objectInteraction)
        {
            yield break;
        }

        PositionControlModule posc = parent.GetModule<PositionControlModule>();

        // With the flag set, a furniture without a PositionControlModule offers Sit to no one.
        if (!onlyForPositionControlledHumans 
            || (posc != null && posc.GetOccupant() == actor))
        {
            yield return new InteractionRestricted(Interaction.Sit);
        }
    }

    public override bool Interact(Interaction interaction, HumanAI human)
    {
        // Accepts every interaction it is given, with no side effects.
        return true;
    }

    public bool HasTable()
    {
        // The box sits one unit along the furniture's local z axis, and half extents of 0.5 make
        // it a one-unit cube. Any overlapping collider whose FurnitureMonoBehaviour's furniture
        // has a TableModule counts as a table.
        var boxCenter = this.parent.GetPosition() + parent.GetRotation() * new Vector3(0f, 0f, 1f);
        Debug.DrawLine(boxCenter, boxCenter + Vector3.up, Color.red, 10);
        foreach (var col in Physics.OverlapBox(boxCenter, new Vector3(.5f, .5f, .5f)))
        {
            if (col.gameObject.GetComponent<FurnitureMonoBehaviour>() != null &&
                col.gameObject.GetComponent<FurnitureMonoBehaviour>().furniture.GetModule<TableModule>() != null)
            {
                return true;
            }
        }

        return false;
    }
}
