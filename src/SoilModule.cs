/*
 * Runs one farm plot through a plant lifecycle of no plant, growing, grown and dead, driven by
 * human interactions, per-tick updates and season change notifications. Sowing rolls a grow time
 * that Update counts down, and on reaching zero the plot switches to the grown model; harvest
 * yield rises with each of the two watering halves that was done. A bug infestation runs on its
 * own timer, spreads once at its halfway point and kills the plant when it runs out. Every stage
 * change goes through Set, which swaps the model, restarts the removal countdown and refreshes
 * registered interactions and infestation particles. Plant state and infestation timers are saved,
 * and the infestation event is relinked by ID after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class SoilModule : Module, SeasonChangeObserver
{
	// '_0' for the first variation, '_1' for the second and so on.
	// The model names have to be set in the prefab for each variation which only needs to have one variation minimum.

	public string resourceName;
	/// <summary>
	/// Base names only; Set appends '_' and a random index below the matching variation count,
	/// loading from Resources/Furniture.
	/// </summary>
	public string modelNameSeed;
	public string modelNameGrown;
	public string modelNameDead;

	/// <summary>
	/// Exclusive upper bound for that random index, so a value of 1 always picks '_0'.
	/// </summary>
	public int modelSeedVariations = 1;
	public int modelGrownVariations = 1;
	public int modelDeadVariations = 1;

	/* if false a random rotation will be applied,
	 * if true only 0 or 180 degrees rotation will be applied. */
	public bool rotationRestricted;

	/// <summary>
	/// Each watering adds this amount again, plus one on normal difficulty. Example: 2 with both
	/// waterings on normal gives 2 + 3 + 3 = 8.
	/// </summary>
	public int defaultYield = 1;

	/** development time without watering */
	public float timeToGrow = 850;
	/** +- `timeToGrowDeviation` can be randomly added/subtracted from `timeToGrow` */
	public float timeToGrowDeviation = 100;
	/// <summary>
	/// Parsed in Start; unless it parses to Skill.Undefined, sowing gets an extra skill
	/// restriction.
	/// </summary>
	public string requiredSowingSkillName;

	/** 'spring', 'summer', & 'fall' if all */
	public string[] seasonNames = { "spring", "summer", "fall" };

	/// <summary>
	/// Prefab under Resources/VFX, loaded the first time an infestation needs particles.
	/// </summary>
	public string infestationParticlesName = "flyParticles";


	private GameObject plant;
	/// <summary>
	/// Stored so the grown model keeps the rotation and scale rolled when the seed model was
	/// placed.
	/// </summary>
	private float plantRotation;
	public enum PlantStage { NoPlant, Growing, Grown, Dead };
	private PlantStage plantStage;
	private float plantScale = 1.0f;

	/// <summary>
	/// Total grow time rolled at sowing; its half separates the first watering window from the
	/// second.
	/// </summary>
	private float timeToGrowThisTime;
	private float timeLeftToGrow = -1;

	/// <summary>
	/// watered1 belongs to the first half of growth and watered2 to the second; both raise the
	/// harvest.
	/// </summary>
	private bool watered1;
	private bool watered2;

	private Resource resource;
	private Season[] seasons;

	/// <summary>
	/// -1 means not infested; any value of 0 or more is the time elapsed since Infest, and that
	/// test is used throughout.
	/// </summary>
	private float infestationProgress = -1;
	/// <summary>
	/// Rolled as a whole number from 70 to 119 by Infest.
	/// </summary>
	private float infestationTotalTime = -1;
	/// <summary>
	/// Keeps SpreadInfestation to at most one call per infestation.
	/// </summary>
	private bool infestationHasSpread;
	private GameObject infestationParticles;
	private BugInfestationEvent infestationEvent;


	// Prevent rapidly toggling a soil tile between different states.
	private const float removalSeconds = 5f;
	/// <summary>
	/// Reset by every stage change and lowered by one per removal or harvest call; starting from 5,
	/// the fifth call changes the plot.
	/// </summary>
	private float removalSecondsLeft;

	private Skill requiredSowingSkill;


	/// <summary>
	/// Caches the parsed resource; while the cached value is Resource.None the lookup runs again on
	/// each call.
	/// </summary>
	public Resource GetResource()
	{
		if(resource == Resource.None)
			resource = GameState.GetResourceByString(resourceName);
		return resource;
	}

	public Season[] GetSeasons()
	{
		// Lazy initialization.
		if(seasons == null)
		{
			// Names are parsed case-insensitively into Season values, and an unknown name makes
			// Enum.Parse throw.
			seasons = seasonNames.Select(x => Enum.Parse(typeof(Season), x, true))
			                     .Cast<Season>()
			                     .ToArray();
		}
		return seasons;
	}


	/// <summary>
	/// Resolves configuration up front, registers sowing or gathering for the current stage and
	/// season, and subscribes so that SeasonUpdated is called on season changes.
	/// </summary>
	public override void Start()
	{
		base.Start();

		// Initialize.
		GetResource();
		GetSeasons();
		requiredSowingSkill = Profession.ParseSkillString(requiredSowingSkillName);

		UpdateInteractionRegistrations();

		GameObject.FindWithTag("WorldScripts").GetComponent<SeasonManager>().seasonChangeObservers.Add(this);
	}

	public override void OnDestroy()
	{
		// When no WorldScripts object can be found, unsubscribing is skipped.
		GameObject worldScripts = GameObject.FindWithTag("WorldScripts");
		if(worldScripts != null)
			worldScripts.GetComponent<SeasonManager>().seasonChangeObservers.Remove(this);
	}


	public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
	{
		return new List<Interaction>
		{
			Interaction.RemovePlant,
			Interaction.WaterPlant,
			Interaction.RemoveInfestedPlants,
			Interaction.RemoveDeadPlants
		};
	}

	/// <summary>
	/// Offers interactions with their restrictions based on the current stage; object interactions
	/// get nothing.
	/// </summary>
	public override IEnumerable<InteractionRestricted> GetInteractions(HumanAI actor, bool issuedByAI, bool objectInteraction)
	{
		if(objectInteraction)
			yield break;

		var resourceRestriction = new InteractionRestrictionResource(GetResource());
		var seasonRestriction = new InteractionRestrictionSeason(GetSeasons());

		// Infested plants can be cleared in any stage.
		if(infestationProgress >= 0)
			yield return new InteractionRestricted(Interaction.RemoveInfestedPlants, (InteractionRestriction)null);

		switch(plantStage)
		{
			case PlantStage.NoPlant:
				// Sowing always needs the plot's resource and an allowed current season.
				var sowRestrictions = new List<InteractionRestriction> { resourceRestriction, seasonRestriction };
				if(requiredSowingSkill != Skill.Undefined)
					sowRestrictions.Add(new InteractionRestrictionSkill(requiredSowingSkill));
				// Not enough time left to grow before a season in which the plant dies.
				if(timeToGrow + timeToGrowDeviation + 30 > SeasonManager.GetTimeUntilSeasonChange() &&
				   !GetSeasons().Contains(SeasonManager.GetNextSeason()))
					sowRestrictions.Add(new InteractionRestrictionNoTimeUntilSeasonChanges());
				// Example with defaults: 850 + 100 + 30 = 980, so with less than 980 left before a
				// change into an unlisted season, the no-time restriction is attached.
				yield return new InteractionRestricted(Interaction.Sow, sowRestrictions);
				break;

			case PlantStage.Growing:
				yield return new InteractionRestricted(Interaction.RemovePlant, (InteractionRestriction)null);
				if(infestationProgress < 0)
				{
					// Example: with 900 total and 600 left the plant is in its first half, so
					// watering is offered until watered1 is set; at 450 or less, watered2 decides.
					if((timeLeftToGrow > timeToGrowThisTime / 2 && !watered1) ||
					   (timeLeftToGrow <= timeToGrowThisTime / 2 && !watered2))
					{
						// Watering needs water that can be taken within a range of 50 and
						// equipment with the watering effect.
						var waterNearby = new InteractionRestrictionCanTakeResourceNearby(Resource.Water, 50);
						var wateringEquipment = new InteractionRestrictionEquipmentEffect(EquipmentEffect.WateringPlants);
						yield return new InteractionRestricted(Interaction.WaterPlant,
							new List<InteractionRestriction> { waterNearby, wateringEquipment });
					}
				}
				break;

			case PlantStage.Grown:
				// An infested grown plant offers no harvest, matching the check in Harvest.
				if(infestationProgress < 0)
					yield return new InteractionRestricted(Interaction.GatherResource,
						new InteractionRestrictionResource(GetResource()));
				break;

			case PlantStage.Dead:
				yield return new InteractionRestricted(Interaction.RemovePlant, (InteractionRestriction)null);
				yield return new InteractionRestricted(Interaction.RemoveDeadPlants, (InteractionRestriction)null);
				break;
		}
	}

	private bool IsSeasonOk()
	{
		Season currentSeason = SeasonManager.GetCurrentSeason();
		return GetSeasons().Contains(currentSeason);
	}


	/// <summary>
	/// Rebuilds the filter registrations: sowing on empty plots and gathering on grown plots, each
	/// only in an allowed season; growing and dead plots register nothing.
	/// </summary>
	private void UpdateInteractionRegistrations()
	{
		ClearRegisteredInteractionWithFilters();

		if(IsSeasonOk())
		{
			switch(plantStage)
			{
				case PlantStage.NoPlant:
					RegisterInteractionWithFilter(
						new InteractionWithFilter(Interaction.Sow, new InteractionFilter(GetResource())));
					break;

				case PlantStage.Grown:
					RegisterInteractionWithFilter(
						new InteractionWithFilter(Interaction.GatherResource, new InteractionFilter(GetResource())));
					break;
			}
		}
	}


	/// <summary>
	/// Fails outside an allowed season or when a plant exists; otherwise rolls the grow time and
	/// clears both watering flags. Example: 850 ± 100 gives a time from 750 to 950.
	/// </summary>
	private bool Sow()
	{
		if(!IsSeasonOk() || plantStage != PlantStage.NoPlant)
			return false;

		Set(PlantStage.Growing);
		timeLeftToGrow = timeToGrow + UnityEngine.Random.Range(-timeToGrowDeviation, timeToGrowDeviation);
		timeToGrowThisTime = timeLeftToGrow;
		watered1 = false;
		watered2 = false;

		UpdateInteractionRegistrations();

		return true;
	}

	/// <summary>
	/// Serves every removal interaction and returns true on each call while a plant exists.
	/// Clearing also ends any infestation, because the particle update inside Set stops it on an
	/// empty plot.
	/// </summary>
	private bool RemovePlant()
	{
		if(plantStage == PlantStage.NoPlant)
			return false;

		removalSecondsLeft--;
		if(removalSecondsLeft <= 0)
			Set(PlantStage.NoPlant);
		return true;
	}

	private bool Harvest()
	{
		if(!IsSeasonOk() || plantStage != PlantStage.Grown || infestationProgress >= 0)
			return false;

		removalSecondsLeft--;
		// The watering flags survive Set(NoPlant), so the yield computed after clearing still
		// counts them.
		if(removalSecondsLeft <= 0)
		{
			Set(PlantStage.NoPlant);
			int minimalYield = 0;
			if(GameState.Instance.worldSettings.difficulty == GameDifficulty.Normal)
				minimalYield = 1;
			// Example with defaults on normal difficulty: both waterings give 1 + 2 + 2 = 5, and
			// neither gives 1.
			int yield = defaultYield +
                       (watered1 ? defaultYield + minimalYield : 0) +
                       (watered2 ? defaultYield + minimalYield : 0);
			GameState.Instance.AddResource(GetResource(), yield);
			FloatingTextManager.ShowText(
				Helper.GetResourceCostString(GetResource(), yield),
				parent.GetPosition(), 3f, Vector3.up, Color.white, FloatingTextTemplate.Ascending);
		}
		return true;
	}


	public override bool Interact(Interaction interaction, HumanAI human)
	{
		switch(interaction)
		{
			case Interaction.Sow:
				return Sow();

			case Interaction.RemoveInfestedPlants:
			case Interaction.RemoveDeadPlants:
			case Interaction.RemovePlant:
				return RemovePlant();

			case Interaction.GatherResource:
				return Harvest();

			case Interaction.WaterPlant:
				if(!IsSeasonOk())
					return false;

				// In the first half without watered1, the call sets watered1; otherwise it sets
				// watered2 if unset, whichever half the plant is in.
				if(timeLeftToGrow > timeToGrowThisTime / 2 && !watered1)
				{
					watered1 = true;
					return true;
				}
				else if(!watered2)
				{
					watered2 = true;
					return true;
				}
				// Both flags already set, so the call falls through to false.
				break;
		}
		return false;
	}


	public bool CanBeInfested()
	{
		// Only a living plant that is not already infested qualifies.
		return (plantStage == PlantStage.Growing || plantStage == PlantStage.Grown) && infestationProgress < 0;
	}

	public bool IsInfested()
	{
		return infestationProgress >= 0;
	}

	/// <summary>
	/// Starts the infestation timer and keeps the event for the later spread; does nothing when
	/// CanBeInfested is false.
	/// </summary>
	public void Infest(BugInfestationEvent infestationEvent)
	{
		if(!CanBeInfested())
			return;
		infestationProgress = 0;
		infestationTotalTime = UnityEngine.Random.Range(70, 120);
		infestationHasSpread = false;
		this.infestationEvent = infestationEvent;
		UpdateInfestationVFX();
	}

	/// <summary>
	/// UpdateInfestationVFX passes false so that this call does not run it again from inside
	/// itself.
	/// </summary>
	public void StopInfestation(bool updateVFX = true)
	{
		infestationProgress = -1;
		infestationHasSpread = false;
		infestationEvent = null;
		if(updateVFX)
			UpdateInfestationVFX();
	}


	public override void Update(float updateDeltaTime)
	{
		base.Update(updateDeltaTime);

		if(plantStage == PlantStage.Growing)
		{
			timeLeftToGrow -= updateDeltaTime;
			if(timeLeftToGrow <= 0)
				Set(PlantStage.Grown, plantRotation, plantScale);
		}
		if(infestationProgress >= 0)
		{
			infestationProgress += updateDeltaTime;
			// Example: with a total of 100, the infestation spreads once at 50 and kills the plant
			// once progress passes 100.
			if(infestationProgress >= 0 && !infestationHasSpread && infestationProgress >= infestationTotalTime * 0.5f)
			{
				infestationHasSpread = true;
				SpreadInfestation();
			}
			if(infestationProgress > infestationTotalTime)
			{
				// Stopping first clears the infestation state and hides the particles before the
				// plant switches to its dead model.
				StopInfestation();
				Set(PlantStage.Dead);
			}
		}
	}

	private void SpreadInfestation()
	{
		// Passes this plot's position to the event that started the infestation.
		infestationEvent.SpreadInfestation(parent.GetPosition());
	}

	private void UpdateInfestationVFX()
	{
		// An empty or dead plot cannot stay infested, so its infestation state is ended before the
		// particles are handled.
		if(plantStage == PlantStage.NoPlant || plantStage == PlantStage.Dead)
			StopInfestation(false);
		if(infestationParticles == null && infestationProgress >= 0)
		{
			GameObject prefabParticles = Resources.Load<GameObject>("VFX/" + infestationParticlesName);
			if(prefabParticles == null)
				throw new Exception("SoilModule: Couldn't load infestation particles prefab 'Resources/VFX/" + infestationParticlesName + "'");
			infestationParticles = GameObject.Instantiate(prefabParticles, parent.GetTransform());
			Bounds bounds = Helper.GetBounds(plant);
			// Example: bounds centered at a height of 1 with half-height 0.5 give 1.35; with the
			// plot at 0.5, the local offset is 0.85.
			float y = bounds.center.y + bounds.extents.y * 0.7f;
			infestationParticles.transform.localPosition = new Vector3(0, y - parent.GetPosition().y, 0);
		}
		// Play is only called when the particles are not already playing. When the infestation
		// ends the object is deactivated, not destroyed, so a later infestation reuses it.
		if(infestationProgress >= 0 && !infestationParticles.GetComponent<ParticleSystem>().isPlaying)
		{
			infestationParticles.SetActive(true);
			infestationParticles.GetComponent<ParticleSystem>().Play();
		}
		else if(
			infestationProgress < 0 &&
			infestationParticles != null && infestationParticles.GetComponent<ParticleSystem>().isPlaying)
		{
			infestationParticles.SetActive(false);
		}
	}


	private void Set(PlantStage stage)
	{
		// Restricted rotation picks 0 or 180 degrees; otherwise a whole degree from 0 to 359.
		// Scale is always 0.8 to 1.2.
		if(rotationRestricted)
			Set(
				stage,
				UnityEngine.Random.Range(0, 2) == 0 ? 0 : 180,
				UnityEngine.Random.Range(0.8f, 1.2f));
		else
			Set(stage, UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0.8f, 1.2f));
	}

	private void Set(PlantStage stage, float rotation, float scale)
	{
		// An unchanged stage keeps its model, countdown and random look.
		if(plantStage == stage)
			return;

		plantStage = stage;
		plantRotation = rotation;
		plantScale = scale;

		removalSecondsLeft = removalSeconds;

		string modelName = null;

		// NoPlant leaves modelName null, so the old model is destroyed and not replaced.
		switch(stage)
		{
			case PlantStage.Growing:
				modelName = modelNameSeed + "_" + UnityEngine.Random.Range(0, modelSeedVariations);
				break;

			case PlantStage.Grown:
				modelName = modelNameGrown + "_" + UnityEngine.Random.Range(0, modelGrownVariations);
				break;

			case PlantStage.Dead:
				modelName = modelNameDead + "_" + UnityEngine.Random.Range(0, modelDeadVariations);
				break;
		}

		if(plant != null)
			GameObject.Destroy(plant);
		if(modelName != null)
		{
			GameObject modelPrefab = (GameObject)Resources.Load("Furniture/" + modelName);
			if(modelPrefab == null)
				throw new Exception("Couldn't load plant model with name 'Resources/Furniture/'" + modelName);
			plant = GameObject.Instantiate(modelPrefab, parent.GetTransform());
			plant.transform.localRotation = Quaternion.AngleAxis(plantRotation, Vector3.up);
			// Multiplies the prefab's own scale rather than replacing it.
			plant.transform.localScale = plant.transform.localScale * plantScale;
		}

		// The particle update also ends an infestation when the new stage is NoPlant or Dead.
		UpdateInteractionRegistrations();
		UpdateInfestationVFX();
	}


	/// <summary>
	/// Only sowing and harvesting get localized names, with the resource's display name in
	/// 'object'; other interactions return null.
	/// </summary>
	public string GetInteractionName(Interaction interaction)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters["object"] = GameState.GetDisplayNameOfResource(GetResource());

		switch(interaction)
		{
			case Interaction.Sow:
				return Helper.SubstituteText(Localization.GetText("SowObject"), parameters);

			case Interaction.GatherResource:
				return Helper.SubstituteText(Localization.GetText("HarvestObject"), parameters);
		}
		return null;
	}


	/// <summary>
	/// Ignores notifications without a change. A growing or grown plant dies when its season is no
	/// longer allowed; empty and dead plots stay as they are.
	/// </summary>
	public void SeasonUpdated(Season season, bool changed)
	{
		if(!changed)
			return;
		UpdateInteractionRegistrations();

		if(!IsSeasonOk())
		{
			if(plantStage == PlantStage.Growing || plantStage == PlantStage.Grown)
				Set(PlantStage.Dead);
		}
	}


	public override Module.Serializable GetModuleSerializable()
	{
		var s = new Serializable();
		s.name = name;
		s.plantStage = plantStage;
		s.timeLeftToGrow = timeLeftToGrow;
		s.timeToGrowThisTime = timeToGrowThisTime;
		s.watered1 = watered1;
		s.watered2 = watered2;
		s.infestationProgress = infestationProgress;
		s.infestationTotalTime = infestationTotalTime;
		s.infestationHasSpread = infestationHasSpread;
		// -1 marks no event and is what InitReferencesFromSerializable checks for.
		s.infestationEventID = infestationEvent == null ? -1 : infestationEvent.GetID();
		return s;
	}

	/// <summary>
	/// Timers are restored before Set, so the particle update inside Set recreates particles for a
	/// saved infestation; rotation, scale and model variation are rolled again.
	/// </summary>
	public override void InitWithModuleSerializable(Module.Serializable serial)
	{
		if(!(serial is Serializable))
			return;
		Serializable m = (Serializable)serial;

		timeLeftToGrow = m.timeLeftToGrow;
		timeToGrowThisTime = m.timeToGrowThisTime;
		watered1 = m.watered1;
		watered2 = m.watered2;
		infestationProgress = m.infestationProgress;
		infestationTotalTime = m.infestationTotalTime;
		infestationHasSpread = m.infestationHasSpread;

		Set(m.plantStage);
	}

	public override void InitReferencesFromSerializable(Module.Serializable serial,
		Dictionary<long, Referenceable> references)
	{
		if(!(serial is Serializable))
			return;
		Serializable m = (Serializable)serial;

		// An entry that is not a BugInfestationEvent becomes null through the 'as' cast.
		infestationEvent =
			m.infestationEventID >= 0 ? references[m.infestationEventID] as BugInfestationEvent : null;
	}

	/// <summary>
	/// The -1 defaults match the runtime markers for no grow timer and no infestation.
	/// </summary>
	[Serializable]
	public class Serializable : Module.Serializable
	{
		public PlantStage plantStage;

		public float timeLeftToGrow = -1;

		public float timeToGrowThisTime;
		public bool watered1;
		public bool watered2;

		public float infestationProgress = -1;
		public float infestationTotalTime = -1;
		public bool infestationHasSpread;
		public long infestationEventID = -1;
	}
}
