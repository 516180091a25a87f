/*
 * Two serializable construction build types: floor and wall.
 */
using System;

[Serializable]
public enum ConstructionBuildType
{
	Floor,
	Wall
}
