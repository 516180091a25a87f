/*
 * Furniture build modes: none, build, move and delete.
 */
using System;

[Serializable]
public enum FurnitureBuildMode
{
	None,
	Build,
	Move,
	Delete
}
