/*
 * Models a fire that can be lit or put out. The lit flag decides which of two interactions is
 * offered. Each successful toggle goes through SetFireOn, which passes the state to the parent's
 * EffectsModule if there is one, and to the AttentionManager on the WorldScripts object. Start
 * replays the stored flag through SetFireOn, because loading a save only sets the field and
 * notifies neither of them.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AttentionModule : Module
{
	public bool lit;

	public override void Start()
	{
		base.Start();
		SetFireOn(lit);
	}

	public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
	{
		return new List<Interaction>
		{
			Interaction.LightBonfire,
			Interaction.PutOutBonfire
		};
	}

	public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
	{
		// Object-targeted queries get nothing, so the toggle is offered only for direct use.
		if (objectInteraction)
		{
			yield break;
		}
		if (!lit)
		{
			yield return new InteractionRestricted(Interaction.LightBonfire);
		}
		else if (lit)
		{
			yield return new InteractionRestricted(Interaction.PutOutBonfire);
		}
	}

	public override bool Interact(Interaction interaction, HumanAI human)
	{
		// The state check makes a repeated request return false. For example, LightBonfire on a
		// fire that is already lit changes nothing.
		if (interaction == Interaction.LightBonfire && !lit)
		{
			SetFireOn(true);
			return true;
		}
		if (interaction == Interaction.PutOutBonfire && lit)
		{
			SetFireOn(false);
			return true;
		}
		return false;
	}

	public void SetFireOn(bool fireOn)
	{
		lit = fireOn;
		if (parent.HasModule<EffectsModule>())
		{
			// Passing this module as the controller makes it one of the EffectsModule's reasons to
			// stay active, and passing false withdraws it.
			parent.GetModule<EffectsModule>().SetTempActive(fireOn, this);
		}
		GameObject.FindWithTag("WorldScripts").GetComponent<AttentionManager>().SetAttentionModuleEnabled(this, lit);
	}

	public override Module.Serializable GetModuleSerializable()
	{
		return new Serializable
		{
			name = name,
			lit = lit
		};
	}

	public override void InitWithModuleSerializable(Module.Serializable serial)
	{
		if (!(serial is Serializable))
		{
			return;
		}
		Serializable serializable = (Serializable)serial;
		lit = serializable.lit;
	}

	[System.Serializable]
	public class Serializable : Module.Serializable
	{
		public bool lit;
	}
}
