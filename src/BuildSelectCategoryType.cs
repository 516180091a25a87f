/*
 * Build selection categories: furniture, wall and floor.
 */
using System;

[Serializable]
public enum BuildSelectCategoryType
{
	Furniture,
	Wall,
	Floor
}
