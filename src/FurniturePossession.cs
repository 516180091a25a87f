/*
 * Describes which furniture a human wants and where: a specific furniture name or a whole
 * category, tied to the human's room, house or the whole colony. The same value drives the wish
 * text, the icon, and the checks that decide whether placed furniture satisfies the wish. Equality
 * and hashing use location, category and name, so the cached text fields never affect comparisons.
 */
using System.Linq;
using UnityEngine;

[System.Serializable]
public struct FurniturePossession
{
    public enum Category
    {
        /// <summary>
        /// None means the possession is identified by a specific furniture name rather than a
        /// category.
        /// </summary>
        None, Chair, Table, Armchair, 
        Couch, Fireplace, SmallShelf, BigShelf, Chest,
        FlowerPot, Vase,
        ToolStorage, WeaponStorage, ClothesStorage, ArmorStorage
    }

    public enum Location { Room, House, Colony }

    Category categoryValue;
    public Category category
    {
        get => categoryValue;
        private set => categoryValue = value;
    }

    string specificNameValue;
    public string specificName
    {
        get => specificNameValue;
        private set => specificNameValue = value;
    }

    Location locationValue;
    public Location location
    {
        get => locationValue;
        private set => locationValue = value;
    }

    /// <summary>
    /// Per-value caches filled by GetPossessionWishText; a copied struct carries its own copy of
    /// them.
    /// </summary>
    string GetPossessionWishText_cachedWish;
    string GetPossessionWishText_cachedBackWish;

    public FurniturePossession(Location location, Category category, string specificName = null)
    {
        this.location = location;
        this.category = category;

        // The name is kept only for Category.None; with a real category it is dropped, so two
        // category possessions compare equal regardless of the name passed in.
        if(category == Category.None)
        {
            this.specificName = specificName;
        }else
        {
            this.specificName = null;
        }

        GetPossessionWishText_cachedWish = null;
        GetPossessionWishText_cachedBackWish = null;
    }

    public FurniturePossession(Location location, string specificName) : this(location, Category.None, specificName)
    {
    }

    public Sprite GetIcon()
    {
        if (category == Category.None)
            return FurnitureFactory.GetFurnitureDescription(specificName).GetBigSprite();
        else
            return Resources.Load<Sprite>("Sprites/getFurniture" + category);
    }

    public override bool Equals(object obj)
    {
        if (!(obj is FurniturePossession))
            return false;
        FurniturePossession f2 = (FurniturePossession)obj;

        return this == f2;
    }

    public static bool operator ==(FurniturePossession f1, FurniturePossession f2)
    {
        return f1.location == f2.location && f1.category == f2.category && f1.specificName == f2.specificName;
    }

    public static bool operator !=(FurniturePossession f1, FurniturePossession f2)
    {
        return !(f1 == f2);
    }

    public string GetPossessionWishText(bool getBackWish, Gender gender)
    {
        // Both texts are built together on the first call and reused afterwards, so the gender
        // given on that first call shapes every later result.
        if(GetPossessionWishText_cachedWish == null)
        {
            string locationText = Localization.GetText("wishLocation_" + location);

            string furnitureName;
            if (category == Category.None)
            {
                furnitureName = FurnitureFactory.GetFurnitureDescription(specificName).GetDisplayName();
            }
            else
            {
                // Keys are formed from the enum name, e.g. Chair reads "furnitureCategory_AChair".
                furnitureName = Localization.GetText("furnitureCategory_A" + category);
            }

            var dict = new Pair<string, string>[]
            {
                new Pair<string,string>("furniture", furnitureName),
                new Pair<string,string>("location", locationText)
            };

            GetPossessionWishText_cachedBackWish = Helper.SubstituteText(Localization.GetText("getBackFurnitureInLocation"), dict, gender);
            GetPossessionWishText_cachedWish = Helper.SubstituteText(Localization.GetText("getFurnitureInLocation"), dict, gender);
        }

        if (getBackWish)
        {
            return GetPossessionWishText_cachedBackWish;
        }
        else
        {
            return GetPossessionWishText_cachedWish;
        }

    }

    /// <summary>
    /// Builds a short label without caching, such as the furniture name followed by the location in
    /// parentheses; getBackWish has no effect here.
    /// </summary>
    public string GetPossessionStandardText(bool getBackWish, Gender gender)
    {
        string locationText = Localization.GetText("wishLocation_" + location);

        string furnitureName;
        if (category == Category.None)
        {
            furnitureName = FurnitureFactory.GetFurnitureDescription(specificName).GetDisplayName();
        }
        else
        {
            furnitureName = Localization.GetText("furnitureCategory_A" + category);
        }

        var dict = new Pair<string, string>[]
        {
            new Pair<string,string>("furniture", furnitureName),
            new Pair<string,string>("location", locationText)
        };

        return Helper.SubstituteText("%furniture% (%location%)", dict, gender);
    }

    public bool IsFurnitureAtLocation(GridPoint gridPoint, HumanAI human)
    {
        // The manager is looked up by tag on every call.
        ConstructionManager constructionManager = GameObject.FindWithTag("WorldScripts").GetComponent<ConstructionManager>();

        Room bedroom = human.GetBedroom();

        // Colony always matches; House matches a point in any room connected to the bedroom; Room
        // needs the bedroom itself. Without a bedroom, House and Room never match.
        switch (location)
        {
            case Location.Colony:
                return true;
            case Location.House:
                if (bedroom != null)
                {
                    Room roomOfTree = constructionManager.GetRoomOfPoint(gridPoint);
                    if (bedroom != null && roomOfTree != null && bedroom.GetConnectedRooms().Contains(roomOfTree))
                    {
                        return true;
                    }
                }
                break;
            case Location.Room:
                if (bedroom != null)
                {
                    Room roomOfTree = constructionManager.GetRoomOfPoint(gridPoint);
                    if (bedroom != null && roomOfTree != null && bedroom == roomOfTree)
                    {
                        return true;
                    }
                }
                break;
        }
        return false;
    }

    public bool FitsPossession(FurnitureDescription furnitureDescription)
    {
        // A named possession needs an exact name match; a category possession needs a wish
        // description whose category matches, and furniture without one never fits.
        if(category == Category.None)
        {
            return furnitureDescription.name == specificName;
        }
        else
        {
            return furnitureDescription.wishDescription != null
                && furnitureDescription.wishDescription.GetCategory() == category;
        }
    }

    public override int GetHashCode()
    {
        // Enum hashes are their underlying values, so Chair (1) in House (1) with no name hashes
        // to 1 + 17 = 18.
        return category.GetHashCode() + 17 * location.GetHashCode() + (specificName == null ? 0 : 17 * 17 * specificName.GetHashCode());
    }
}
