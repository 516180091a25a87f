/*
 * Holds the arrays of floor and wall construction descriptions.
 */
using UnityEngine;

public class ConstructionDescriptions {
	public ConstructionDescription[] floors;
	public ConstructionDescription[] walls;
}
