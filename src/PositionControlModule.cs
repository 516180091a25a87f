/*
 * Holds a human at a seat point relative to its parent object, either for the length of one
 * interaction or as a cell that locks the human up. Each update moves the occupant to parent
 * position plus rotated offset, easing in over the first 2.5 seconds. Task-specific control is
 * dropped as soon as the occupant stops interacting with the parent. A lock-up cell offers LockUp
 * to others and, to its occupant, FreeColonist plus a filtered set of care interactions taken from
 * the occupant. Only non-task-specific occupants are saved and restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

[Serializable]
public class PositionControlModule : Module, HumanPositionController
{
    /// <summary>
    /// Occupant interactions that a lock-up cell passes through and lists as possible.
    /// </summary>
    public static readonly List<Interaction> humanCageInteractions = new List<Interaction>()
    {
        Interaction.BandageWounds,
        Interaction.GiveFood,
        Interaction.GiveHealingPotion,
        Interaction.TryFluTreatment,
        Interaction.RemoveEquipment
    };

    [System.Serializable]
    public class Serializable : Module.Serializable
    {
        public long occupantID;

        public Serializable(PositionControlModule module)
        {
            this.name = module.name;
            if (module.IsControlTaskSpecific())
            {
                // Task-specific occupancy is never saved, so it is not restored on load.
                occupantID = 0;
            }
            else
            {
                occupantID = module.occupant == null ? 0 : module.occupant.GetID();
            }
        }
    }

    /// <summary>
    /// Seat offset in the parent's local frame; copied into positionVec at Start.
    /// </summary>
    public float[] position = new float[3];
    public bool isControlTaskSpecific = true;
    public bool rangedWeaponsPossible = false;
    public bool fixedRotation = false;
    public float rotationAngle = 0f;
    public bool locksUpOccupant = false;
    public bool interpolatePosition = true;

    private Vector3 positionVec = Vector3.zero;
    /// <summary>
    /// Time.time at which the occupant was placed; -1 means no easing in progress.
    /// </summary>
    private float interpolationTime = -1;
    private HumanAI occupant = null;
    private Vector3 occupantStartPos;
    private Quaternion occupantStartRot;

    public override void Start()
    {
        positionVec = new Vector3(position[0], position[1], position[2]);
    }

    public override void OnDestroy()
    {
        if (occupant != null && occupant.IsValid())
        {
            occupant.SetIsPositionControlledBy(null, true);
        }
    }

    private void UpdateOccupantPosition()
    {
        if (occupant != null)
        {
            // A task-specific occupant with no current interaction, or one on another
            // interactable, is released at once.
            if (isControlTaskSpecific && (occupant.GetCurrentInteractionInfo() == null || occupant.GetCurrentInteractionInfo().interactable != parent.GetInteractable()))
            {
                ForceReleaseControl(occupant);
                return;
            }

            Vector3 newPos = parent.GetPosition() + parent.GetRotation() * positionVec;
            Quaternion newRot = occupant.GetRotation();

            if (fixedRotation)
            {
                newRot = parent.GetRotation() * Quaternion.Euler(0, rotationAngle, 0);
            }
            else
            {
                // With free rotation, the seat point is nudged 0.1 along the occupant's own
                // facing.
                newPos += occupant.GetRotation() * Vector3.forward * 0.1f;
            }

            if (interpolatePosition && interpolationTime > 0f)
            {
                const float interpolationDuration = 2.5f;
                // Progress runs from 0 to 1 over 2.5 s: 1.25 s after placing gives 0.5, halfway
                // from the start pose to the target.
                var interpolationProgress = (Time.time - interpolationTime) / interpolationDuration;
                if (interpolationProgress > 1)
                {
                    // After the duration, easing is switched off and the occupant snaps to the
                    // target each update.
                    interpolationTime = -1f;
                }
                else
                {
                    // The lerp runs from the fixed start pose to the current target, so a moving
                    // parent is still followed.
                    newPos = Vector3.Lerp(occupantStartPos, newPos, interpolationProgress);
                    newRot = Quaternion.Lerp(occupantStartRot, newRot, interpolationProgress);
                }
            }

            occupant.SetPosition(newPos);
            occupant.SetRotation(newRot);

            if (locksUpOccupant)
            {
                // Set on every update while locked up; cleared only in ForceReleaseControl.
                occupant.SetAnimationParameter("isLockedUp", true);
            }
        }
    }

    public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        // LockUp and FreeColonist are always listed, even for cells that do not lock up.
        List<Interaction> interactions = new List<Interaction> { Interaction.LockUp, Interaction.FreeColonist };

        if (locksUpOccupant)
        {
            interactions.AddRange(humanCageInteractions);
        }

        return interactions;
    }

    public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
    {
        if (objectInteraction && locksUpOccupant && occupant == null) // A non-occupant telling an occupant to get in the cell.
        {
            yield return new InteractionRestricted(Interaction.LockUp);
        }
        else if (!objectInteraction && locksUpOccupant && occupant != null) // Occupant interacting with itself through available interactions.
        {
            yield return new InteractionRestricted( Interaction.FreeColonist);

            // Pass through cell interactions such as BandageWounds to the locked up occupant and return them as interaction on the cell.
            foreach (InteractionRestricted interaction in occupant.GetInteractable().GetInteractions(actor, issuedByAI, objectInteraction).Where(x => humanCageInteractions.Contains(x.interaction)))
            {
                yield return interaction;
            }
        }
    }

    public string GetInteractionName(Interaction interaction)
    {
        if (interaction == Interaction.FreeColonist && locksUpOccupant && occupant != null)
        {
            return Helper.SubstituteText(Localization.GetText("FreeColonistFirstName"), new Dictionary<string, string> {
                { "firstName", occupant.firstName }
            });
        }

        // Null for every other interaction or state.
        return null;
    }

    public override bool Interact(Interaction interaction, HumanAI human)
    {
        if (interaction == Interaction.FreeColonist && locksUpOccupant && occupant != null)
        {
            int areaMask = occupant.humanNavigation.GetAreaMask();
            // The occupant is kept before release, because ForceReleaseControl clears the field.
            var helpingHuman = occupant;

            ForceReleaseControl(occupant);

            var bounds = parent.GetPosition() + parent.GetRotation() * positionVec;
            // Finds navmesh within 10 of the seat point using the occupant's area mask.
            if (NavMesh.SamplePosition(bounds, out NavMeshHit hit, 10, areaMask))
            {
                Vector3 escapePos = hit.position;
                // Steps one unit further from the seat point: seat (0,0,0) and nearest navmesh
                // (3,0,0) give (4,0,0), then sampled again within 4.
                var finalDestination = ((escapePos - bounds).normalized + escapePos);

                if (NavMesh.SamplePosition(finalDestination, out hit, 4, areaMask))
                {
                    // If either sample fails, the human is released but left where it stands; true
                    // is still returned.
                    helpingHuman.SetPosition(hit.position);
                }
            }
            return true;
        }
        return false;
    }

    public override bool ObjectInteract(Interaction interaction, Interactable objectInteractable)
    {
        if (interaction == Interaction.LockUp && objectInteractable is HumanInteractable)
        {
            SetOccupant(objectInteractable.GetPrimaryHolder<HumanAI>());
            return true;
        }

        return false;
    }

    public bool ControlsRotation()
    {
        return fixedRotation;
    }

    public void SetOccupant(HumanAI human)
    {
        // This call does not assign occupant here; until it is assigned, for example through
        // SetPositionControlledHuman, UpdateOccupantPosition does nothing.
        human.SetIsPositionControlledBy(this, false);
        interpolationTime = Time.time;
        // Start pose is recorded before the first update so easing starts from where the human
        // stood.
        occupantStartPos = human.GetPosition();
        occupantStartRot = human.GetRotation();
        UpdateOccupantPosition();
    }

    public HumanAI GetOccupant()
    {
        return occupant;
    }

    public bool IsInteractionPossibleDuringControl(Interaction interaction, HumanAI human)
    {
        // Allowed if it does not need walking, or if it is fighting with ranged action equipment
        // and this position permits ranged weapons.
        return (Interactable.IsFighting(interaction) && rangedWeaponsPossible && human.equipmentSet.GetActionEquipmentDescription() != null && human.equipmentSet.GetActionEquipmentDescription().ranged) ||
            !Interactable.RequiresWalking(interaction);
    }

    public bool IsControlTaskSpecific()
    {
        return isControlTaskSpecific;
    }

    public InteractableHolder GetInteractableHolder()
    {
        return parent;
    }

    public void UpdatePositionController()
    {
        UpdateOccupantPosition();
    }

    public bool HasOccupant()
    {
        return occupant != null;
    }

    public override Module.Serializable GetModuleSerializable()
    {
        return new Serializable(this);
    }

    public override void InitReferencesFromSerializable(Module.Serializable serial, Dictionary<long, Referenceable> references)
    {
        // Data of another type is ignored.
        if (!(serial is Serializable))
        {
            return;
        }

        var serializable = (Serializable)serial;

        if (serializable.occupantID != 0)
        {
            // Nonzero IDs must be in references, or the lookup throws.
            SetOccupant((HumanAI)references[serializable.occupantID]);
        }

    }

    public bool DoesControlForceRagdoll()
    {
        return false;
    }

    public void SetPositionControlledHuman(HumanAI human)
    {
        this.occupant = human;
    }

    public void ForceReleaseControl(HumanAI human, bool updateHuman = true)
    {
        // The lock-up animation flag is cleared on the stored occupant, not on the human argument.
        if (locksUpOccupant && occupant != null)
        {
            occupant.SetAnimationParameter("isLockedUp", false);
        }

        this.occupant = null;

        // With updateHuman false, the human is not told it is no longer controlled.
        if (updateHuman)
        {
            human.SetIsPositionControlledBy(null, true);
        }
    }

    public bool LocksUpHuman()
    {
        return locksUpOccupant;
    }
}
