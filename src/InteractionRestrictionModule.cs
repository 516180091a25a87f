using System;

/// <summary>
/// Restricts interaction of actors with furnitures if the interxactions requires that the furniture has a module that the furniture doesn't have
/// </summary>
[System.Serializable]
public class InteractionRestrictionModule : InteractionRestriction
{
    /// <summary>
    /// Compared against the furniture's modules through HasModule.
    /// </summary>
    private Type moduleType; // The type of the module of which the presence will be checked
    private bool needsModule; // Does the interactor need the module or should it nto have the module

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="moduleType">The type of the module of which the presence will be checked</param>
    /// <param name="needsModule">Does the interactor need the module or should it nto have the module</param>
    public InteractionRestrictionModule(Type moduleType, bool needsModule)
    {
        this.moduleType = moduleType;
        this.needsModule = needsModule;
    }

    /// <summary>
    /// Returns the restriction status for the HumanAI
    /// </summary>
    public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
    {
        // The reason stays empty on every path, so a denial from this check shows no text.
        reason = "";
        // Anything that is not furniture is always restricted, whatever needsModule says.
        if (!(interactable is FurnitureInteractable))
        {
            return true;
        }
        // With needsModule true the furniture must have the module; with false it must lack it.
        return needsModule != interactable.GetPrimaryHolder<Furniture>().HasModule(moduleType);
    }
}
