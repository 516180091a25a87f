/*
 * Lets a human of the same faction claim or give up an object, and swaps the object's materials to
 * show whether it is owned. Take and give-up interactions are offered by GetInteractions, named by
 * GetInteractionName, and carried out by Interact through SetOwner. SetOwner keeps the human's
 * record and this module's owner in step, then refreshes materials. Ownership is saved as the
 * owner's ID and restored through SetOwner once references are resolved. An optional floating
 * marker can be shown above the parent object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/** Marks a human as the owner. */
public class OwnershipModule : Module
{
    public string ownershipCategoryName;
    public MaterialConfiguration[] materialConfigurations;

    /// <summary>
    /// Cached result of parsing ownershipCategoryName; None means not parsed yet.
    /// </summary>
    private OwnershipCategory ownershipCategory;
    private GameObject ownedMarker;

    public HumanAI owner { get; private set; }

    public OwnershipCategory GetOwnershipCategory()
    {
        // If the name parses to None, the value stays None and parsing is repeated on every call.
        if (ownershipCategory == OwnershipCategory.None)
        {
            ownershipCategory = Helper.GetEnumFromString(ownershipCategoryName, OwnershipCategory.None);
        }
        return ownershipCategory;
    }

    /// <summary>
    /// Maps a child object, found by name under the parent, to the material names to use when owned
    /// and when free.
    /// </summary>
    public class MaterialConfiguration
    {
        public string objectName;
        public string materialOwned;
        public string materialFree;

        public Material GetFreeMaterial()
        {
            // Loads from Resources on each call, under the ScriptableMaterials folder, with no
            // caching.
            return Resources.Load<Material>("ScriptableMaterials/" + materialFree);
        }

        public Material GetOwnedMaterial()
        {
            return Resources.Load<Material>("ScriptableMaterials/" + materialOwned);
        }
    }

    [System.Serializable]
    public class Serializable : Module.Serializable
    {
        public long ownerID;

        public Serializable(OwnershipModule module)
        {
            this.name = module.name;
            // 0 stands for no owner; a dead or invalid owner is also stored as 0, so it is dropped
            // on load.
            ownerID = module.IsOwnerValidAndAlive() ? module.owner.GetID() : 0;
        }
    }

    public override void Start()
    {
        UpdateMaterials();
    }

    public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
    {
        // Humans of another faction get no ownership interactions at all.
        if (actor.faction != parent.faction)
        {
            yield break;
        }

        if (actor == owner)
        {
            yield return new InteractionRestricted(Interaction.GiveUpOwnership);
        }
        else
        {
            yield return new InteractionRestricted(Interaction.TakeOwnership);
        }
    }

    /// <summary>
    /// With updateHuman false, only this module's field changes and neither human's own ownership
    /// record is touched.
    /// </summary>
    public void SetOwner(HumanAI owner, bool updateHuman = true)
    {
        // The previous owner is released first, but only if still valid and alive; a dead owner's
        // record is left as is.
        if (IsOwnerValidAndAlive() && updateHuman)
        {
            this.owner.SetOwned(GetOwnershipCategory(), null);
        }
        this.owner = owner;
        if (owner != null && updateHuman)
        {
            this.owner.SetOwned(GetOwnershipCategory(), this);
        }
        // Materials are refreshed even when the owner is unchanged.
        UpdateMaterials();
    }

    private void UpdateMaterials()
    {
        if (materialConfigurations == null)
        {
            return;
        }

        bool owned = IsOwnerValidAndAlive();
        foreach (var conf in materialConfigurations)
        {
            // Each objectName must name a child of the parent's transform that has a MeshRenderer.
            var renderer = parent.GetTransform().Find(conf.objectName).gameObject.GetComponent<MeshRenderer>();
            // A newly set owner that is dead or invalid still gets the free materials.
            renderer.material = owned ? conf.GetOwnedMaterial() : conf.GetFreeMaterial();
        }
    }

    public string GetInteractionName(Interaction interaction)
    {
        if (interaction == Interaction.TakeOwnership)
        {
            if (!IsOwnerValidAndAlive())
            {
                return Localization.GetText(interaction.ToString());
            }
            else
            {
                // The current owner's first name is filled into the TakeOwnershipFrom text's name
                // placeholder.
                return Helper.SubstituteText(Localization.GetText("TakeOwnershipFrom"), new Dictionary<string, string> {
                    { "name", owner.firstName }
                });
            }
        }
        else if (interaction == Interaction.GiveUpOwnership)
        {
            return Localization.GetText(interaction.ToString());
        }
        else
        {
            // Only the two ownership interactions have names here; any other value throws.
            throw new System.Exception("Invalid Interaction");
        }
    }

    public void SetDisplayOwnedMarker(bool display, AssetReferences assetReferences)
    {
        // The marker is created once, on first display, and kept; later calls only show or hide
        // it.
        if (display && ownedMarker == null)
        {
            ownedMarker = UnityEngine.Object.Instantiate(assetReferences.ownedMarker, parent.GetTransform());

            // marker is inside collider
            if (parent.GetDescription().collider != null)
            {
                var bounds = parent.GetBounds();
                // Places the marker 0.1 above the top of the bounds: center.y 1 and size.y 2 give
                // y = 1 + 1 + 0.1 = 2.1.
                ownedMarker.transform.localPosition = new Vector3(0, bounds.center.y + bounds.size.y / 2 + 0.1f, 0);
            }
            else
            {
                // Without a collider, a fixed height of 1 above the parent's origin is used.
                ownedMarker.transform.localPosition = new Vector3(0, 1, 0);
            }

            ownedMarker.AddComponent<Billboard>();
        }
        if (ownedMarker != null)
        {
            ownedMarker.SetActive(display);
        }
    }

    public override bool Interact(Interaction interaction, HumanAI human)
    {
        switch (interaction)
        {
            case Interaction.TakeOwnership:
                SetOwner(human);
                return true;

            case Interaction.GiveUpOwnership:
                SetOwner(null);
                return true;

            default:
                return false;
        }
    }

    public bool IsOwnerValidAndAlive() => owner != null && owner.IsValid() && owner.alive;

    public override Module.Serializable GetModuleSerializable()
    {
        return new Serializable(this);
    }

    public override void InitReferencesFromSerializable(Module.Serializable serial, Dictionary<long, Referenceable> references)
    {
        var serializable = serial as Serializable;
        // An ID of 0 means no owner; any other ID must be in references, or the lookup throws.
        if (serializable.ownerID != 0)
        {
            SetOwner((HumanAI)references[serializable.ownerID]);
        }
    }
}
