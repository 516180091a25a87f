using System;
using System.Linq;

/// <summary>
/// Restricts interaction of actors if the actor has not equipped the required equipment that is needed for the interaction
/// </summary>
[System.Serializable]
public class InteractionRestrictionEquipmentEffect : InteractionRestriction
{
    private EquipmentEffect equipmentEffect; // The required equipment for the interaction

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="equipmentEffect">The required equipment for the interaction</param>
    public InteractionRestrictionEquipmentEffect(EquipmentEffect equipmentEffect)
    {
        this.equipmentEffect = equipmentEffect;
    }

    /// <summary>
    /// Returns the restriction status for the actor
    /// </summary>
    public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
    {
        // One localization key per effect, built from the effect's name.
        reason = Localization.GetText("missingEquipmentEffect_" + equipmentEffect.ToString());
        // Allowed as soon as any equipped item gives the effect.
        return !actor.equipmentSet.GetEffects().Any(x => x.first == equipmentEffect);
    }
}
