/*
 * Ten serializable life wish values, from riches to forgetting a terrible past.
 */
using System;

[Serializable]
public enum LifeWish
{
	Riches,
	LoveOfLife,
	BigFamily,
	GreatParent,
	Grandparent,
	Safety,
	ManyFriends,
	MakeBeer,
	Legacy,
	ForgetTerriblePast
}
