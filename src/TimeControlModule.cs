/*
 * Switches controlled modules on and off by season and time of day. Update compares the current
 * state with ShouldBeActive: turning on waits out a random delay rolled at each turn-off, while
 * turning off happens at once. Only an entry named 'sound' has an effect, forwarding the state to
 * the parent's SoundModule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class TimeControlModule : Module
{
	/** 'spring', 'summer', & 'fall' if all */
	public string[] activeSeasonNames;

	/** default: 0.6, ondefault: e.g. 23 */
	public float turnOffTime = 0.6f;
	/** default: 23, ondefault: e.g. 0.6 */
	public float turnOnTime;

	public string[] controlledModules = new string[0];


	private bool active;
	private float remainingStartDelay;

	private Season[] activeSeasons;


	public Season[] GetActiveSeasons()
	{
		// Lazy initialization.
		if(activeSeasons == null)
		{
			activeSeasons = activeSeasonNames.Select(x => Enum.Parse(typeof(Season), x, true))
			                     .Cast<Season>()
			                     .ToArray();
		}
		return activeSeasons;
	}

	public override void Start()
	{
		// Starting inactive also rolls the first start delay.
		SetActive(false);
	}

	public override void Update(float updateDeltaTime)
	{
		if(!active && ShouldBeActive())
		{
			// The delay only runs down while activation is due.
			if(remainingStartDelay > 0f)
			{
				remainingStartDelay -= updateDeltaTime;
				return;
			}
			SetActive(true);
			return;
		}

		if(active && !ShouldBeActive())
		{
			SetActive(false);
		}
	}

	private bool ShouldBeActive()
	{
		Season currentSeason = SeasonManager.GetCurrentSeason();
		bool isInActiveSeason = false;
		for(int i = 0; i < GetActiveSeasons().Count(); i++)
		{
			if(GetActiveSeasons()[i] == currentSeason)
			{
				isInActiveSeason = true;
				break;
			}
		}

		if(!isInActiveSeason)
			return false;

		var dayTime = DayTimeController.GetDayTime();
		// On before off is one continuous span; otherwise the span wraps around. Example: on 23
		// and off 0.6 is active above 23 or below 0.6.
		if(turnOnTime < turnOffTime)
			return dayTime > turnOnTime && dayTime < turnOffTime;
		else
			return dayTime < turnOffTime || dayTime > turnOnTime;
	}

	public void SetActive(bool active)
	{
		this.active = active;
		foreach(string module in controlledModules)
		{
			if(module == "sound" && parent.GetModule<SoundModule>() != null)
				parent.GetModule<SoundModule>().SetActive(active);
		}
		if(!active)
			remainingStartDelay = UnityEngine.Random.Range(0f, randomStartDelay);
	}

	/** This delays the activation of the device after it turned off for a random time
	 * between 0 and randomStartDelay */
	public float randomStartDelay = 10f;

	public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
	{
		return new List<Interaction>();
	}
}
