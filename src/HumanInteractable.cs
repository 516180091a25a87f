/*
 * Exposes a living or dead human as something other humans can act on. It decides which
 * interactions an actor is offered, passes performed interactions to the human's effects and
 * faction, and supplies icons, standing spots and a save reference. Most answers are read straight
 * from the wrapped HumanAI, so the offered list changes as the human's health, consciousness,
 * faction and lock-up state change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HumanInteractable : Interactable
{
	/// <summary>
	/// The wrapped human; every override below reads from or forwards to it, and GetSerializable
	/// saves its ID.
	/// </summary>
	private HumanAI human;

	public HumanInteractable(HumanAI human)
	{
		this.human = human;
		// Registration with the bookkeeper happens in the constructor, after the human is
		// assigned, so each new instance is listed without a separate call.
		base.RegisterInteractable();
	}

	public HumanAI GetHuman()
	{
		return this.human;
	}

	public override GameObject GetGameObject()
	{
		return this.human.GetGameObject();
	}

	public override bool IsValid()
	{
		return this.human.IsValid();
	}

	public override long GetGameRepresentationID()
	{
		return this.human.GetID();
	}

	/// <summary>
	/// Gives back the human only when it is a T, so asking for Furniture or Floor yields null;
	/// InteractionRestrictionOwned then treats the target as restricted and
	/// InteractionRestrictionDesignation lets it pass.
	/// </summary>
	public override T GetPrimaryHolder<T>()
	{
		if (this.human is T)
		{
			return this.human as T;
		}
		return null;
	}

	public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
	{
		// A fixed list of twenty interactions, built as a new list on each call.
		return new List<Interaction>
		{
			Interaction.AcceptMigrants,
			Interaction.RejectMigrants,
			Interaction.BandageWounds,
			Interaction.Bury,
			Interaction.Fight,
			Interaction.Kill,
			Interaction.GiveFood,
			Interaction.GiveHealingPotion,
			Interaction.TakeTool,
			Interaction.TakeClothes,
			Interaction.Sleep,
			Interaction.SleepOnGround,
			Interaction.SleepUntilHealthy,
			Interaction.TryFluTreatment,
			Interaction.Talk,
			Interaction.RemoveEquipment,
			Interaction.SplintLeg,
			Interaction.SplintArm,
			Interaction.Trade,
			Interaction.LockUp
		};
	}

	/// <summary>
	/// Lazily yields the offers, and nothing at all when objectInteraction is true. A living
	/// human's effect interactions come first, and when the actor is the human itself they are the
	/// only ones.
	/// </summary>
	public override IEnumerable<InteractionRestricted> GetInteractionsImpl(HumanAI actor, bool issuedByAI, bool objectInteraction = false)
	{
		if (!objectInteraction)
		{
			if (this.human.alive)
			{
				foreach (InteractionRestricted effectInteraction in this.human.effectSet.GetInteractions(actor, issuedByAI, objectInteraction, this.human))
				{
					yield return effectInteraction;
				}
			}

			if (actor != this.human)
			{
				// This sits outside the alive check, so equipment can be stripped whenever the
				// human is unconscious or locked up and carries some.
				if (!this.human.conscious || this.human.IsLockedUp())
				{
					if (this.human.equipmentSet.HasSomeEquipment())
					{
						yield return new InteractionRestricted(Interaction.RemoveEquipment);
					}
				}

				if (this.human.alive)
				{
					if (actor.faction == this.human.faction || this.human.IsLockedUp())
					{
						// Care items need the same faction or a locked-up human, and a human who
						// is either helpless or asleep through SleepUntilHealthy.
						if (this.human.IsHelpless() || (this.human.asleep && this.human.GetCurrentInteraction() == Interaction.SleepUntilHealthy))
						{
							// Offered below 90% of max health and only without an active potion
							// effect: with maxHealth 100, health 89 qualifies and 90 does not. One
							// potion must be available.
							if (this.human.health < this.human.maxHealth * 0.9f && !this.human.effectSet.HasEffect(Effect.Type.HealingPotion))
							{
								yield return new InteractionRestricted(Interaction.GiveHealingPotion, new InteractionRestrictionResourceAvailable(Resource.HealingPotion, 1));
							}
							if (this.human.hunger < 0.5f)
							{
								// Either raw or cooked food, in the amount this human needs, is
								// listed as acceptable.
								Dictionary<Resource, int> food = new Dictionary<Resource, int>
								{
									{
										Resource.FoodRaw,
										this.human.GetNecessaryFoodAmount()
									},
									{
										Resource.FoodCooked,
										this.human.GetNecessaryFoodAmount()
									}
								};
								yield return new InteractionRestricted(Interaction.GiveFood, new InteractionRestrictionResourceAvailable(food, false));
							}
						}
					}
					// Friendly factions get CarryToBed for a helpless human who is not locked up,
					// and Talk plus Hug for anyone who is not helpless.
					if (actor.faction.GetFactionRelationship(this.human.faction) == FactionRelationship.Friendly)
					{
						if (this.human.IsHelpless())
						{
							if (!this.human.IsLockedUp())
							{
								yield return new InteractionRestricted(Interaction.CarryToBed);
							}
						}
						else
						{
							yield return new InteractionRestricted(Interaction.Talk);
							yield return new InteractionRestricted(Interaction.Hug);
						}
					}

					// Searches up to 300 units away for a place that offers LockUp under a faction
					// restriction. The search runs before the helpless check.
					Interactable hasCell = actor.SearchForInteractableWithInteraction(Interaction.LockUp, 300f, new List<InteractionRestriction>
					{
						new InteractionRestrictionFaction()
					}, false, true, default(Vector3));
					if (this.human.IsHelpless() && !this.human.IsLockedUp() && hasCell != null)
					{
						yield return new InteractionRestricted(Interaction.LockUp);
					}

					// One pacifist restriction object is shared by Fight and Kill; Fight needs a
					// conscious target and Kill does not.
					InteractionRestriction pacifistRestriction = new InteractionRestrictionTrait(TraitType.Pacifist, true);
					if (this.human.conscious)
					{
						yield return new InteractionRestricted(Interaction.Fight, pacifistRestriction);
					}
					yield return new InteractionRestricted(Interaction.Kill, pacifistRestriction);
					// The faction may be null; when present, its extra interactions are appended
					// last.
					if (this.human.faction != null)
					{
						foreach (InteractionRestricted factionInteraction in this.human.faction.GetInteractions(this.human))
						{
							yield return factionInteraction;
						}
					}
				}
				else
				{
					// A dead human offers only Bury, plus RemoveEquipment when the conditions
					// above hold.
					yield return new InteractionRestricted(Interaction.Bury);
				}
			}
		}
		yield break;
	}

	public override bool Interact(Interaction interaction, HumanAI actor, bool issuedByAI)
	{
		// The effect set gets the first try. The faction is asked only when no effect handled the
		// interaction, and a missing faction gives false.
		return this.human.effectSet.Interact(interaction, this.human, actor) || (this.human.faction != null && this.human.faction.Interact(interaction, this.human));
	}

	public override Sprite GetInteractionIcon(Interaction interaction)
	{
		// Fight and Kill share one icon and three other interactions have fixed names. Any other
		// interaction loads "Sprites/" plus its enum name, so Talk loads Sprites/Talk, and
		// Resources.Load returns null when no such sprite exists.
		switch (interaction)
		{
		case Interaction.Fight:
		case Interaction.Kill:
			return Resources.Load<Sprite>("Sprites/fight");
		case Interaction.TryFluTreatment:
			return Resources.Load<Sprite>("Sprites/healFlu");
		case Interaction.AcceptMigrants:
			return Resources.Load<Sprite>("Sprites/migrantsAccept");
		case Interaction.RejectMigrants:
			return Resources.Load<Sprite>("Sprites/migrantsReject");
		default:
			return Resources.Load<Sprite>("Sprites/" + interaction.ToString());
		}
	}

	public override List<TransformStruct> GetInteractionTransforms(bool constructOrDestroyInteraction = false)
	{
		// Eight spots around the human in 45° steps. Scaling by 1.5 puts the axis spots at 1.2
		// units, e.g. (0,0,-0.8) becomes (0,0,-1.2), and the diagonal ones at (±0.69,0,±0.69).
		// Each local spot is then combined with the human's transform to place it in the world.
		float radiusScale = 1.5f;
		return new List<TransformStruct>
		{
			new TransformStruct(new Vector3(0f, 0f, -0.8f) * radiusScale, 0f),
			new TransformStruct(new Vector3(-0.46f, 0f, -0.46f) * radiusScale, 45f),
			new TransformStruct(new Vector3(-0.8f, 0f, 0f) * radiusScale, 90f),
			new TransformStruct(new Vector3(-0.46f, 0f, 0.46f) * radiusScale, 135f),
			new TransformStruct(new Vector3(0f, 0f, 0.8f) * radiusScale, 180f),
			new TransformStruct(new Vector3(0.46f, 0f, 0.46f) * radiusScale, 225f),
			new TransformStruct(new Vector3(0.8f, 0f, 0f) * radiusScale, 270f),
			new TransformStruct(new Vector3(0.46f, 0f, -0.46f) * radiusScale, 315f)
		}.Select((TransformStruct x) => this.human.GetTransform() * x).ToList<TransformStruct>();
	}

	public override Vector3 GetWorldPosition()
	{
		Vector3 position = this.human.GetPosition();
		// Flattened to ground height, so (3, 1.7, 5) is reported as (3, 0, 5).
		position.y = 0f;
		return position;
	}

	public override Interactable.Serializable GetSerializable()
	{
		// Saves only the human's ID; Interactable.IDSerializable later finds the holder by that ID
		// in the reference map.
		return new Interactable.IDSerializable(this.human.GetID());
	}
}
