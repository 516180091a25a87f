/*
 * Tracks, for one human, how many pieces of furniture match each required possession and reports
 * changes through the human's UI update event. possessionStandard holds the required possessions
 * with a count and is kept when serialized, while actualPossessions holds the current matching
 * counts and is rebuilt at runtime. Start must run first: it creates the count map, subscribes to
 * furniture and bedroom events, and does a full scan. After that, counts are refreshed by
 * furniture events, by bedroom changes and by a periodic house and room rescan from CustomUpdate,
 * and OnDestroy removes the same listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Events;

[Serializable]
public class PossessionSet
{
    /// <summary>
    /// Maps each required possession to how many times it was added; IsStandardFulfilled only
    /// checks whether this count is above zero.
    /// </summary>
    private Dictionary<FurniturePossession, int> possessionStandard = new Dictionary<FurniturePossession, int>();

    [NonSerialized]
    private Dictionary<FurniturePossession, int> actualPossessions;

    [NonSerialized]
    private HumanAI human;
    
    private float lastHouseUpdateTime = 0;
    public void Start(HumanAI human)
    {
        actualPossessions = new Dictionary<FurniturePossession, int>();
        this.human = human;
        FurnitureFactory furnitureFactory = GameObject.FindWithTag("WorldScripts").GetComponent<FurnitureFactory>();
        furnitureFactory.onFurnitureBuilt.AddListener(FurnitureUpdated);
        furnitureFactory.onFurnitureRoomChange.AddListener(FurnitureUpdated);
        furnitureFactory.onFurnitureNotBuilt.AddListener(FurnitureUpdated);
        human.onBedroomChanged.AddListener(RescanRoomHousePossessions);
        RescanAllPossessions(true);
    }

    public void CustomUpdate()
    {
        if (Time.time - lastHouseUpdateTime > 1.5f)
        {
            RescanRoomHousePossessions();
            // spread the houses update out by a bit
            lastHouseUpdateTime = Time.time + UnityEngine.Random.Range(0f, 0.1f);
        }
    }

    public void OnDestroy()
    {
        FurnitureFactory furnitureFactory = GameObject.FindWithTag("WorldScripts").GetComponent<FurnitureFactory>();
        furnitureFactory.onFurnitureBuilt.RemoveListener(FurnitureUpdated);
        furnitureFactory.onFurnitureRoomChange.RemoveListener(FurnitureUpdated);
        furnitureFactory.onFurnitureNotBuilt.RemoveListener(FurnitureUpdated);
        human.onBedroomChanged.RemoveListener(RescanRoomHousePossessions);
    }
    
    public void AddToImportantPossessions(FurniturePossession furniturePossession)
    {
        if (possessionStandard.ContainsKey(furniturePossession))
            possessionStandard[furniturePossession]++;
        else
            possessionStandard[furniturePossession] = 1;
        // Counts the new entry at once; the UI update fires only if the count is not zero, since a
        // missing entry reads as zero.
        RescanPossession(furniturePossession);
    }
    
    public bool RescanAllPossessions(bool shouldUpdateUIIfChanged = true)
    {
        if (human == null)
            return false;
        bool updateValues = false;
        if (actualPossessions == null)
        {
            actualPossessions = new Dictionary<FurniturePossession, int>();
            // A fresh map forces a UI update even if every count comes out zero.
            updateValues = true;
        }
        foreach (var possession in possessionStandard.Keys)
        {
            // The rescan is on the left of || so it runs for every key, even after an earlier
            // change was found.
            updateValues = RescanPossession(possession, false) || updateValues;
        }

        if (updateValues && shouldUpdateUIIfChanged)
            human.onShouldUpdateUI.Invoke(human);

        lastHouseUpdateTime = Time.time;

        return true;
    }
    
    public void RescanRoomHousePossessions()
    {
        var updateValues = false;
        // Colony counts are skipped here; they are refreshed by FurnitureUpdated and by full
        // rescans.
        foreach (var possession in possessionStandard.Keys.Where(x => x.location != FurniturePossession.Location.Colony))
        {
            var wasUpdated = RescanPossession(possession, false);
            updateValues |= wasUpdated;
        }
        if (updateValues)
            human.onShouldUpdateUI.Invoke(human);
        
        lastHouseUpdateTime = Time.time;
    }
    
    public void FurnitureUpdated(Furniture furniture)
    {
        foreach (var possession in possessionStandard.Keys)
        {
            // Each matching standard is rescanned with UI updates on, so one furniture change can
            // fire the UI event several times.
            if (possession.FitsPossession(furniture.GetDescription()))
                RescanPossession(possession);
        }
    }

    public bool RescanPossession(FurniturePossession furniturePossession, bool shouldUpdateUIIfChanged = true)
    {
        // A missing entry counts as zero, so a first scan that also finds zero is reported as no
        // change.
        var oldValue = actualPossessions.ContainsKey(furniturePossession) ? actualPossessions[furniturePossession] : 0;
        
        switch (furniturePossession.location)
        {
            case FurniturePossession.Location.Colony:
                actualPossessions[furniturePossession] = FurnitureFactory.GetConstructedFurniture().Count(x => furniturePossession.FitsPossession(x.GetDescription()));
                break;
            case FurniturePossession.Location.House:
                if (human.GetBedroom() == null)
                {
                    actualPossessions[furniturePossession] = 0;
                }
                else
                {
                    // Counts matching furniture across every room returned by the bedroom's
                    // connected rooms, while the Room location below counts only the bedroom's own
                    // furniture.
                    actualPossessions[furniturePossession] = human.GetBedroom().GetConnectedRooms().SelectMany(x => x.furnitures).Count(x => furniturePossession.FitsPossession(x.GetDescription()));
                    var newValue = actualPossessions[furniturePossession];
                    if (furniturePossession.category == FurniturePossession.Category.ArmorStorage && human.firstName == "Anna")
                        MonoBehaviour.print(oldValue + " " + newValue);
                    
                }
                break;
            case FurniturePossession.Location.Room:
                if (human.GetBedroom() == null)
                {
                    actualPossessions[furniturePossession] = 0;
                }
                else
                {
                    actualPossessions[furniturePossession] =
                        human.GetBedroom().furnitures.Count(x => furniturePossession.FitsPossession(x.GetDescription()));
                }
                break;
        }

        if (actualPossessions[furniturePossession] != oldValue)
        {
            if (shouldUpdateUIIfChanged)
                human.onShouldUpdateUI.Invoke(human);
            return true;
        }
        else
        {
            return false;
        }
    }

    public IEnumerable<FurniturePossession> GetPossessionStandards()
    {
        return possessionStandard.Keys;
    }

    public bool IsStandardFulfilled(FurniturePossession possession, bool shouldUpdateUIIfChanged)
    {
        if (!possessionStandard.ContainsKey(possession))
            return true;
        if (actualPossessions == null && !RescanAllPossessions(shouldUpdateUIIfChanged))
            return false;
        if (!actualPossessions.ContainsKey(possession))
            RescanPossession(possession, shouldUpdateUIIfChanged);
        // Any positive required count needs only one match: a standard added three times is met by
        // one matching piece, and a count of zero is always met.
        return actualPossessions[possession] >= (possessionStandard[possession] > 0 ? 1 : 0);
    }
    public IEnumerable<FurniturePossession> GetUnfulfilledStandards()
    {
        // Lazy: each enumeration re-evaluates every standard and may rescan and fire UI updates.
        return possessionStandard.Keys.Where(x => !IsStandardFulfilled(x, true));
    }
}
