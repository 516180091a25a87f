/*
 * Two faction relationships: aggressive or friendly.
 */
using System;

[Serializable]
public enum FactionRelationship
{
	Aggressive,
	Friendly
}
