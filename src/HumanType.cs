/*
 * Two human types: colonist and goblin.
 */
using System;

[Serializable]
public enum HumanType
{
	Colonist,
	Goblin
}
