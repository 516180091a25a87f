/*
 * Switches a group of sibling modules on and off together. Init resolves the names in
 * modulesToControl to modules of the parent and keeps only EffectControlledModule instances. Other
 * modules request activity through SetTempActive. The effects stay on while any requester remains,
 * or at night when turnOnDuringNight is set. Each Update re-evaluates this and calls into the
 * modules only when the state changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class EffectsModule : Module
{
	public string[] modulesToControl = new string[0];
	public bool turnOnDuringNight = false;

	private List<Validatable> tempControllers = new List<Validatable>();
	private bool tempActive;
	private bool lastActive;
	private List<EffectControlledModule> controlledModules = new List<EffectControlledModule>();

	private bool initalized = false;

	public override void Start()
	{
		Init();
	}

	public void Init()
	{
		if(initalized)
		{
			return;
		}
		initalized = true;

		// Names whose module is missing or not effect-controlled are dropped from the list.
		controlledModules = modulesToControl
			.Select(x => parent.GetModule(FurnitureDescription.GetModuleType(x)))
			.Where(x => x is EffectControlledModule)
			.Select(x => x as EffectControlledModule)
			.ToList();
		
		SetActiveImpl(false);
	}

	public override void Update(float updateDeltaTime)
	{
		UpdateEffects();
	}

	private void UpdateEffects()
	{
		bool desiredState = tempActive;
		if(turnOnDuringNight && !DayTimeController.IsDay())
		{
			// This branch always yields true, so at night the effects are on whatever the
			// requesters want.
			desiredState = tempActive || turnOnDuringNight;
		}

		if (desiredState != lastActive)
		{
			SetActiveImpl(desiredState);
		}
	}

	public void SetTempActive(bool tempActive, Validatable tempController)
	{
		if (tempActive)
		{
			// Controllers are kept in a list, not a set, so one added twice needs two removals
			// before it stops counting.
			tempControllers.Add(tempController);
		}
		else
		{
			tempControllers.Remove(tempController);
		}
		this.tempActive = tempControllers.Any();

		UpdateEffects();
	}

	private void SetActiveImpl(bool active)
	{
		if(parent == null)
		{
			// parent has been destroyed, so we don't need this..
			return;
		}
		// Init runs first so that a call arriving before Start still finds the controlled modules
		// resolved.
		Init();
		lastActive = active;
		controlledModules.ForEach(x => x.SetActive(active));
	}

	public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
	{
		return new List<Interaction>();
	}
}
