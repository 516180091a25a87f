/*
 * Describes one planned interaction: what to do, to which interactable, under which restrictions
 * and priority, and whether the AI issued it. The nested Serializable stores the target through
 * its own save form, and the constructor that takes a reference map restores it. Equals compares
 * target, interaction, AI flag and priority, while EqualsInteraction compares only target and
 * interaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class InteractionInfo
{
	[Serializable]
	public class Serializable
	{
		public Interaction interaction;

		public Interactable.Serializable interactable;

		public List<InteractionRestriction> restrictions;

		public bool issuedByAI;

		public int priority;

		public bool urgent;

		public bool shouldBeFinished;

		public bool isContinuationOrSubtask;

		public Serializable(InteractionInfo info)
		{
			this.interaction = info.interaction;
			// The target is converted to its save form, e.g. an ID for a human. The restrictions
			// list is stored as the same list object, not copied.
			this.interactable = info.interactable.GetSerializable();
			this.restrictions = info.restrictions;
			this.issuedByAI = info.issuedByAI;
			this.priority = info.priority;
			this.urgent = info.urgent;
			this.shouldBeFinished = info.shouldBeFinished;
			this.isContinuationOrSubtask = info.isContinuationOrSubtask;
		}
	}

	public Interaction interaction;

	public Interactable interactable;

	public List<InteractionRestriction> restrictions = new List<InteractionRestriction>();

	public bool issuedByAI;

	public int priority;

	public bool urgent;

	public bool shouldBeFinished;

	public bool isContinuationOrSubtask;

	public InteractionInfo(Interaction interaction, Interactable interactable, List<InteractionRestriction> restrictions, bool issuedByAI, int priority, bool urgent = false, bool shouldBeFinished = false, bool isContinuationOrSubtask = false)
	{
		this.interaction = interaction;
		this.interactable = interactable;
		this.restrictions = restrictions;
		this.issuedByAI = issuedByAI;
		this.priority = priority;
		this.urgent = urgent;
		this.shouldBeFinished = shouldBeFinished;
		this.isContinuationOrSubtask = isContinuationOrSubtask;
	}

	public InteractionInfo(InteractionInfo.Serializable serial, Dictionary<long, Referenceable> references)
	{
		this.interaction = serial.interaction;
		// The reference map must contain the object that the saved target points to.
		this.interactable = serial.interactable.GetDeserializedInteractable(references);
		this.restrictions = serial.restrictions;
		this.issuedByAI = serial.issuedByAI;
		this.priority = serial.priority;
		this.urgent = serial.urgent;
		this.shouldBeFinished = serial.shouldBeFinished;
		this.isContinuationOrSubtask = serial.isContinuationOrSubtask;
	}

	public override string ToString()
	{
		return string.Concat(new object[]
		{
			"(",
			this.interaction.ToString(),
			", Prio: ",
			this.priority,
			", AI: ",
			this.issuedByAI,
			", urgent: ",
			this.urgent,
			", finish: ",
			this.shouldBeFinished,
			")"
		});
	}

	public override bool Equals(object obj)
	{
		InteractionInfo interactionInfo = obj as InteractionInfo;
		// The target is compared by reference; the urgent, finish and subtask flags and the
		// restrictions are ignored.
		return interactionInfo != null && (this.interactable == interactionInfo.interactable && this.interaction == interactionInfo.interaction && this.issuedByAI == interactionInfo.issuedByAI && this.priority == interactionInfo.priority);
	}

	public override int GetHashCode()
	{
		// Priority is left out, so infos that differ only in priority share a hash while staying
		// unequal.
		return this.interaction.GetHashCode() + this.interactable.GetHashCode() + (this.issuedByAI ? 1 : 0);
	}

	public bool EqualsInteraction(object obj)
	{
		InteractionInfo interactionInfo = obj as InteractionInfo;
		return interactionInfo != null && this.interactable == interactionInfo.interactable && this.interaction == interactionInfo.interaction;
	}

	public bool IsRestricted(HumanAI actor)
	{
		// Asks the target for its current offers and counts as restricted when none for this
		// interaction passes. The stored restrictions list is not consulted.
		return !this.interactable.GetInteractions(actor, this.issuedByAI, false).Any((x) => x.interaction == this.interaction && !x.IsRestricted(this.interactable, actor, this.issuedByAI));
	}
}
