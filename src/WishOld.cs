/*
 * Describes a colonist wish by a Type value plus per-type data fields and decides fulfilment
 * either through event listeners attached at construction or by polling CheckFulfillment. Each
 * constructor stores the data its type needs and then calls Init, which subscribes listeners and
 * sets the reward points for the type. Once set, fulfilled is never cleared.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class WishOld {
	#region Members
	public Type type { get; private set; }
	private HumanAI humanTarget;
	/// <summary>
	/// Holds the furniture, equipment or technology name, depending on type.
	/// </summary>
	private string dataString;
	private ProfessionType professionType;
	private Resource requiredResource;
	/// <summary>
	/// Resource count for ResourcesStorage, target level for ProfessionPromotion.
	/// </summary>
	private int dataInt;
	public bool fulfilled { get; private set; }
	private HumanAI human;
	public int satisfactionPoints { get; private set; }
	#endregion

	public WishOld( Type type, HumanAI human ) {
		this.type = type;
		this.human = human;
		Init();
	}
	public WishOld( Type type, HumanAI humanTarget, HumanAI human ) {
		this.type = type;
		this.humanTarget = humanTarget;
		this.human = human;
		Init();
	}
	public WishOld(Type type, string dataString, HumanAI human) {
		this.type = type;
		this.dataString = dataString;
		this.human = human;
		Init();
	}
	public WishOld( Type type, Resource requiredResource, int counts, HumanAI human ) {
		this.type = type;
		this.requiredResource = requiredResource;
		this.dataInt = counts;
		this.human = human;
		Init();
	}
	public WishOld( Type type, ProfessionType professionType, int level, HumanAI human ) {
		this.type = type;
		this.professionType = professionType;
		this.dataInt = level;
		this.human = human;
		Init();
	}

	/// <summary>
	/// Only Relax, SitOnChair, Talk, ResearchTech and BuildFurniture get event listeners; other types
	/// rely on CheckFulfillment being polled.
	/// </summary>
	private void Init() {
		fulfilled = false;

		switch( type ) {
			case Type.Relax:
			case Type.SitOnChair:
			case Type.Talk:
				human.onInteractionStarted.AddListener( HumanStartedInteraction );
				break;
			case Type.ResearchTech:
				ResearchManager.Instance.onTechUnlocked.AddListener( TechUnlocked );
				break;
			case Type.BuildFurniture:
				GameObject.FindWithTag( "WorldScripts" ).GetComponent<FurnitureFactory>().onFurnitureBuilt.AddListener( furniture => FurnitureIsBuilt( furniture.furnitureName ) );
				break;
			default:
				break;
		}

		// Reward points per type; types not listed, such as None, give no reward.
		switch( type ) {
			case Type.Relax:
				satisfactionPoints = 10;
				break;
			case Type.SitOnChair:
				satisfactionPoints = 15;
				break;
			case Type.Talk:
				satisfactionPoints = 20;
				break;
			case Type.BuildFurniture:
				satisfactionPoints = 50;
				break;
			case Type.ResearchTech:
				satisfactionPoints = 100;
				break;
			case Type.GetEquipment:
				satisfactionPoints = 80;
				break;
			case Type.ProfessionPromotion:
				satisfactionPoints = 120;
				break;
			case Type.ResourcesStorage:
				satisfactionPoints = 70;
				break;
			case Type.SleepInBed:
				satisfactionPoints = 30;
				break;
			default:
				satisfactionPoints = 0;
				break;
		}
	}
	public bool IsValid() {
		switch( type ) {
			case Type.Talk:
				// Only Talk can become invalid, when its target is missing, invalid or dead.
				return humanTarget != null && humanTarget.IsValid() && humanTarget.alive;
			default:
				break;
		}
		return true;
	}
	public string GetDisplayText() {
		// A Relax wish, for example, shows "Relax" with "+ 10" on the next line.
		return GetWishText() + "\n+ " + satisfactionPoints;
	}
	private string GetWishText() {
		if( !IsValid() ) {
			return "invalid wish";
		}
		// SleepInBed and None have no text and fall through to "invalid wish".
		switch( type ) {
			case Type.Talk:
				return "Talk to " + humanTarget.GetFullName();
			case Type.Relax:
				return "Relax";
			case Type.SitOnChair:
				return "Sit on a nice chair";
			case Type.BuildFurniture:
				return "Build a " + dataString;
			case Type.GetEquipment:
				return "Equip a " + dataString;
			case Type.ResearchTech:
				return "Unlock " + dataString;
			case Type.ResourcesStorage:
				return "Store " + dataInt + " " + GameState.GetDisplayNameOfResource( requiredResource );
			case Type.ProfessionPromotion:
				return "Get to level " + dataInt + " as a " + Profession.GetProfessionName( professionType );
		}
		return "invalid wish";
	}
	private void FurnitureIsBuilt( string name ) {
		if( type == Type.BuildFurniture && dataString == name ) {
			fulfilled = true;
		}
	}
	private void HumanStartedInteraction() {
		if( !IsValid() ) {
			return;
		}
		// Reads what the colonist just began; a Talk wish counts only if the interactable being
		// talked to is the target's.
		Interaction interaction = human.GetCurrentInteractionInfo().interaction;
		Interactable interactable = human.GetCurrentInteractionInfo().interactable;
		switch( type ) {
			case Type.Relax:
				if( interaction == Interaction.Relax ) {
					fulfilled = true;
				}
				break;
			case Type.Talk:
				if( interaction == Interaction.Talk && interactable == humanTarget.interactable ) {
					fulfilled = true;
				}
				break;
			case Type.SitOnChair:
				if( interaction == Interaction.Sit ) {
					fulfilled = true;
				}
				break;
		}
	}
	private void TechUnlocked() {
		// Runs on every unlock, so it checks whether the named technology in particular is now
		// researched.
		if( type == Type.ResearchTech && ResearchManager.Instance.IsResearched( dataString ) ) {
			fulfilled = true;
		}
	}
	/// <summary>
	/// Handles the polled types: promotion at or above the level, the named item in either
	/// equipment slot, and enough stored resource; BuildFurniture relies on its listener and
	/// SleepInBed is never fulfilled here.
	/// </summary>
	public void CheckFulfillment() {
		switch( type ) {
			case Type.ProfessionPromotion:
				if( human.profession.GetProfessionLevel( professionType ) >= dataInt ) {
					fulfilled = true;
				}
				break;
			case Type.GetEquipment:
				if( ( human.equipmentSet.actionEquipment != null && human.equipmentSet.actionEquipment.equipmentName == dataString ) || ( human.equipmentSet.clothingEquipment != null && human.equipmentSet.clothingEquipment.equipmentName == dataString ) ) {
					fulfilled = true;
				}
				break;
			case Type.ResourcesStorage:
				if( GameState.Instance.GetResource( requiredResource ) >= dataInt ) {
					fulfilled = true;
				}
				break;
			case Type.BuildFurniture:
			case Type.SleepInBed:
			default:
				break;
		}
	}

	public enum Type {
		None,
		Talk,
		Relax,
		SitOnChair,
		ResearchTech,
		ProfessionPromotion,
		GetEquipment,
		BuildFurniture,
		SleepInBed,
		ResourcesStorage
	}
}
