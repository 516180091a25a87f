/*
 * Four seasons in order, spring through winter.
 */
using System;

[Serializable]
public enum Season
{
	Spring,
	Summer,
	Fall,
	Winter
}
