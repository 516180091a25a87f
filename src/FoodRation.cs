/*
 * Three food ration sizes, from small to large.
 */
using System;

[Serializable]
public enum FoodRation
{
	Small,
	Normal,
	Large
}
