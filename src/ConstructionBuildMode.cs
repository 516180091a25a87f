/*
 * Construction build modes pair building and destroying for walls, floors and fortifications, plus
 * None.
 */
using System;

[Serializable]
public enum ConstructionBuildMode
{
	None,
	BuildingWall,
	DestroyingWall,
	BuildingFloor,
	DestroyingFloor,
	BuildingFortification,
	DestroyingFortification
}
