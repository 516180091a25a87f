/*
 * Tracks one character's current job, its toggleable specializations, and experience and level (0
 * to 3) for every job, and turns this state into the list of work interactions the character may
 * take on. SetProfession and SetSpecializationActive change the job state and abort running work
 * through HumanAI, while GetInteractions reads the same state to build restricted interactions.
 * Experience comes in through AddExperiencePoints and is measured against the static
 * experienceTargets thresholds. It becomes a level only when Promote is called, and levels then
 * gate skills through skillUnlockLevels. RandomizeExperience replaces all experience and levels at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class Profession
{
	/// <summary>
	/// Holds the specializations of the current job only and is rebuilt on each job change;
	/// SetSpecializationActive indexes it by position, so those indices match
	/// GetSpecializationNames and GetSpecializationValues.
	/// </summary>
	private List<ProfessionSpecialization> specializations;

	/// <summary>
	/// Static icon cache shared by all instances, filled on the first GetProfessionSprite call.
	/// </summary>
	private static Dictionary<ProfessionType, Sprite> sprites;

	public ProfessionType type { get; private set; }

	/// <summary>
	/// Experience per job as a float, so scaled fractional gains accumulate; ClearExperience seeds
	/// every ProfessionType so lookups by key do not miss.
	/// </summary>
	private Dictionary<ProfessionType, float> professionExperiences = new Dictionary<ProfessionType, float>(default(ProfessionTypeComparer));

	/// <summary>
	/// Level per job, starting at 0; Promote raises it one step at a time and cannot go past 3,
	/// because progress reads -1 at that level.
	/// </summary>
	private Dictionary<ProfessionType, int> professionLevels = new Dictionary<ProfessionType, int>(default(ProfessionTypeComparer));

	public Profession()
	{
		// Starts with no job, no specializations and zero experience for every job.
		type = ProfessionType.NoJob;
		specializations = new List<ProfessionSpecialization>();
		ClearExperience();
		// In the editor only, checks that every Skill except Undefined has an entry in
		// skillUnlockLevels, because HasSkill and GetReasonForMissingSkill look skills up by key
		// and would throw for a missing one.
		if (Application.isEditor)
		{
			foreach (Skill skill in Enum.GetValues(typeof(Skill)))
			{
				if (skill != Skill.Undefined && !skillUnlockLevels.Any(x => x.Key == skill))
				{
					throw new Exception("skill has no unlock level: " + skill.ToString());
				}
			}
		}
	}

	private void ClearExperience()
	{
		// Replaces both dictionaries rather than zeroing them, and adds every ProfessionType so
		// all later indexer reads find a key.
		professionLevels = new Dictionary<ProfessionType, int>(default(ProfessionTypeComparer));
		professionExperiences = new Dictionary<ProfessionType, float>(default(ProfessionTypeComparer));
		foreach (ProfessionType professionType in Enum.GetValues(typeof(ProfessionType)))
		{
			professionExperiences.Add(professionType, 0f);
			professionLevels.Add(professionType, 0);
		}
	}

	public void SetProfession(ProfessionType type, HumanAI human)
	{
		// Switching to the current job returns at once, keeping the specializations and skipping
		// the tutorial notice.
		if (this.type == type)
		{
			return;
		}
		// Runs before type changes so that the interactions aborted are those of the old job;
		// workInteractions must hold that job or the lookup throws.
		human.AbortInteractionsWhere(x => workInteractions[this.type].Contains(x.interaction));
		this.type = type;
		// The list is rebuilt from scratch, so earlier toggles are lost; Forester, Soldier and
		// NoJob get no specializations.
		specializations = new List<ProfessionSpecialization>();
		switch (type)
		{
		case ProfessionType.Craftsman:
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.CraftsmanCarpenting, true));
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.CraftsmanTailoring, true));
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.CraftsmanMasonry, true));
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.CraftsmanForging, true));
			break;
		case ProfessionType.Miner:
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.MinerStone, true));
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.MinerIronOre, true));
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.MinerCrystal, true));
			break;
		case ProfessionType.Farmer:
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.FarmerTendToFields, true));
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.FarmerCook, true));
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.FarmerCotton, true));
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.FarmerApples, true));
			break;
		case ProfessionType.Doctor:
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.DoctorProduceMedicine, true));
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.DoctorTendToPatients, true));
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.DoctorBuryDead, true));
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.DoctorBrewBeer, true));
			break;
		case ProfessionType.Scholar:
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.ScholarAnalyzeCrystals, true));
			// Scholars reuse the miner's crystal specialization, which GetInteractions checks
			// under the Scholar case.
			specializations.Add(new ProfessionSpecialization(ProfessionSpecialization.Type.MinerCrystal, true));
			break;
		}
		// Needs an object tagged WorldScripts with a TutorialManager component in the scene;
		// FindWithTag returns null otherwise and this line throws.
		GameObject.FindWithTag("WorldScripts").GetComponent<TutorialManager>().HasAssignedProfession();
	}

	public static Sprite GetProfessionSprite(ProfessionType professionType)
	{
		// On first call loads every job's icon from the Resources path Sprites/<type>Icon, e.g.
		// Sprites/MinerIcon; an asset Resources.Load cannot find is cached as null.
		if (sprites == null)
		{
			sprites = new Dictionary<ProfessionType, Sprite>(default(ProfessionTypeComparer));
			foreach (ProfessionType professionTypeValue in Enum.GetValues(typeof(ProfessionType)))
			{
				sprites[professionTypeValue] = Resources.Load<Sprite>("Sprites/" + professionTypeValue.ToString() + "Icon");
			}
		}
		return sprites[professionType];
	}

	public void SetSpecializationActive(int idx, bool active, HumanAI human)
	{
		// idx is a position in specializations, in the same order as GetSpecializationNames.
		ProfessionSpecialization specialization = specializations[idx];
		specialization.active = active;
		// The modified copy is written back so the list holds the new flag even when the element
		// is a value type.
		specializations[idx] = specialization;
		// Turning a specialization off aborts every running interaction in the job's whole
		// workInteractions set, not only those tied to that specialization; turning one on aborts
		// nothing.
		if (!active)
		{
			human.AbortInteractionsWhere(x => workInteractions[type].Contains(x.interaction));
		}
	}

	public string GetProfessionName()
	{
		return GetProfessionName(type);
	}

	public string GetProfessionNameWithPrefix()
	{
		if (type == ProfessionType.NoJob)
		{
			return GetProfessionName();
		}
		// The prefix comes from the key professionPrefix followed by the level, e.g.
		// professionPrefix2 at level 2; NoJob gets the bare name.
		int level = professionLevels[type];
		return Localization.GetText("professionPrefix" + level) + " " + GetProfessionName();
	}

	public string GetMaxProfessionName()
	{
		// Names the job with the highest level as picked by Extensions.MaxBy, whatever the current
		// job is.
		return GetProfessionName(Extensions.MaxBy(professionLevels, kvp => kvp.Value).Key);
	}

	public static string GetProfessionName(ProfessionType type)
	{
		return Localization.GetText("professionName_" + type.ToString());
	}

	public static string GetProfessionDescription(ProfessionType type)
	{
		return Localization.GetText("professionDesc_" + type.ToString());
	}

	public List<InteractionRestricted> GetInteractions(HumanAI human)
	{
		// Builds a fresh list on each call from the current job, its active specializations and
		// the season, so callers get a changed list only after calling again.
		List<InteractionRestricted> interactions = new List<InteractionRestricted>();
		// Characters outside the Colony faction get an empty list, without even Construct.
		if (human.faction.GetFactionType() != FactionType.Colony)
		{
			return interactions;
		}
		switch (type)
		{
		case ProfessionType.Craftsman:
			// Unlike the other jobs, this adds one Produce entry for each specialization whether
			// active or not, each paired with that specialization and the Craftsman job.
			foreach (ProfessionSpecialization specialization in specializations)
			{
				interactions.Add(new InteractionRestricted(Interaction.Produce, new List<InteractionRestriction>
				{
					new InteractionRestrictionProfessionSpecialization(specialization),
					new InteractionRestrictionProfession(ProfessionType.Craftsman)
				}));
			}
			break;
		case ProfessionType.Farmer:
		{
			// Shared by the cotton and apple entries, tying them to plants designated for
			// gathering.
			InteractionRestriction gatherPlantRestriction = new InteractionRestrictionDesignation(Designation.GatherPlant);
			if (HasSpecialization(ProfessionSpecialization.Type.FarmerTendToFields))
			{
				// Crops and the cultivated healing plant get separate Sow and GatherResource
				// entries, each with a single resource restriction.
				InteractionRestrictionResource cropRestriction = new InteractionRestrictionResource(new List<Resource>
				{
					Resource.Tomato,
					Resource.Pumpkin,
					Resource.Potato,
					Resource.Strawberry,
					Resource.Wheat
				});
				InteractionRestrictionResource healingPlantRestriction = new InteractionRestrictionResource(Resource.HealingPlantCultivated);
				interactions.Add(new InteractionRestricted(Interaction.Sow, new List<InteractionRestriction> { cropRestriction }));
				interactions.Add(new InteractionRestricted(Interaction.Sow, new List<InteractionRestriction> { healingPlantRestriction }));
				interactions.Add(new InteractionRestricted(Interaction.GatherResource, new List<InteractionRestriction> { cropRestriction }));
				interactions.Add(new InteractionRestricted(Interaction.GatherResource, new List<InteractionRestriction> { healingPlantRestriction }));
				interactions.Add(new InteractionRestricted(Interaction.WaterPlant, (InteractionRestriction)null));
				// The season is read when the list is built, so dead-plant removal appears only in
				// lists made during winter.
				if (SeasonManager.GetCurrentSeason() == Season.Winter)
				{
					interactions.Add(new InteractionRestricted(Interaction.RemoveDeadPlants, (InteractionRestriction)null));
				}
			}
			if (HasSpecialization(ProfessionSpecialization.Type.FarmerCook))
			{
				// Recipe names handed to the production restriction, which is paired with the
				// Farmer job.
				List<string> recipes = new List<string> { "bakedApple", "bakedPotato", "bakedTomato", "pumpkinStew", "potatoSoup", "fruitSalad", "bread", "strawberryCake", "appleStrudel" };
				interactions.Add(new InteractionRestricted(Interaction.Produce, new List<InteractionRestriction>
				{
					new InteractionRestrictionProduction(recipes),
					new InteractionRestrictionProfession(ProfessionType.Farmer)
				}));
			}
			if (HasSpecialization(ProfessionSpecialization.Type.FarmerCotton))
			{
				interactions.Add(new InteractionRestricted(Interaction.GatherResource, new List<InteractionRestriction>
				{
					new InteractionRestrictionResource(Resource.Cotton),
					gatherPlantRestriction
				}));
			}
			if (HasSpecialization(ProfessionSpecialization.Type.FarmerApples))
			{
				interactions.Add(new InteractionRestricted(Interaction.GatherResource, new List<InteractionRestriction>
				{
					new InteractionRestrictionResource(Resource.Apple),
					gatherPlantRestriction
				}));
			}
			break;
		}
		case ProfessionType.Forester:
		{
			List<InteractionRestriction> woodRestrictions = new List<InteractionRestriction>
			{
				new InteractionRestrictionResource(Resource.Wood),
				new InteractionRestrictionDesignation(Designation.CutTree)
			};
			interactions.Add(new InteractionRestricted(Interaction.GatherResource, woodRestrictions));
			break;
		}
		case ProfessionType.Miner:
		{
			InteractionRestriction mineRestriction = new InteractionRestrictionDesignation(Designation.Mine);
			if (HasSpecialization(ProfessionSpecialization.Type.MinerStone))
			{
				interactions.Add(new InteractionRestricted(Interaction.GatherResource, new List<InteractionRestriction>
				{
					new InteractionRestrictionResource(Resource.Stone),
					mineRestriction
				}));
			}
			if (HasSpecialization(ProfessionSpecialization.Type.MinerIronOre))
			{
				interactions.Add(new InteractionRestricted(Interaction.GatherResource, new List<InteractionRestriction>
				{
					new InteractionRestrictionResource(Resource.IronOre),
					mineRestriction
				}));
			}
			if (HasSpecialization(ProfessionSpecialization.Type.MinerCrystal))
			{
				interactions.Add(new InteractionRestricted(Interaction.GatherResource, new List<InteractionRestriction>
				{
					new InteractionRestrictionResource(Resource.Crystal),
					mineRestriction
				}));
			}
			break;
		}
		case ProfessionType.Scholar:
		{
			if (HasSpecialization(ProfessionSpecialization.Type.ScholarAnalyzeCrystals))
			{
				// Produce restricted only to the Scholar job, with no recipe list.
				interactions.Add(new InteractionRestricted(Interaction.Produce, new InteractionRestrictionProfession(ProfessionType.Scholar)));
			}
			// Crystal mining for scholars uses the Mine designation, the same as the miner's
			// crystal entry.
			InteractionRestriction mineRestriction = new InteractionRestrictionDesignation(Designation.Mine);
			if (HasSpecialization(ProfessionSpecialization.Type.MinerCrystal))
			{
				interactions.Add(new InteractionRestricted(Interaction.GatherResource, new List<InteractionRestriction>
				{
					new InteractionRestrictionResource(Resource.Crystal),
					mineRestriction
				}));
			}
			break;
		}
		case ProfessionType.Doctor:
			if (HasSpecialization(ProfessionSpecialization.Type.DoctorProduceMedicine))
			{
				// Unlike the farmer's cooking, the doctor's production entries carry only a recipe
				// list and no job restriction.
				List<string> medicines = new List<string> { "healingPotion", "medicine" };
				interactions.Add(new InteractionRestricted(Interaction.Produce, new InteractionRestrictionProduction(medicines)));
			}
			if (HasSpecialization(ProfessionSpecialization.Type.DoctorTendToPatients))
			{
				interactions.Add(new InteractionRestricted(Interaction.TryFluTreatment, (InteractionRestriction)null));
				interactions.Add(new InteractionRestricted(Interaction.GiveFood, new InteractionRestrictionFaction()));
				interactions.Add(new InteractionRestricted(Interaction.GiveHealingPotion, new InteractionRestrictionFaction()));
				interactions.Add(new InteractionRestricted(Interaction.BandageWounds, new InteractionRestrictionFaction()));
				interactions.Add(new InteractionRestricted(Interaction.SplintArm, new InteractionRestrictionFaction()));
				interactions.Add(new InteractionRestricted(Interaction.SplintLeg, new InteractionRestrictionFaction()));
			}
			if (HasSpecialization(ProfessionSpecialization.Type.DoctorBuryDead))
			{
				interactions.Add(new InteractionRestricted(Interaction.Bury, new InteractionRestrictionFaction()));
			}
			if (HasSpecialization(ProfessionSpecialization.Type.DoctorBrewBeer))
			{
				List<string> drinks = new List<string> { "beer" };
				interactions.Add(new InteractionRestricted(Interaction.Produce, new InteractionRestrictionProduction(drinks)));
			}
			break;
		}
		// Every colony member gets Construct with no restriction, whatever the job, including
		// NoJob and Soldier.
		interactions.Add(new InteractionRestricted(Interaction.Construct, (InteractionRestriction)null));
		return interactions;
	}

	private bool HasSpecialization(ProfessionSpecialization.Type type)
	{
		// True only when the type is present in the current list and active.
		return specializations.Where(x => x.type == type && x.active).Count() > 0;
	}

	public List<string> GetSpecializationNames()
	{
		return specializations.Select(x => x.GetName()).ToList();
	}

	public List<bool> GetSpecializationValues()
	{
		return specializations.Select(x => x.active).ToList();
	}

	public void AddExperiencePoints(ProfessionType profession, float experiencePoints, HumanAI human)
	{
		// Gain is scaled by the character's learning factor and a fixed 0.4: 10 points at factor 1
		// add 4. Levels do not change here; see Promote.
		float experienceFactor = 0.4f;
		professionExperiences[profession] = professionExperiences[profession] + experiencePoints * human.traitSet.GetLearningFactor() * experienceFactor;
	}

	public int GetExperiencePoints(ProfessionType profession)
	{
		// Truncates toward zero, so 49.9 reads as 49.
		return (int)professionExperiences[profession];
	}

	/// <summary>
	/// Returns the threshold for the next level: 50 at level 0, 150 at 1, 350 at 2, and -1 for
	/// NoJob or at level 3.
	/// </summary>
	public int GetNextTargetExperience(ProfessionType profession)
	{
		if (profession == ProfessionType.NoJob)
		{
			return -1;
		}
		int level = professionLevels[profession];
		if (level >= 3)
		{
			return -1;
		}
		return experienceTargets[profession][level];
	}

	/// <summary>
	/// Returns the threshold of the level already reached: 0 at level 0, 50 at 1, 150 at 2, 350 at
	/// 3, and -1 for NoJob.
	/// </summary>
	public int GetPreviousTargetExperience(ProfessionType profession)
	{
		if (profession == ProfessionType.NoJob)
		{
			return -1;
		}
		int level = professionLevels[profession];
		if (level >= 4)
		{
			return -1;
		}
		if (level == 0)
		{
			return 0;
		}
		return experienceTargets[profession][level - 1];
	}

	/// <summary>
	/// Fraction of the way from the previous to the next threshold: at level 1 with 100 points,
	/// (100 - 50) / (150 - 50) = 0.5. Returns -1 for NoJob or level 3, and can exceed 1 when points
	/// pass the next threshold before Promote runs.
	/// </summary>
	public float GetExperienceProgress(ProfessionType profession)
	{
		if (profession == ProfessionType.NoJob || professionLevels[profession] >= 3)
		{
			return -1f;
		}
		int previousTarget = GetPreviousTargetExperience(profession);
		return (float)(GetExperiencePoints(profession) - previousTarget) / (float)(GetNextTargetExperience(profession) - previousTarget);
	}

	public int GetMaxProfessionLevel()
	{
		// Taken over every job, including ones the character never held.
		return professionLevels.Max(kvp => kvp.Value);
	}

	public int GetProfessionLevel(ProfessionType profession)
	{
		return professionLevels[profession];
	}

	public void Promote(ProfessionType profession)
	{
		// Raises the level by one only when progress has reached the next threshold, the tolerance
		// absorbing float rounding; the -1 returned at level 3 or for NoJob never passes. The
		// promotion sound plays on every call.
		if (GetExperienceProgress(profession) > 0.99999f)
		{
			professionLevels[profession] = professionLevels[profession] + 1;
		}
		UIAudioSource.PlayAudioClip(UISound.Promotion);
	}

	public bool HasSkill(Skill skill)
	{
		// Level 0 entries are always met because levels never drop below 0.
		SkillUnlockLevel unlockLevel = skillUnlockLevels[skill];
		return professionLevels[unlockLevel.profession] >= unlockLevel.level;
	}

	public string GetReasonForMissingSkill(Skill skill, HumanAI human)
	{
		if (HasSkill(skill))
		{
			return "--- Missing Text ---";
		}
		// The text names the character and the job whose level unlocks the skill.
		SkillUnlockLevel unlockLevel = skillUnlockLevels[skill];
		return Helper.SubstituteText(Localization.GetText("notSufficientExperience"), new Dictionary<string, string>
		{
			{ "firstName", human.firstName },
			{ "profession", GetProfessionName(unlockLevel.profession) }
		});
	}

	public List<Skill> GetNextUnlockedSkills(ProfessionType profession)
	{
		List<Skill> skills = new List<Skill>();
		int currentLevel = professionLevels[profession];
		// Only skills unlocked exactly at the next level of the given job, e.g. at Farmer level 1
		// these are SowWheat and FarmerMasterOutfit; at level 3 the list is empty.
		skills.AddRange(skillUnlockLevels
			.Where(kvp => kvp.Value.profession == profession && kvp.Value.level == currentLevel + 1)
			.Select(kvp => kvp.Key));
		return skills;
	}

	public static string GetSkillTitle(Skill skill)
	{
		return Localization.GetText("skillTitle_" + skill.ToString());
	}

	public static Skill ParseSkillString(string skillString)
	{
		Skill skill = Skill.Undefined;
		// Null maps to Undefined; other strings match ignoring case, and Enum.Parse throws for a
		// name not in Skill.
		if (skillString != null)
		{
			skill = (Skill)Enum.Parse(typeof(Skill), skillString, true);
		}
		return skill;
	}

	public int RandomizeExperience(int points, TraitSet traits)
	{
		// Resets all experience, then buys random job levels at 4 points each and returns the
		// points left over, which can be negative.
		ClearExperience();
		Array professionTypes = Enum.GetValues(typeof(ProfessionType));
		// Stops after 100 draws even if points remain.
		for (int i = 0; i < 100; i++)
		{
			// Random.Range with int bounds excludes the upper one, so any value but the one at
			// index 0 of the enum array can be drawn.
			ProfessionType professionType = (ProfessionType)professionTypes.GetValue(UnityEngine.Random.Range(1, professionTypes.Length));
			// Pacifists skip Soldier draws without spending points.
			if (professionType != ProfessionType.Soldier || !traits.HasTrait(TraitType.Pacifist))
			{
				professionLevels[professionType] = Mathf.Min(3, professionLevels[professionType] + 1);
				points -= 4;
				// Half the time a second level is bought in the same draw if points remain.
				// Example: with 10 points, a draw with the extra level leaves 2; the next draw
				// spends 4 more, ends the loop and returns -2.
				if (UnityEngine.Random.Range(0f, 1f) < 0.5f && points > 0)
				{
					professionLevels[professionType] = Mathf.Min(3, professionLevels[professionType] + 1);
					points -= 4;
				}
				if (points <= 0)
				{
					break;
				}
			}
		}
		// Sets each gained level's experience to that level's threshold, e.g. level 2 gets 150, so
		// progress toward the next level starts at 0.
		foreach (KeyValuePair<ProfessionType, int> entry in professionLevels)
		{
			if (entry.Value > 0)
			{
				professionExperiences[entry.Key] = experienceTargets[entry.Key][entry.Value - 1];
			}
		}
		return points;
	}

	/// <summary>
	/// Thresholds per job indexed by the current level; each job whose target is read needs three
	/// entries here.
	/// </summary>
	private static readonly Dictionary<ProfessionType, List<int>> experienceTargets = new Dictionary<ProfessionType, List<int>>(default(ProfessionTypeComparer))
	{
		{ ProfessionType.NoJob, new List<int> { 50, 150, 350 } },
		{ ProfessionType.Farmer, new List<int> { 50, 150, 350 } },
		{ ProfessionType.Forester, new List<int> { 50, 150, 350 } },
		{ ProfessionType.Miner, new List<int> { 50, 150, 350 } },
		{ ProfessionType.Craftsman, new List<int> { 50, 150, 350 } },
		{ ProfessionType.Soldier, new List<int> { 50, 150, 350 } },
		{ ProfessionType.Doctor, new List<int> { 50, 150, 350 } },
		{ ProfessionType.Scholar, new List<int> { 50, 150, 350 } }
	};

	/// <summary>
	/// Job and level at which each skill becomes available; level 0 means from the start. The
	/// constructor's editor check requires an entry for every Skill but Undefined.
	/// </summary>
	private static readonly Dictionary<Skill, SkillUnlockLevel> skillUnlockLevels = new Dictionary<Skill, SkillUnlockLevel>
	{
		{ Skill.CampfireCooking, new SkillUnlockLevel(ProfessionType.Farmer, 0) },
		{ Skill.SowStrawberries, new SkillUnlockLevel(ProfessionType.Farmer, 1) },
		{ Skill.KitchenCooking, new SkillUnlockLevel(ProfessionType.Farmer, 1) },
		{ Skill.SowWheat, new SkillUnlockLevel(ProfessionType.Farmer, 2) },
		{ Skill.FarmerMasterOutfit, new SkillUnlockLevel(ProfessionType.Farmer, 2) },
		{ Skill.Baking, new SkillUnlockLevel(ProfessionType.Farmer, 3) },
		{ Skill.MiningStoneTools, new SkillUnlockLevel(ProfessionType.Miner, 1) },
		{ Skill.MiningIron, new SkillUnlockLevel(ProfessionType.Miner, 2) },
		{ Skill.MinerMasterOutfit, new SkillUnlockLevel(ProfessionType.Miner, 2) },
		{ Skill.MiningMetalTools, new SkillUnlockLevel(ProfessionType.Miner, 3) },
		{ Skill.WoodcuttingStoneTools, new SkillUnlockLevel(ProfessionType.Forester, 1) },
		{ Skill.ForesterMasterOutfit, new SkillUnlockLevel(ProfessionType.Forester, 2) },
		{ Skill.WoodcuttingMetalTools, new SkillUnlockLevel(ProfessionType.Forester, 3) },
		{ Skill.MakingBows, new SkillUnlockLevel(ProfessionType.Craftsman, 1) },
		{ Skill.CraftsmanMasterOutfit, new SkillUnlockLevel(ProfessionType.Craftsman, 2) },
		{ Skill.Forging, new SkillUnlockLevel(ProfessionType.Craftsman, 3) },
		{ Skill.FightingWoodenSwords, new SkillUnlockLevel(ProfessionType.Soldier, 0) },
		{ Skill.FightingStoneSwords, new SkillUnlockLevel(ProfessionType.Soldier, 1) },
		{ Skill.FightingBow, new SkillUnlockLevel(ProfessionType.Soldier, 2) },
		{ Skill.MediumArmor, new SkillUnlockLevel(ProfessionType.Soldier, 2) },
		{ Skill.FightingMetalSwords, new SkillUnlockLevel(ProfessionType.Soldier, 3) },
		{ Skill.HeavyArmor, new SkillUnlockLevel(ProfessionType.Soldier, 3) },
		{ Skill.BandageWounds, new SkillUnlockLevel(ProfessionType.Doctor, 1) },
		{ Skill.FluTreatment, new SkillUnlockLevel(ProfessionType.Doctor, 1) },
		{ Skill.ApplySplints, new SkillUnlockLevel(ProfessionType.Doctor, 1) },
		{ Skill.MakingMedicalPotions, new SkillUnlockLevel(ProfessionType.Doctor, 2) },
		{ Skill.BetterTreatments, new SkillUnlockLevel(ProfessionType.Doctor, 2) },
		{ Skill.DoctorMasterOutfit, new SkillUnlockLevel(ProfessionType.Doctor, 2) },
		{ Skill.SplintMaster, new SkillUnlockLevel(ProfessionType.Doctor, 3) },
		{ Skill.ScholarBaseOutfit, new SkillUnlockLevel(ProfessionType.Scholar, 1) },
		{ Skill.ResearchScrolls, new SkillUnlockLevel(ProfessionType.Scholar, 2) },
		{ Skill.ScholarMasterOutfit, new SkillUnlockLevel(ProfessionType.Scholar, 3) }
	};

	/// <summary>
	/// Tasks aborted when the job changes or a specialisation is turned off; a ProfessionType
	/// missing here makes that lookup throw.
	/// </summary>
	public static readonly Dictionary<ProfessionType, HashSet<Interaction>> workInteractions = new Dictionary<ProfessionType, HashSet<Interaction>>(default(ProfessionTypeComparer))
	{
		{ ProfessionType.NoJob, new HashSet<Interaction>() },
		{ ProfessionType.Soldier, new HashSet<Interaction>() },
		{ ProfessionType.Forester, new HashSet<Interaction> { Interaction.GatherResource } },
		{ ProfessionType.Miner, new HashSet<Interaction> { Interaction.GatherResource } },
		{ ProfessionType.Farmer, new HashSet<Interaction> { Interaction.Sow, Interaction.GatherResource, Interaction.WaterPlant, Interaction.RemoveDeadPlants, Interaction.GatherResource, Interaction.Produce } },
		{ ProfessionType.Craftsman, new HashSet<Interaction> { Interaction.Produce } },
		{ ProfessionType.Scholar, new HashSet<Interaction> { Interaction.Produce, Interaction.GatherResource } },
		{ ProfessionType.Doctor, new HashSet<Interaction> { Interaction.TryFluTreatment, Interaction.SplintLeg, Interaction.SplintArm, Interaction.Produce, Interaction.GiveFood, Interaction.GiveHealingPotion, Interaction.BandageWounds, Interaction.Bury } }
	};
}
