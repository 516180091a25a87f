
/// <summary>
/// Restricts an interaction unless research is under way and the current research needs the given
/// resource, and returns a localized reason when it refuses.
/// </summary>
[System.Serializable]
public class InteractionRestrictionResearchNecessary : InteractionRestriction
{
    public Resource resource;

    public InteractionRestrictionResearchNecessary(Resource resource)
    {
        this.resource = resource;
    }

    public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
    {
        // No current research always restricts, whatever the resource.
        if (ResearchManager.Instance.GetCurrentResearch() == null)
        {
            reason = Localization.GetText("noResearchSelected");
            return true;
        }
        if (!ResearchManager.Instance.IsResourceNecessaryForCurrentResearch(resource))
        {
            reason = Localization.GetText("resourceNotNecessaryForResearch").SubstituteText(new Pair<string, string>("resource", GameState.GetDisplayNameOfResource(resource)));
            return true;
        }
        // An empty reason goes with an unrestricted result.
        reason = "";
        return false;
    }
}
