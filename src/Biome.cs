/*
 * Serializable set of nine biome kinds, with Test as the last entry.
 */
using System;

[Serializable]
public enum Biome
{
	Water,
	Grassland,
	DeepForest,
	BorderForest,
	Crystal,
	Cotton,
	Stone,
	Iron,
	Test
}
