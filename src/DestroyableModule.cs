/*
 * Gives furniture health that Destroy interactions wear down by one point per call. Start sets
 * health to maxHealth unless a loaded save has already marked the module initialized, so restored
 * damage is kept. When health reaches zero, the actor's finished-destruction callback fires,
 * owners of furniture in the same room may receive a thought, and the parent is destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class DestroyableModule : Module
{
	public float maxHealth = 10;
	private float health;
	private bool initialized;

	public override void Start()
	{
		if (!initialized)
		{
			initialized = true;
			health = maxHealth;
		}
	}

	public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
	{
		return new List<Interaction>
		{
			 Interaction.Destroy
		};
	}

	public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
	{
		if (objectInteraction)
		{
			yield break;
		}
		// Offered when the actor belongs to another faction or the request comes from AI. A player
		// order against the player's own furniture therefore gets nothing.
		if (parent.faction != actor.faction | issuedByAI)
		{
			yield return new InteractionRestricted(Interaction.Destroy);
		}
	}

	public override bool Interact(Interaction interaction, HumanAI human)
	{
		if (interaction == Interaction.Destroy)
		{
			// With the default maxHealth of 10, the tenth Destroy call brings health to 0 and
			// destroys the furniture.
			health--;
			if (health <= 0)
			{
				human.onFinishedDestruction.Invoke();

				Room room = GameObject.FindWithTag("WorldScripts").GetComponent<ConstructionManager>().GetRoomOfPoint(new GridPoint(parent.GetPosition(), true));
				if(room != null)
				{
					// Only furniture that can be part of a room triggers the thought. Only owners
					// who are valid and alive receive it, one thought for each owned piece of
					// furniture in that room.
					if (parent.GetDescription().CanBePartOfRoom())
					{
						foreach (var furnitureOwnershipModule in room.furnitures.Select(x => x.GetModule<OwnershipModule>())
							.Where(x => x != null && x.IsOwnerValidAndAlive()))
						{
							furnitureOwnershipModule.owner.thoughtSet.AddThought(new TimedThought(Thought.Type.MyFurnitureDestroyed, furnitureOwnershipModule.owner), furnitureOwnershipModule.owner);
						}
					}
				}

				parent.Destroy();
			}

			// This runs on every hit, including the final one after the parent is destroyed, so
			// each hit on colony furniture shows a Fight notification.
			if (parent.faction != null)
			{
				if (parent.faction.GetFactionType() == FactionType.Colony)
				{
					NotificationPanel.ShowNotification(NotificationMessage.Fight, parent, false);
				}
			}
			return true;
		}
		return false;
	}

	#region ModuleSerializable

	public override Module.Serializable GetModuleSerializable()
	{
		return new Serializable(this);
	}

	public override void InitWithModuleSerializable(Module.Serializable serial)
	{
		if (!(serial is Serializable))
		{
			return;
		}
		Serializable serializable = (Serializable)serial;
		health = serializable.health;
		// Restoring initialized as true keeps Start from resetting health to maxHealth.
		initialized = serializable.initialized;
	}

	[System.Serializable]
	public class Serializable : Module.Serializable
	{
		public float health;
		public bool initialized;

		public Serializable(DestroyableModule module)
		{
			name = module.name;
			health = module.health;
			initialized = module.initialized;
		}
	}

	#endregion
}
