using System;

/// <summary>
/// Restricts interaction to only be available if all ingredients for a production order are available
/// </summary>
[System.Serializable]
public class InteractionRestrictionConsumption : InteractionRestriction
{
    /// <summary>
    /// Returns the restriction status for the HumanAI
    /// </summary>
    public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
    {
        reason = "";
        // Non-furniture targets and furniture without a production module pass.
        if (!(interactable is FurnitureInteractable))
        {
            return false;
        }

        Furniture furniture = (interactable as FurnitureInteractable).GetFurniture();
        ProductionModule productionModule = furniture.GetModule<ProductionModule>();
        // Only a production module that reports too few resources blocks the interaction.
        if (productionModule != null && !productionModule.HasEnoughResources())
        {
            reason = Localization.GetText("notEnoughResources");
            return true;
        }
        return false;
    }
}
