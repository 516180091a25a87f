/*
 * Three human attributes: health, hunger and energy.
 */
using System;

[Serializable]
public enum HumanAttribute
{
	Health,
	Hunger,
	Energy
}
