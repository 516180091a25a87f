/*
 * Base for anything humans can act on. Subclasses list raw offers in GetInteractionsImpl.
 * GetInteractions wraps each offer with restrictions that depend on the actor and on the lock
 * holder, and GetPossibleInteractions and IsPossibleInteraction then drop the restricted ones.
 * Instances register with the InteractableBookkeeper singleton and unregister on destruction or
 * finalization. Static helpers sort interactions into categories, and
 * GetValidInteractionTransforms narrows candidate standing spots to reachable, unobstructed ones
 * using the navigation mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public abstract class Interactable
{
	[Serializable]
	public abstract class Serializable
	{
		public abstract Interactable GetDeserializedInteractable(Dictionary<long, Referenceable> references);
	}

	[Serializable]
	public class IDSerializable : Interactable.Serializable
	{
		public long ID;

		public IDSerializable(long ID)
		{
			this.ID = ID;
		}

		/// <summary>
		/// Looks the ID up in the map and asks that holder for its interactable. A missing ID makes
		/// the dictionary indexer throw, and an entry that is not an InteractableHolder ends in a
		/// null dereference.
		/// </summary>
		public override Interactable GetDeserializedInteractable(Dictionary<long, Referenceable> references)
		{
			return (references[this.ID] as InteractableHolder).GetInteractable();
		}
	}

	/// <summary>
	/// Zero means unlocked. Any other value is the ID of the human holding the lock, and
	/// GetInteractions then restricts everyone else.
	/// </summary>
	public long interactionLockID { get; private set; }

	public abstract IEnumerable<InteractionRestricted> GetInteractionsImpl(HumanAI actor, bool issuedByAI, bool objectInteraction = false);

	public abstract Sprite GetInteractionIcon(Interaction interaction);

	public abstract Vector3 GetWorldPosition();

	public abstract List<Interaction> GetEverPossibleNotRegisteredInteractions();

	public abstract GameObject GetGameObject();

	public abstract long GetGameRepresentationID();

	public abstract Interactable.Serializable GetSerializable();

	public virtual void UpdatePosition()
	{
	}

	/// <summary>
	/// Runs on finalization, on the runtime's finalizer thread rather than the game's main thread.
	/// </summary>
	~Interactable()
	{
		this.UnregisterInteractable();
	}

	/// <summary>
	/// Default for objects with no holder; HumanInteractable overrides it to return its human.
	/// </summary>
	public virtual T GetPrimaryHolder<T>() where T : class
	{
		return null;
	}

	/// <summary>
	/// The localization key is the enum name, e.g. Talk looks up "Talk".
	/// </summary>
	public virtual string GetInteractionName(Interaction interaction)
	{
		return Localization.GetText(interaction.ToString());
	}

	public void SetInteractionLockID(long id)
	{
		this.interactionLockID = id;
	}

	/// <summary>
	/// Lazy wrapper around the subclass offers. For each offer it adds a Locked restriction when
	/// another human holds the lock (lock 42, actor 7), and one more restriction each when the
	/// actor can't walk, can't work or is locked up. Restrictions are only attached here;
	/// IsRestricted judges them later.
	/// </summary>
	public IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction = false)
	{
        foreach (InteractionRestricted interactionRestricted in this.GetInteractionsImpl(actor, issuedByAI, objectInteraction))
		{
			if (this.interactionLockID != 0L && this.interactionLockID != actor.GetID())
			{
				interactionRestricted.AddRestriction(new InteractionRestrictionLocked());
			}
			if (!actor.CanWalk())
			{
				interactionRestricted.AddRestriction(new InteractionRestrictionCantWalk());
			}
			if (!actor.CanWork())
			{
				interactionRestricted.AddRestriction(new InteractionRestrictionCantWork());
			}
			if (actor.IsLockedUp())
			{
				interactionRestricted.AddRestriction(new InteractionRestrictionLockedUp());
			}
			yield return interactionRestricted;
		}
        yield break;
    }

    /// <summary>
    /// Collects interactions with at least one unrestricted entry. Duplicates collapse in the set,
    /// and an interaction offered twice counts if either copy passes.
    /// </summary>
    public HashSet<Interaction> GetPossibleInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction = false)
	{
		HashSet<Interaction> hashSet = new HashSet<Interaction>();
		foreach (InteractionRestricted interactionRestricted in this.GetInteractions(actor, issuedByAI, objectInteraction))
		{
			if (!interactionRestricted.IsRestricted(this, actor, issuedByAI))
			{
				hashSet.Add(interactionRestricted.interaction);
			}
		}
		return hashSet;
	}

	/// <summary>
	/// Stops at the first unrestricted entry for the interaction, so later offers are never
	/// produced.
	/// </summary>
	public bool IsPossibleInteraction(Interaction interaction, HumanAI actor, bool issuedByAI, bool objectInteraction = false)
	{
		foreach (InteractionRestricted interactionRestricted in this.GetInteractions(actor, issuedByAI, objectInteraction))
		{
			if (interactionRestricted.interaction == interaction && !interactionRestricted.IsRestricted(this, actor, issuedByAI))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The default refuses every interaction; subclasses return true when they handled it.
	/// </summary>
	public virtual bool Interact(Interaction interaction, HumanAI human, bool issuedByAI)
	{
		return false;
	}

	public virtual bool ObjectInteract(Interaction interaction, HumanAI human, bool issuedByAI, Interactable objectInteractable)
	{
		return false;
	}

	protected void RegisterInteractable()
	{
		// Both methods go through InteractableBookkeeper.Instance, so that singleton must exist
		// before any interactable is constructed or destroyed.
		InteractableBookkeeper.Instance.AddInteractions(this);
	}

	protected void UnregisterInteractable()
	{
		InteractableBookkeeper.Instance.RemoveInteractions(this);
	}

	public void RegisterInteractionWithFilter(InteractionWithFilter interactionWithFilter)
	{
		InteractableBookkeeper.Instance.AddInteractionWithFilter(interactionWithFilter, this);
	}

	public void UnregisterInteractionWithFilter(InteractionWithFilter interactionWithFilter)
	{
		InteractableBookkeeper.Instance.RemoveInteractionWithFilter(interactionWithFilter, this);
	}

	/// <summary>
	/// Category tests; an interaction can be in several, e.g. Talk counts as idle and as party, and
	/// Bury as carrying and as work.
	/// </summary>
	public static bool IsSleeping(Interaction interaction)
	{
		return interaction == Interaction.Sleep || interaction == Interaction.SleepOnGround || interaction == Interaction.SleepUntilHealthy;
	}

	public static bool IsFighting(Interaction interaction)
	{
		return interaction == Interaction.Fight || interaction == Interaction.Kill || interaction == Interaction.Destroy;
	}

	public static bool IsCarrying(Interaction interaction)
	{
		return interaction == Interaction.Bury || interaction == Interaction.CarryToBed || interaction == Interaction.LockUp;
	}

	public static bool IsIdle(Interaction interaction)
	{
		return interaction == Interaction.Talk || interaction == Interaction.Relax || interaction == Interaction.Sit;
	}

	public static bool IsParty(Interaction interaction)
	{
		return interaction == Interaction.DrinkBeer || interaction == Interaction.Dance || interaction == Interaction.Eat || interaction == Interaction.Talk;
	}

	public static bool IsWork(Interaction interaction)
	{
		// The fixed list of learning, building, trading and burying is checked first, then each
		// profession's work set; anything in neither is not work.
		if (new Interaction[]
        {
			Interaction.LearnCrafting,
			Interaction.LearnFarming,
			Interaction.LearnFighting,
			Interaction.LearnForesting,
			Interaction.LearnMedicine,
			Interaction.LearnMining,
			Interaction.LearnResearching,
			Interaction.Construct,
			Interaction.Trade,
			Interaction.Bury
		}.Contains(interaction))
		{
			return true;
		}
		foreach (HashSet<Interaction> value in Profession.workInteractions.Values)
		{
			if (value.Contains(interaction))
			{
				return true;
			}
		}
		return false;
	}

	public static bool CanSkipWalking(Interaction interaction)
	{
		return interaction == Interaction.Sleep || interaction == Interaction.SplintLeg || interaction == Interaction.SplintArm;
	}

	public static bool RequiresWalking(Interaction interaction)
	{
		// Only these six interactions need no walk; every other value requires walking.
		switch (interaction)
		{
		case Interaction.NoInteraction:
		case Interaction.SleepOnGround:
		case Interaction.ChangeProfession:
		case Interaction.GiveProductionOrders:
		case Interaction.TakeOwnership:
		case Interaction.GiveUpOwnership:
			return false;
		default:
			return true;
		}
	}

	/// <summary>
	/// Allowed while locked up if no walking is needed, or if the interaction is Sit and the
	/// actor's position controller is this furniture's PositionControlModule.
	/// </summary>
	public static bool CanDoWhileLockedUp(Interaction interaction, Interactable interactable, HumanAI actor)
	{
		Furniture primaryHolder = interactable.GetPrimaryHolder<Furniture>();
		bool sitsOnHoldingFurniture = primaryHolder != null && actor.GetPositionController() == primaryHolder.GetModule<PositionControlModule>() && interaction == Interaction.Sit;
		return !Interactable.RequiresWalking(interaction) || sitsOnHoldingFurniture;
	}

	/// <summary>
	/// Default standing spots: the world position and four points 0.1 units left, right, forward
	/// and back, all unrotated.
	/// </summary>
	public virtual List<TransformStruct> GetInteractionTransforms(bool constructOrDestroyInteraction = false)
	{
		return new List<TransformStruct>
		{
			new TransformStruct(this.GetWorldPosition(), Quaternion.identity),
			new TransformStruct(this.GetWorldPosition() + Vector3.left * 0.1f, Quaternion.identity),
			new TransformStruct(this.GetWorldPosition() + Vector3.right * 0.1f, Quaternion.identity),
			new TransformStruct(this.GetWorldPosition() + Vector3.forward * 0.1f, Quaternion.identity),
			new TransformStruct(this.GetWorldPosition() + Vector3.back * 0.1f, Quaternion.identity)
		};
	}

	/// <summary>
	/// Height above ground at which the obstruction test runs; subclasses can override it.
	/// </summary>
	protected virtual float GetInteractionHeight()
	{
		return 1f;
	}

	/// <summary>
	/// Returns only the candidate spots an actor can reach and that have a clear line to the
	/// target. Each kept spot takes the navmesh-snapped position but keeps its candidate rotation.
	/// </summary>
	public List<TransformStruct> GetValidInteractionTransforms(GameObject actor, bool constructOrDestroyInteraction)
	{
		Vector3 heightOffset = new Vector3(0f, this.GetInteractionHeight(), 0f);
		List<TransformStruct> list = new List<TransformStruct>();
		List<GameObject> ignoredGameObjects = new List<GameObject>
		{
			actor,
			this.GetGameObject()
		};
		foreach (TransformStruct transformStruct in this.GetInteractionTransforms(constructOrDestroyInteraction))
		{
			NavMeshHit navMeshHit;
			// Snaps within 1.4 units on any area (mask -1). A spot with no navmesh nearby is
			// dropped and drawn red for ten seconds.
			if (!NavMesh.SamplePosition(transformStruct.position, out navMeshHit, 1.4f, -1))
			{
				Debug.DrawLine(this.GetWorldPosition() + Vector3.up, transformStruct.position + Vector3.up, Color.red, 10f);
			}
			else
			{
				Vector3 rayStart = this.GetWorldPosition() + heightOffset;
				Vector3 standPoint = navMeshHit.position + heightOffset;
				// The test line starts halfway from the raised target to the raised stand point.
				// With the target at (0,0,0), stand point (2,0,0) and height 1, it runs from
				// (1,1,0) to (2,1,0), so only the half nearer the stand point is tested.
				rayStart += (standPoint - rayStart) * 0.5f;
				Predicate<GameObject> ignoredGameObjectsPredicate = null;
				// For targets held by a Floor, furniture objects do not count as blocking.
				if (this.GetPrimaryHolder<Floor>() != null)
				{
					ignoredGameObjectsPredicate = ((GameObject x) => x.GetComponent<FurnitureMonoBehaviour>() != null);
				}
				// Blocked spots are drawn yellow and dropped; clear ones are drawn green and kept.
				if (Helper.IsAnythingInWayOfInteraction(rayStart, standPoint, actor, this.GetGameObject(), ignoredGameObjectsPredicate))
				{
					Debug.DrawLine(rayStart, standPoint, Color.yellow, 10f);
				}
				else
				{
					Debug.DrawLine(rayStart, standPoint, Color.green, 10f);
					list.Add(new TransformStruct(navMeshHit.position, transformStruct.rotation));
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Unregisters first, then lets subclasses clean up; the base hook unregisters again.
	/// </summary>
	public void GameObjectDestroyed()
	{
		this.UnregisterInteractable();
		this.GameObjectDestroyedImpl();
	}

	public virtual void GameObjectDestroyedImpl()
	{
		this.UnregisterInteractable();
	}

	/// <summary>
	/// Every interactable is valid by default; HumanInteractable defers to its human.
	/// </summary>
	public virtual bool IsValid()
	{
		return true;
	}
}
