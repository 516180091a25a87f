using System;

/// <summary>
/// Restricts interaction to only be available if an item production order is available
/// </summary>
[System.Serializable]
public class InteractionRestrictionOrder : InteractionRestriction
{
    /// <summary>
    /// Returns the restriction status for the HumanAI
    /// </summary>
    public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
    {
        reason = "";
        // Non-furniture targets and furniture without a production module are never restricted by
        // this check.
        if (!(interactable is FurnitureInteractable))
        {
            return false;
        }

        Furniture storageUnit = (interactable as FurnitureInteractable).GetFurniture();
        ProductionModule productionModule = storageUnit.GetModule<ProductionModule>();
        if (productionModule == null)
        {
            return false;
        }

        // Only an empty order list blocks, and only then is a reason given.
        if (!productionModule.HasOrders())
        {
            reason = Localization.GetText("noProductionOrders");
            return true;
        }

        return false;
    }
}
