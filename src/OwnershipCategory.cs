/*
 * Ownership categories, None first, then beds and kinds of storage.
 */
using System;

[Serializable]
public enum OwnershipCategory
{
	None,
	Bed,
	ToolStorage,
	ClothesStorage,
	WeaponStorage,
	ArmorStorage
}
