/*
 * A wish offered outside winter that is fulfilled once the colony's edible food stock reaches the
 * requested amount. The amount is carried through the nested Serializable for saving and
 * restoring.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

public class FoodStoreWinterWish : Wish {
	private int requestedFoodAmount;

	public FoodStoreWinterWish( int requestedFoodAmount, int satisfactionPoints, HumanAI human )
		: base( satisfactionPoints, human ) {
		this.requestedFoodAmount = requestedFoodAmount;
	}

	public FoodStoreWinterWish( Serializable serial, HumanAI human ) : base( serial, human ) {
		requestedFoodAmount = serial.requestedFoodAmount;
	}

	public override string GetWishText() {
		return Helper.SubstituteText( Localization.GetText( "storeFoodForWinter" ), new Pair<string, string>( "food",
			requestedFoodAmount.ToString() ) );
	}

	/// <summary>
	/// Any two food-storage wishes count as equal whatever their amounts, so the wish manager
	/// treats them as duplicates.
	/// </summary>
	protected override bool EqualsImpl( Wish otherWish ) {
		return otherWish is FoodStoreWinterWish;
	}

	/// <summary>
	/// Sets fulfilled but never clears it, so a later drop in food does not undo it.
	/// </summary>
	public override void CheckFulfillmentContinuously() {
		if( GameState.Instance.GetResource( Resource.FoodEdible ) >= requestedFoodAmount ) {
			fulfilled = true;
		}
	}

	public override Sprite GetIcon() {
		return Resources.Load<Sprite>( "Sprites/storeFoodForWinter" );
	}

	/// <summary>
	/// The wish turns invalid in winter, which makes the wish manager replace it.
	/// </summary>
	public override bool IsValid() {
		return SeasonManager.GetCurrentSeason() != Season.Winter;
	}

	public override Wish.Serializable GetSerializable() {
		return new Serializable( this );
	}

	[System.Serializable]
	new public class Serializable : Wish.Serializable {
		public int requestedFoodAmount;

		public Serializable( FoodStoreWinterWish wish ) : base( wish ) {
			requestedFoodAmount = wish.requestedFoodAmount;
		}
	}
}
