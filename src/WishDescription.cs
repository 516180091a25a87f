/*
 * Describes a colonist's wish for furniture of a given name or category in a given place, and
 * checks whether matching furniture exists there. Location and category are stored as strings and
 * parsed on demand, with Colony and None passed as defaults. IsFulfilledForHuman gathers the
 * furniture of the whole colony, the colonist's bedroom, or the rooms connected to that bedroom,
 * and tests each piece against a FurniturePossession built from these fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class WishDescription
{
    public string furnitureCategoryName = "none";
    public string locationName = "colony";
    public string furnitureName;

    public float wishProbability = -1;
    public bool generateWish;

    public void Init(string furnitureName)
    {
        this.furnitureName = furnitureName;
    }

    public FurniturePossession.Location GetLocation()
    {
        return Helper.GetEnumFromString(locationName, FurniturePossession.Location.Colony);
    }

    public FurniturePossession.Category GetCategory()
    {
        return Helper.GetEnumFromString(furnitureCategoryName, FurniturePossession.Category.None);
    }

    public bool IsFulfilledForHuman(HumanAI human)
    {
        IEnumerable<Furniture> existingFurniture = null;
        var bedroom = human.GetBedroom();
        switch (GetLocation())
        {
            case FurniturePossession.Location.Colony:
                existingFurniture = FurnitureFactory.GetConstructedFurniture();
                break;
            case FurniturePossession.Location.Room:
                // Room and House wishes need a bedroom. Without one, or for a location the switch
                // doesn't handle, the list stays null and the method throws instead of returning
                // false.
                existingFurniture = bedroom == null ? null : bedroom.furnitures;
                break;
            case FurniturePossession.Location.House:
                existingFurniture = bedroom == null ? null : bedroom.GetConnectedRooms()
                    .SelectMany(x => x.furnitures);
                break;
        }

        if (existingFurniture == null)
            throw new System.Exception("Wish is unfulfillable right now");

        // A fresh FurniturePossession is built for each piece checked, and a match on any single
        // piece fulfils the wish.
        return existingFurniture.Any(x => GetFurniturePossession().FitsPossession(x.GetDescription()));
    }

    public FurniturePossession GetFurniturePossession()
    {
        return new FurniturePossession(GetLocation(), GetCategory(), furnitureName);
    }
}
