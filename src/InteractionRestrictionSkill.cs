using System;

/// <summary>
/// Restricts interaction of actors if the actor does not have the required skill
/// </summary>
[System.Serializable]
public class InteractionRestrictionSkill : InteractionRestriction
{
    public Skill skill;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="skill">The required skill</param>
    public InteractionRestrictionSkill(Skill skill)
    {
        this.skill = skill;
    }

    /// <summary>
    /// Returns the restriction status for the actor
    /// </summary>
    public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
    {
        // The reason is fetched whether or not the skill is missing.
        reason = actor.profession.GetReasonForMissingSkill(skill, actor);

        // Restricted exactly when the profession lacks the skill.
        return !actor.profession.HasSkill(skill);
    }
}
