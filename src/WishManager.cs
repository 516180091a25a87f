/*
 * Tracks one colonist's two wish slots, a first slot that prefers simple wishes and a second that
 * prefers difficult ones, and turns fulfilled wishes into satisfaction levels. Update runs only
 * for colony members: it refills invalid slots, polls each wish, and on fulfilment queues the
 * wish's points, announces it and generates a replacement through GenerateWish. Queued points move
 * into satisfactionPoints at a fixed rate, and each level reached adds one spendable lifetime
 * point. Declined wishes sit on a timed list that GenerateWish avoids when it can.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class WishManager {
	[System.Serializable]
	public class Serializable {
		public Wish.Serializable currentSimpleWish;
		public Wish.Serializable currentDifficultWish;
		public int satisfactionPoints;
		public int satisfactionPointsIncoming;
		public int lifetimeSatisfactionPoints;
		public int satisfactionLevel;

		/// <summary>
		/// Null slots are saved as null, and the first and second slots are stored under the simple
		/// and difficult field names.
		/// </summary>
		public Serializable( WishManager wishManager ) {
			currentSimpleWish = wishManager.currentFirstWish == null ? null : wishManager.currentFirstWish.GetSerializable();
			currentDifficultWish = wishManager.currentSecondWish == null ? null : wishManager.currentSecondWish.GetSerializable();
			satisfactionPoints = wishManager.satisfactionPoints;
			satisfactionPointsIncoming = wishManager.satisfactionPointsIncoming;
			lifetimeSatisfactionPoints = wishManager.lifetimeSatisfactionPoints;
			satisfactionLevel = wishManager.satisfactionLevel;
		}
	}

	/// <summary>
	/// Points needed for each level, indexed by satisfactionLevel; levels past the end reuse the
	/// last entry, 500.
	/// </summary>
	private static readonly int[] requiredSatisfactionPoints = new int[] { 180, 220, 260, 300, 320, 340, 360, 380, 400, 420, 440, 460, 480, 500 };

	private Wish currentFirstWish;
	private Wish currentSecondWish;
	/// <summary>
	/// Points earned but not yet moved into satisfactionPoints; Update drains it gradually.
	/// </summary>
	public int satisfactionPointsIncoming;
	public int satisfactionPoints { get; private set; }
	/// <summary>
	/// Raised by one per level gained and lowered by UseLifetimeSatisfactionPoints, so it counts
	/// spendable level-ups rather than raw points.
	/// </summary>
	public int lifetimeSatisfactionPoints { get; private set; }
	public int satisfactionLevel { get; private set; }
	private HumanAI human;
	/// <summary>
	/// Each declined wish paired with its remaining avoidance time in seconds.
	/// </summary>
	private List<Pair<Wish, float>> declinedWishes = new List<Pair<Wish, float>>();
	/// <summary>
	/// Unscaled seconds accumulated toward the next single-point transfer.
	/// </summary>
	private float satisfactionPointTransferTime;

	public WishManager( HumanAI human ) {
		this.human = human;
		satisfactionLevel = 0;
	}
	/// <summary>
	/// Subscribes to bedroom and furniture events so furniture wishes can react at once; OnDestroy
	/// removes the same method groups and must be called to undo this.
	/// </summary>
	public void Start() {
		human.onBedroomChanged.AddListener( BedroomChanged );		
		GameObject.FindWithTag( "WorldScripts" ).GetComponent<FurnitureFactory>().onFurnitureBuilt.AddListener( FurnitureRoomSet );
		GameObject.FindWithTag( "WorldScripts" ).GetComponent<FurnitureFactory>().onFurnitureRoomChange.AddListener( FurnitureRoomSet );
	}
	public void OnDestroy() {
		human.onBedroomChanged.RemoveListener( BedroomChanged );
		GameObject.FindWithTag( "WorldScripts" ).GetComponent<FurnitureFactory>().onFurnitureBuilt.RemoveListener( FurnitureRoomSet );
		GameObject.FindWithTag( "WorldScripts" ).GetComponent<FurnitureFactory>().onFurnitureRoomChange.RemoveListener( FurnitureRoomSet );
	}
	/// <summary>
	/// Forwards to whichever slot holds a furniture wish, letting it react to furniture being built
	/// or moved between rooms.
	/// </summary>
	private void FurnitureRoomSet( Furniture furniture ) {
		if( currentFirstWish is FurnitureWish ) {
			( currentFirstWish as FurnitureWish ).FurnitureRoomSet( furniture );
		}
		if( currentSecondWish is FurnitureWish ) {
			( currentSecondWish as FurnitureWish ).FurnitureRoomSet( furniture );
		}
	}
	/// <summary>
	/// A bedroom change can complete a furniture wish tied to the bedroom, so both slots are
	/// checked once.
	/// </summary>
	private void BedroomChanged() {
		if( currentFirstWish is FurnitureWish ) {
			( currentFirstWish as FurnitureWish ).CheckFulfillmentOnce();
		}
		if( currentSecondWish is FurnitureWish ) {
			( currentSecondWish as FurnitureWish ).CheckFulfillmentOnce();
		}
	}

	public void Update() {
		// Other factions skip all processing here, including the point transfer.
		if( human.faction.GetFactionType() != FactionType.Colony )
			return;

		// Refills empty or invalid slots before they are polled; GenerateWish throws when it has
		// no candidate at all.
		ValidateWishes();
		
		currentFirstWish.CheckFulfillmentContinuously();
		if( currentFirstWish.fulfilled ) {
			UIAudioSource.PlayAudioClip( UISound.WishFulfilled );
			FloatingTextManager.ShowText( Localization.GetText( "wishFulfilled" ), human, 6.0f, Vector3.zero, new Color( 0.46f, 1.0f, 0.46f ), FloatingTextTemplate.Ascending );
			satisfactionPointsIncoming += currentFirstWish.satisfactionPoints;
			// Reset so the transfer begins a full 0.05 s step after fulfilment instead of spending
			// time accumulated while nothing was queued.
			satisfactionPointTransferTime = 0.0f;
			human.thoughtSet.AddThought( new TimedThought( Thought.Type.WishFulfilled, human ), human );
			
			// The replacement is generated after the points are read, since it overwrites the
			// slot.
			ReplaceSimpleWish();
		}
		currentSecondWish.CheckFulfillmentContinuously();
		if( currentSecondWish.fulfilled ) {
			UIAudioSource.PlayAudioClip( UISound.WishFulfilled );
			FloatingTextManager.ShowText( Localization.GetText( "wishFulfilled" ), human, 6.0f, Vector3.zero, new Color( 0.46f, 1.0f, 0.46f ), FloatingTextTemplate.Ascending );
			satisfactionPointsIncoming += currentSecondWish.satisfactionPoints;
			satisfactionPointTransferTime = 0.0f;
			human.thoughtSet.AddThought( new TimedThought( Thought.Type.WishFulfilled, human ), human );
			
			ReplaceDifficultWish();
		}
		// Counts down avoidance timers in scaled time and drops entries that have run out, making
		// those wishes preferred candidates again; declines store 1200 seconds.
		declinedWishes.ForEach( x => x.second -= Time.deltaTime );
		declinedWishes.RemoveAll( x => x.second < 0.0f );

		Mathf.Min( satisfactionPointsIncoming, Time.unscaledDeltaTime * 8.0f );

		// Transfers use unscaled time, so the bar fills at the same real speed whatever the game
		// speed.
		satisfactionPointTransferTime += Time.unscaledDeltaTime;

		// One point moves per 0.05 s, up to 20 per second; with 0.12 s accumulated and 5 queued,
		// two points move and 0.02 s carries over.
		while( satisfactionPointTransferTime > 0.05f && satisfactionPointsIncoming > 0 ) {
			satisfactionPointTransferTime -= 0.05f;
			satisfactionPoints++;
			satisfactionPointsIncoming--;
		}
		// Loops in case several levels are reached at once; at level 0 with 200 points the level
		// becomes 1, 20 points remain, the lifetime count grows by one, and the next level needs
		// 220.
		while( satisfactionPoints >= GetRequiredSatisfactionPoints() ) {
			satisfactionPoints -= GetRequiredSatisfactionPoints();
			satisfactionLevel++;
			lifetimeSatisfactionPoints++;
		}
	}
	/// <summary>
	/// Slots are null before the first update and after restoring a save that held no wish for
	/// them.
	/// </summary>
	private void ValidateWishes() {
		if( currentFirstWish == null || !currentFirstWish.IsValid() ) {
			ReplaceSimpleWish();
		}
		if( currentSecondWish == null || !currentSecondWish.IsValid() ) {
			ReplaceDifficultWish();
		}
	}
	/// <summary>
	/// The old wish is destroyed but still listed as forbidden together with the other slot's wish,
	/// so the new wish differs from both; declined wishes are passed along to be avoided where
	/// possible.
	/// </summary>
	public void ReplaceSimpleWish() {
		if( currentFirstWish != null ) {
			currentFirstWish.DestroyWish();
		}
		currentFirstWish = GenerateWish( human, true, new List<Wish>() {
			currentFirstWish,
			currentSecondWish
		}, declinedWishes.Select( x => x.first ) );
	}
	public void ReplaceDifficultWish() {
		if( currentSecondWish != null ) {
			currentSecondWish.DestroyWish();
		}
		// Same as ReplaceSimpleWish but prefers difficult candidates, falling back to simple ones
		// only when no difficult one survives filtering.
		currentSecondWish = GenerateWish( human, false, new List<Wish>() {
			currentFirstWish,
			currentSecondWish
		}, declinedWishes.Select( x => x.first ) );
	}
	public void ResetWishes() {
		ReplaceSimpleWish();
		ReplaceDifficultWish();
	}
	/// <summary>
	/// The declined wish is recorded before it is replaced, so the generator avoids it for the next
	/// 1200 seconds; the colonist also gets a denial thought.
	/// </summary>
	public void DeclineFirstWish() {
		if( currentFirstWish != null ) {
			declinedWishes.Add( new Pair<Wish, float>( currentFirstWish, 1200.0f ) );
		}
		ReplaceSimpleWish();
		human.thoughtSet.AddThought( new TimedThought( Thought.Type.WishDenied, human ), human );
		FloatingTextManager.ShowText( Localization.GetText( "wishDenied" ), human, 6.0f, Vector3.zero, new Color( 1.0f, 0.57f, 0.57f ), FloatingTextTemplate.Ascending );
	}
	public void DeclineSecondWish() {
		if( currentSecondWish != null ) {
			declinedWishes.Add( new Pair<Wish, float>( currentSecondWish, 1200.0f ) );
		}
		ReplaceDifficultWish();
		human.thoughtSet.AddThought( new TimedThought( Thought.Type.WishDenied, human ), human );
		FloatingTextManager.ShowText( Localization.GetText( "wishDenied" ), human, 6.0f, Vector3.zero, new Color( 1.0f, 0.57f, 0.57f ), FloatingTextTemplate.Ascending );
	}
	/// <summary>
	/// Validates first so callers never receive a stale wish or, when generation succeeds, an empty
	/// slot.
	/// </summary>
	public Wish GetCurrentFirstWish() {
		ValidateWishes();
		return currentFirstWish;
	}
	public Wish GetCurrentSecondWish() {
		ValidateWishes();
		return currentSecondWish;
	}
	/// <summary>
	/// Spends lifetime points only when enough are available; otherwise returns false and leaves
	/// the balance unchanged.
	/// </summary>
	public bool UseLifetimeSatisfactionPoints( int amount ) {
		if( lifetimeSatisfactionPoints < amount )
			return false;
		
		lifetimeSatisfactionPoints -= amount;
		return true;
	}
	/// <summary>
	/// Fraction of the current level; 90 points at level 0 gives 90 / 180 = 0.5.
	/// </summary>
	public float GetSatisfactionProgress() {
		return satisfactionPoints / (float)GetRequiredSatisfactionPoints();
	}
	public int GetRequiredSatisfactionPoints() {
		// Clamps the index so levels beyond the table keep requiring 500.
		return requiredSatisfactionPoints[Mathf.Min( satisfactionLevel, requiredSatisfactionPoints.Length - 1 )];
	}
	/// <summary>
	/// Adds 80 points directly, skipping the gradual incoming queue, and plays a sound for each
	/// level gained.
	/// </summary>
	public void FulfillWish() {
		satisfactionPoints += 80;
		while( satisfactionPoints >= GetRequiredSatisfactionPoints() ) {
			satisfactionPoints -= GetRequiredSatisfactionPoints();
			satisfactionLevel++;
			lifetimeSatisfactionPoints++;
			UIAudioSource.PlayAudioClip( UISound.TechnologyUnlocked );
		}
	}

	/// <summary>
	/// Builds weighted lists of simple and difficult candidates from the colonist's state, removes
	/// invalid ones and those equal to a forbidden wish, orders the chosen list with
	/// ShuffleWithProbability using the weights, and returns the first candidate not on the avoid
	/// list.
	/// </summary>
	private static Wish GenerateWish( HumanAI human, bool preferSimpleWish, List<Wish> forbiddenWishes, IEnumerable<Wish> wishesToAvoid ) {
		FactionType faction = human.faction.GetFactionType();
		ConstructionManager constructionManager = GameObject.FindWithTag( "WorldScripts" ).GetComponent<ConstructionManager>();
		HumanManager humanManager = GameObject.FindWithTag( "WorldScripts" ).GetComponent<HumanManager>();
		Interactable currentInteraction = human.GetCurrentInteractionInfo() == null ? null : human.GetCurrentInteractionInfo().interactable;
		HumanAI currentInteractionHuman = currentInteraction == null ? null : currentInteraction.GetPrimaryHolder<HumanAI>();
		// The talk partner excludes the colonist and whoever they are currently interacting with;
		// the talk wish is added only when a partner was found.
		HumanAI otherHuman = humanManager.colonyFaction.GetHumans().Where( x => x != human && x != currentInteractionHuman ).RandomElement();

		List<Pair<Wish, float>> simpleWishes = new List<Pair<Wish, float>>();
		List<Pair<Wish, float>> difficultWishes = new List<Pair<Wish, float>>();

		if( otherHuman != null ) {
			simpleWishes.Add( new Pair<Wish, float>( new InteractionWish( Interaction.Talk, otherHuman.GetInteractable(), 20, human ), 1.0f ) );
		}
		// Relax and sit wishes are offered only when the colonist isn't already doing that
		// interaction.
		if( human.GetCurrentInteraction() != Interaction.Relax ) {
			simpleWishes.Add( new Pair<Wish, float>( new InteractionWish( Interaction.Relax, null, 10, human ), 0.5f ) );
		}
		if( human.GetCurrentInteraction() != Interaction.Sit ) {
			simpleWishes.Add( new Pair<Wish, float>( new InteractionWish( Interaction.Sit, null, 15, human ), 1.0f ) );
		}
		string research = ResearchManager.Instance.GetResearchables().RandomElement();
		if( research != null ) {
			difficultWishes.Add( new Pair<Wish, float>( new ResearchWish( research, 100, human ), 0.5f ) );
		}
		if( DefeatGoblinWish.IsValidForHuman( human ) ) {
			difficultWishes.Add( new Pair<Wish, float>( new DefeatGoblinWish( 90, human ), 1.0f ) );
		}

		// food wishes for preparing for winter
		int numColonists = human.humanManager.colonyFaction.GetLivingHumanCount();
		var food = GameState.Instance.GetResource(Resource.FoodEdible);
		// Triggers in summer when edible food is below 25 per living colonist; with 4 colonists
		// and 80 food the wish asks for 100 and goes into both lists.
		if (SeasonManager.GetCurrentSeason() == Season.Summer  && (numColonists * 25) > food) {
			simpleWishes.Add(new Pair<Wish, float>(new FoodStoreWinterWish(numColonists * 25, 60, human), 1.0f));
			difficultWishes.Add(new Pair<Wish, float>(new FoodStoreWinterWish(numColonists * 25, 60, human), 1.0f));
		}

		// wish for more money
		int currentSalaryLevel = human.expectations.salaryExpectation.GetCurrentlyExpectedSalaryLevel(human);
		// Asks for a salary two levels above the expected one, clamped to the top level; with six
		// levels and an expected level of 3 the target is index 5, and no wish is made at the top
		// level.
		if (currentSalaryLevel < HumanAI.paymentLevelCoins.Length - 1) {
			int newSalary = HumanAI.paymentLevelCoins[Mathf.Min(currentSalaryLevel + 2, HumanAI.paymentLevelCoins.Length - 1)];
			simpleWishes.Add(new Pair<Wish, float>(new PaydayWish(newSalary, 30, human), 1f));
		}

		// profession wishes
		if ( human.profession.type  == ProfessionType.NoJob) {
			// A jobless colonist gets a heavily weighted wish to find a profession.
			simpleWishes.Add( new Pair<Wish, float>( new BasicWish( BasicWish.Type.GetProfession, 15, human ), 3.0f ) );
		} else if( human.profession.GetProfessionLevel( human.profession.type ) < 3 && human.traitSet.GetLearningFactor() > 0 ) {
			// Promotion wishes stop once level 3 is reached and need a positive learning factor;
			// the target is one level above the current one.
			difficultWishes.Add( new Pair<Wish, float>( new PromotionWish( human.profession.type, human.profession.GetProfessionLevel( human.profession.type ) + 1, 100, human ), 1.0f ) );
		}

		// Sleeping spot and bedroom wishes carry weights of 4 and 3, against 1 for most others.
		if (human.GetOwnedStuff(OwnershipCategory.Bed) == null) {
			simpleWishes.Add(new Pair<Wish, float>(new BasicWish(BasicWish.Type.GetSleepingSpot, 20, human), 4.0f));
		}

		if (human.GetBedroom() == null) {
			simpleWishes.Add(new Pair<Wish, float>(new BasicWish(BasicWish.Type.GetBedroom, 40, human), 3.0f));
		}
		

		foreach( WishDescription wishDesc in FurnitureFactory.GetWishDescriptions().Where(f => f.generateWish) ) {
			// Room and house furniture wishes are skipped while the colonist has no bedroom.
			if (wishDesc.GetLocation() == FurniturePossession.Location.Room || wishDesc.GetLocation() == FurniturePossession.Location.House){
				if (human.GetBedroom() == null)
					continue;     // Skip this wish
			}

			if( wishDesc.IsFulfilledForHuman( human ) )
				continue;

			if ( !ResearchManager.Instance.IsFurnitureOrConstructionUnlocked(wishDesc.furnitureName))
				continue;


			float probability = 1.0f;
			// A negative wishProbability means the default weight of 1 is used.
			if( wishDesc.wishProbability >= 0 ) {
				probability = wishDesc.wishProbability;
			}

			Pair<Wish, float> item;

			// Descriptions without a category ask for the named furniture; the rest ask for any
			// furniture of the category, keeping one such wish per category.
			if ( wishDesc.GetCategory() == FurniturePossession.Category.None ) {
				item = new Pair<Wish, float>( new FurnitureWish( new FurniturePossession( wishDesc.GetLocation(), wishDesc.furnitureName ), false, 75, human ), probability );

			} else {
				bool alreadyHasWishWithSameCategory = simpleWishes.Any( x => x.first is FurnitureWish && ( x.first as FurnitureWish ).furniturePossession.category == wishDesc.GetCategory() );

				if ( alreadyHasWishWithSameCategory ){   
					continue;
				}
					

				item = new Pair<Wish, float>( new FurnitureWish( new FurniturePossession( wishDesc.GetLocation(), wishDesc.GetCategory() ), false, 75, human ), probability );
			}
		
			// The same wish instance goes into both lists.
			simpleWishes.Add( item );
			difficultWishes.Add( item );
		}

		// Add standards wishes, which will fulfill only when the humans acquires the standard 
		foreach ( FurniturePossession f in human.possessionSet.GetUnfulfilledStandards()) {
			// Standards wishes give no points, carry weight 3 and are created with getBackWish
			// set.
			var standardWish = new FurnitureWish( f, getBackWish: true, 0, human);
			simpleWishes.Add( new Pair<Wish, float>( standardWish, 3.0f ) );
			difficultWishes.Add(new Pair<Wish, float>(standardWish, 3.0f));
		}
	

		HashSet<TraitType> set = new HashSet<TraitType>() {
			TraitType.AllergicToApples,
			TraitType.AllergicToPotatoes,
			TraitType.AllergicToTomatoes,
			TraitType.Pessimist,
			TraitType.Insomnia,
			TraitType.BadHealth,
			TraitType.Dumb
		};
		// Keeps only the listed traits the colonist actually has.
		set.IntersectWith( human.traitSet.traits );
		bool didAddTraitWish = false;
		if( set.Count() > 0 ) {
			TraitType trait = set.RandomElement();
			// A trait removal wish is offered only when lifetime points cover the trait's absolute
			// value, rounded; otherwise, with more than 2 lifetime points, a wish to spend them is
			// offered instead.
			if( human.wishManager.lifetimeSatisfactionPoints >= Mathf.RoundToInt( Mathf.Abs( TraitSet.GetTraitPoints( trait ) ) ) ) {
				simpleWishes.Add( new Pair<Wish, float>( new TraitRemovalWish( trait, 60, human ), 1.0f ) );
				didAddTraitWish = true;					
			}
		}
		if( !didAddTraitWish && human.wishManager.lifetimeSatisfactionPoints > 2 ) {
			simpleWishes.Add( new Pair<Wish, float>( new UseSatisfactionPointsWish( 30, human ), 1.0f ) );
		}
		// Low health, below 80%, and flu each add a wish weighted 7, so they dominate the draw.
		if( human.health / human.maxHealth < 0.8f ) {
			simpleWishes.Add( new Pair<Wish, float>( new FullHealthWish( 40, human ), 7 ) );
		}
		if( human.effectSet.HasEffect( Effect.Type.Flu ) ) {
			simpleWishes.Add( new Pair<Wish, float>( new EffectRemovalWish( Effect.Type.Flu, 40, human ), 7 ) );
		}
		// Forbidden slots may be null, hence the null check before comparing.
		simpleWishes.RemoveAll( x => !x.first.IsValid() || forbiddenWishes.Any( y => y != null && y.EqualsWish( x.first ) ) );
		difficultWishes.RemoveAll( x => !x.first.IsValid() || forbiddenWishes.Any( y => y != null && y.EqualsWish( x.first ) ) );

		List<Wish> wishesWithProbability = null;
		// The first slot tries simple and then difficult, the second tries difficult and then
		// simple; both throw when no candidate survives filtering.
		if( preferSimpleWish && simpleWishes.Count() > 0 ) {
			wishesWithProbability = simpleWishes.ShuffleWithProbability();
		} else if( difficultWishes.Count() > 0 ) {
			wishesWithProbability = difficultWishes.ShuffleWithProbability();
		} else if( simpleWishes.Count() > 0 ) {
			wishesWithProbability = simpleWishes.ShuffleWithProbability();
		} else {
			throw new System.Exception( "Can't generate wish!" );
		}
		// If every candidate was recently declined, one of them is still picked at random.
		Wish wish = wishesWithProbability.FirstOrDefault( x => !wishesToAvoid.Any( y => y.EqualsWish( x ) ) );
		if( wish == null ) {
			wish = wishesWithProbability.Where( x => wishesToAvoid.Any( y => y.EqualsWish( x ) ) ).RandomElement();
		}
		return wish;
	}
	/// <summary>
	/// Rebuilds only the wishes and counters; references inside the wishes are resolved afterwards
	/// by InitReferencesFromSerializable.
	/// </summary>
	public void InitFromSerializable( Serializable serial ) {
		if( serial.currentSimpleWish != null ) {
			currentFirstWish = Wish.CreateWishFromSerial( serial.currentSimpleWish, human );
		}
		if( serial.currentDifficultWish != null ) {
			currentSecondWish = Wish.CreateWishFromSerial( serial.currentDifficultWish, human );
		}
		satisfactionPoints = serial.satisfactionPoints;
		satisfactionPointsIncoming = serial.satisfactionPointsIncoming;
		lifetimeSatisfactionPoints = serial.lifetimeSatisfactionPoints;
		satisfactionLevel = serial.satisfactionLevel;
	}
	/// <summary>
	/// Must follow InitFromSerializable, since it dereferences the wishes that method created
	/// whenever the save holds them.
	/// </summary>
	public void InitReferencesFromSerializable( Serializable serial, Dictionary<long, Referenceable> references ) {
		if( serial.currentSimpleWish != null ) {
			currentFirstWish.InitReferencesFromSerializable( serial.currentSimpleWish, references );
		}
		if( serial.currentDifficultWish != null ) {
			currentSecondWish.InitReferencesFromSerializable( serial.currentDifficultWish, references );
		}
	}
}
