using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One behaviour of a furniture, created from the furniture's JSON entry (public fields are the
/// JSON keys, "name" picks the class). The furniture sets parent before anything else runs; Start
/// runs once the furniture is placed, built and started. Only what GetModuleSerializable returns
/// is saved, and it is matched back to the module by name.
/// </summary>
[Serializable]
public abstract class Module : Validatable
{
    public string name;
    public Furniture parent;

    /// <summary>
    /// Filtered interactions this module has registered on the parent's interactable.
    /// </summary>
    private List<InteractionWithFilter> registeredInteractionsWithFilter = new List<InteractionWithFilter>();

    public virtual void Start()
    {
    }

    public virtual void Update(float updateDeltaTime)
    {
    }

    /// <summary>
    /// Runs every frame while the module is registered with
    /// FurnitureFactory.RegisterForHighFrequencyUpdates.
    /// </summary>
    public virtual void HighFrequencyUpdate()
    {
    }

    public virtual void OnDestroy()
    {
    }

    public virtual void SetIsBuilt(bool isBuilt)
    {
    }

    /// <summary>
    /// Unplaced furniture offers no filtered interactions; placing it again registers them again.
    /// Each is removed first, so a filter is never held twice.
    /// </summary>
    public void SetIsPlaced(bool isPlaced)
    {
        foreach (var interactionWithFilter in registeredInteractionsWithFilter)
        {
            parent.GetInteractable().UnregisterInteractionWithFilter(interactionWithFilter);
            if (isPlaced)
            {
                parent.GetInteractable().RegisterInteractionWithFilter(interactionWithFilter);
            }
        }
    }

    public void RegisterModule()
    {
        FurnitureFactory.RegisterModule(this);
    }

    public void UnregisterModule()
    {
        FurnitureFactory.UnregisterModule(this);
        FurnitureFactory.UnregisterFromHighFrequencyUpdates(this);
    }

    public void RegisterInteractionWithFilter(InteractionWithFilter interactionWithFilter)
    {
        registeredInteractionsWithFilter.Add(interactionWithFilter);
        parent.GetInteractable().RegisterInteractionWithFilter(interactionWithFilter);
    }

    public void ClearRegisteredInteractionWithFilters()
    {
        foreach (var interactionWithFilter in registeredInteractionsWithFilter)
        {
            parent.GetInteractable().UnregisterInteractionWithFilter(interactionWithFilter);
        }
        registeredInteractionsWithFilter.Clear();
    }

    /// <summary>
    /// Interactions searched for through the bookkeeper without a filter. Filtered ones are
    /// registered with RegisterInteractionWithFilter instead.
    /// </summary>
    public virtual List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        return new List<Interaction>();
    }

    public virtual IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction = false)
    {
        yield break;
    }

    /// <summary>
    /// The offered interactions whose restrictions all pass for this human.
    /// </summary>
    public List<Interaction> GetPossibleInteractions(HumanAI human, bool issuedByAI, bool objectInteraction = false)
    {
        Interactable interactable = parent.GetInteractable();
        return GetInteractions(human, issuedByAI, objectInteraction)
            .Where(x => !x.IsRestricted(interactable, human, issuedByAI))
            .Select(x => x.interaction)
            .ToList();
    }

    /// <summary>
    /// Null lets the next module, or the furniture's own sprite, decide.
    /// </summary>
    public virtual Sprite GetInteractionIcon(Interaction interaction)
    {
        return null;
    }

    public virtual bool Interact(Interaction interaction, HumanAI human)
    {
        return false;
    }

    public virtual bool ObjectInteract(Interaction interaction, Interactable objectInteractable)
    {
        return false;
    }

    /// <summary>
    /// Null means the module has no state to save.
    /// </summary>
    public virtual Module.Serializable GetModuleSerializable()
    {
        return null;
    }

    public virtual void InitWithModuleSerializable(Module.Serializable serial)
    {
    }

    public virtual void InitReferencesFromSerializable(Module.Serializable serial, Dictionary<long, Referenceable> references)
    {
    }

    public bool IsValid()
    {
        return parent != null && parent.IsValid();
    }

    [Serializable]
    public class Serializable
    {
        public string name;
    }
}
