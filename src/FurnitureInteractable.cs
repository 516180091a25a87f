/*
 * Connects a piece of furniture to the interaction system by delegating to the furniture and its
 * modules. Until the furniture is placed, it offers and performs nothing. While it is unbuilt it
 * offers Construct; for a wall part whose wall is unbuilt, it also forwards the wall's
 * interactions and sends Construct to the wall's interactable. Once it is built, interactions and
 * icons come from the modules in list order, and performing an interaction goes to the first
 * module that lists it. Position changes must be reported through UpdatePosition so that the
 * bookkeeper is refreshed after large moves.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FurnitureInteractable : Interactable
{
    Furniture furniture;

    /// <summary>
    /// Position this furniture was last registered in
    /// </summary>
    Vector3 lastRegisteredPosition;

    public FurnitureInteractable(Furniture furniture)
    {
        // Null is rejected before registration, because every member below dereferences the
        // furniture without a null check.
        if (furniture == null)
        {
            throw new System.Exception("Furniture can not be null here");
        }

        this.furniture = furniture;
        RegisterInteractable();

        // Seeds the reference point that UpdatePosition measures moves against.
        lastRegisteredPosition = GetWorldPosition();
    }

    /// <summary>
    /// Has to be called by the furniture object when its position changes. <br />
    /// Takes care of bookkeeping position if needed.
    /// </summary>
    public override void UpdatePosition()
    {
        // Squared distance is compared with 3 * 3 = 9: a move of (2, 0, 2) gives 8 and is ignored,
        // while (3, 0, 1) gives 10 and triggers the update. The distance is measured from the last
        // registered position, not from the previous call, so several small moves add up.
        if ((GetWorldPosition() - lastRegisteredPosition).sqrMagnitude > 3 * 3)
        {
            // Furniture has been moved over more than three meters; update bounding box
            InteractableBookkeeper.Instance.UpdatePositionOfStaticInteractable(this);
            lastRegisteredPosition = GetWorldPosition();
        }
    }

    public Furniture GetFurniture()
    {
        return furniture;
    }

    public override GameObject GetGameObject()
    {
        return furniture.GetGameObject();
    }

    public override bool IsValid()
    {
        return furniture.IsValid();
    }

    public override long GetGameRepresentationID()
    {
        return furniture.GetID();
    }

    public override T GetPrimaryHolder<T>()
    {
        if (furniture is T)
        {
            return furniture as T;
        }
        return default(T);
    }

    public override string GetInteractionName(Interaction interaction)
    {
        // Each case asks the module that owns that interaction for its name. If the furniture
        // lacks the module, or if the FreeColonist or Enjoy module returns null, control falls
        // through to the base name.
        switch (interaction)
        {
            // The production module supplies a key, which is translated here; the other modules'
            // results are returned as they are.
            case Interaction.Produce:
                if (furniture.GetModule<ProductionModule>() != null)
                {
                    return Localization.GetText(furniture.GetModule<ProductionModule>().GetInteractionNameKey());
                }
                break;
            case Interaction.Sow:
                if (furniture.GetModule<SoilModule>() != null)
                {
                    return furniture.GetModule<SoilModule>().GetInteractionName(interaction);
                }
                break;
            // When furniture has both modules, the resource module takes precedence over the soil
            // module.
            case Interaction.GatherResource:
                if (furniture.GetModule<ResourceModule>() != null)
                {
                    return furniture.GetModule<ResourceModule>().GetInteractionName();
                }
                else if (furniture.GetModule<SoilModule>() != null)
                {
                    return furniture.GetModule<SoilModule>().GetInteractionName(interaction);
                }
                break;
            case Interaction.ChangeProfession:
                if (furniture.GetModule<ChangeProfessionModule>() != null)
                {
                    return furniture.GetModule<ChangeProfessionModule>().GetInteractionName();
                }
                break;
            case Interaction.TakeIntoInventory:
                if (furniture.GetModule<InventoryReplenishmentModule>() != null)
                {
                    return furniture.GetModule<InventoryReplenishmentModule>().GetInteractionName();
                }
                break;
            case Interaction.TakeOwnership:
                if (furniture.GetModule<OwnershipModule>() != null)
                {
                    return furniture.GetModule<OwnershipModule>().GetInteractionName(interaction);
                }
                break;
            case Interaction.Eat:
                if (furniture.GetModule<FoodContainerModule>() != null)
                {
                    return furniture.GetModule<FoodContainerModule>().GetInteractionName();
                }
                break;
            case Interaction.FreeColonist:
                if (furniture.GetModule<PositionControlModule>() != null)
                {
                    string name = furniture.GetModule<PositionControlModule>().GetInteractionName(interaction);
                    if (name != null) return name;
                }
                break;
            case Interaction.Enjoy:
                if (furniture.GetModule<FireModule>() != null)
                {
                    string name = furniture.GetModule<FireModule>().GetInteractionName(interaction);
                    if (name != null) return name;
                }
                break;
        }

        return base.GetInteractionName(interaction);
    }

    public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        // Concatenates every module's list in module order; duplicates across modules are kept.
        List<Interaction> interactions = new List<Interaction>();
        foreach (var module in furniture.modules)
        {
            interactions.AddRange(module.GetEverPossibleNotRegisteredInteractions());
        }
        return interactions;
    }

    public void SetIsBuilt(bool isBuilt)
    {
        // Built furniture drops the Construct filter, and unbuilt furniture registers it again.
        if (isBuilt)
        {
            UnregisterInteractionWithFilter(new InteractionWithFilter(Interaction.Construct));
        }
        else
        {
            RegisterInteractionWithFilter(new InteractionWithFilter(Interaction.Construct));
        }
    }

    public override void GameObjectDestroyedImpl()
    {
        UnregisterInteractionWithFilter(new InteractionWithFilter(Interaction.Construct));
    }

    public override IEnumerable<InteractionRestricted> GetInteractionsImpl(HumanAI actor, bool issuedByAI,
        bool objectInteraction)
    {
        // Unplaced furniture yields nothing at all.
        if (furniture.IsPlaced())
        {
            if (!furniture.IsBuilt())
            {
                // For constructing walls through this path
                if (furniture.GetModule<WallPartModule>() != null && !furniture.GetModule<WallPartModule>().wall.IsBuilt())
                {
                    // Forwards the interactions of the unbuilt wall this part belongs to. These
                    // come before this furniture's own Construct, which is yielded in either case.
                    foreach (var interaction in furniture.GetModule<WallPartModule>().wall.GetInteractable()
                        .GetInteractions(actor, objectInteraction))
                    {
                        yield return interaction;
                    }
                }

                // For other constructable furniture
                yield return new InteractionRestricted(Interaction.Construct);
            }
            else
            {
                // If already constructed, offer all other modules
                foreach (var module in furniture.modules)
                {
                    // Built furniture offers each module's interactions in module order; Construct
                    // is not offered.
                    foreach (var interaction in module.GetInteractions(actor, issuedByAI, objectInteraction))
                    {
                        yield return interaction;
                    }
                }
            }
        }
    }

    public override Vector3 GetWorldPosition()
    {
        return furniture.GetPosition();
    }

    /// <summary>
    /// Need transform coordinates, because we need to be able to face the interaction location to the furniture
    /// (Doesn't work when the interaction locations are only point, because the direction of transforms is used
    /// for this in multiple places)
    /// </summary>
    public override List<TransformStruct> GetInteractionTransforms(bool constructOrDestroyInteraction)
    {
        // Construct and destroy use eight points derived from the collider footprint, each facing
        // the furniture. Other interactions use the description's authored transforms or the base
        // ones.
        if (constructOrDestroyInteraction)
        {
            Bounds boxCollider = furniture.GetDescription().collider.GetBounds(furniture.GetGameObject());
            // Halved after ToNavObstacleSize, so size holds half-extents of the footprint.
            Vector3 size = FurnitureDescription.ColliderDescription.ToNavObstacleSize(boxCollider.size) / 2;

            // Each point sits 0.4 beyond the footprint edge, with two points per side, each a
            // quarter of the full side length from the centre line. For a converted size of (2, h,
            // 2), the half-extents are (1, 1), which gives points such as (1.4, 0, ±0.5) and
            // (±0.5, 0, 1.4).
            float throffset = 0.4f;
            return new List<Vector3>()
            {
                    new Vector3(+size.x + throffset, 0,  +size.z / 2),
                    new Vector3(+size.x + throffset, 0,  -size.z / 2),
                    new Vector3(-size.x - throffset, 0,  +size.z / 2),
                    new Vector3(-size.x - throffset, 0,  -size.z / 2),

                    new Vector3( +size.x / 2, 0,  +size.z + throffset),
                    new Vector3( -size.x / 2, 0,  +size.z + throffset),
                    new Vector3( +size.x / 2, 0,  -size.z - throffset),
                    new Vector3( -size.x / 2, 0,  -size.z - throffset),
            }.Select(x => {
                // Each local offset is rotated by the furniture rotation and moved to its
                // position. The resulting rotation looks from the point back to the furniture
                // position.
                Vector3 worldPos = furniture.GetRotation() * x + furniture.GetPosition();
                return new TransformStruct(worldPos, Quaternion.LookRotation(furniture.GetPosition() - worldPos, Vector3.up)); }).ToList();
        }
        else
        {
            // Furniture without authored interaction transforms falls back to the base
            // implementation.
            if (furniture.GetDescription().interactionTransforms.Length == 0)
            {
                return base.GetInteractionTransforms(constructOrDestroyInteraction);
            }
            else
            {
                // Authored transforms are local: both position and rotation are turned by the
                // furniture rotation, and the position is offset by the furniture position.
                return furniture.GetDescription().interactionTransforms.Select(x =>
                    new TransformStruct(furniture.GetPosition() + furniture.GetRotation() * x.GetPosition(), furniture.GetRotation() * x.GetRotation())
                ).ToList();
            }
        }
    }

    public override Sprite GetInteractionIcon(Interaction interaction)
    {
        // The first module that returns a non-null icon wins, so module order decides ties; the
        // furniture's own sprite is the fallback.
        foreach (var module in furniture.modules)
        {
            var s = module.GetInteractionIcon(interaction);
            if (s != null)
            {
                return s;
            }
        }

        return furniture.GetDescription().GetSprite();
    }

    public override bool Interact(Interaction interaction, HumanAI human, bool issuedByAI)
    {
        // Unplaced or invalid furniture refuses every interaction.
        if (!furniture.IsPlaced()) return false;

        if (!IsValid()) return false;

        if (!furniture.IsBuilt() && interaction == Interaction.Construct)
        {
            // Construct on a wall part is passed to its wall's interactable, and that call's
            // result is returned.
            if (furniture.GetModule<WallPartModule>() != null)
            {
                // Try constructing the whole wall
                return furniture.GetModule<WallPartModule>().wall.GetInteractable().Interact(interaction, human, issuedByAI);
            }
            else
            {
                furniture.SetIsBuilt(true);
                return true;
            }
        }
        else
        {
            // The first module whose possible interactions include this one performs it, and later
            // modules are not asked. An interaction that no module lists returns false. Construct
            // on already built furniture also ends up here.
            foreach (Module module in furniture.modules)
            {
                if (module.GetPossibleInteractions(human, issuedByAI).Contains(interaction))
                {
                    return module.Interact(interaction, human);
                }
            }
        }
        return false;
    }

    public override bool ObjectInteract(Interaction interaction, HumanAI human, bool issuedByAI, Interactable objectInteractable)
    {
        foreach (Module module in furniture.modules)
        {
            // Follows the same first-match rule as Interact, but with the object-interaction flag
            // set and without the placed or validity checks.
            if (module.GetPossibleInteractions(human, issuedByAI, true).Contains(interaction))
            {
                return module.ObjectInteract(interaction, objectInteractable);
            }
        }
        return false;
    }

    public override Serializable GetSerializable()
    {
        return new IDSerializable(furniture.GetID());
    }
}
