/*
 * Designations, None at zero, then cut tree, mine and gather plant.
 */
using System;

[Serializable]
public enum Designation
{
	None,
	CutTree,
	Mine,
	GatherPlant
}
