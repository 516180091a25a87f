/*
 * Root object that a furniture JSON text asset deserializes into.
 */
using UnityEngine;

public class FurnitureDescriptions {
    public FurnitureDescription[] furniture;
}
