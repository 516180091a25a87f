using System.Collections.Generic;
using UnityEngine;

public class SeasonManager : MonoBehaviour
{
    private static SeasonManager Instance;

    private const int daysInSeason = 5;


    public Terrain terrain;
    public Material terrainMaterial;
    public Color terrainGrassSpring;
    public Color terrainGrassSummer;
    public Color terrainGrassFall;
    public Color terrainGrassWinter;
    public Color terrainSplatSpring;
    public Color terrainSplatSummer;
    public Color terrainSplatFall;
    public Color terrainSplatWinter;


    [SerializeField]
    private int day;

    private static Season currentSeason;

    public List<SeasonChangeObserver> seasonChangeObservers = new List<SeasonChangeObserver>();

#if UNITY_EDITOR
    static SeasonManager()
    {
        //Editor.
        UnityEditor.SceneManagement.EditorSceneManager.activeSceneChangedInEditMode += delegate
        {
            Instance = null;
            currentSeason = (Season)(-1);
        };
    }
#endif

    private void Start()
    {
        Instance = this;
        ChangeSeason(CalculateSeason(), true);
    }

    public void NextDay()
    {
        day += 1;

        int dayInMonth = day % daysInSeason;

        if (dayInMonth == 0) {
            ChangeSeason(CalculateSeason());
        }
        else if (dayInMonth == daysInSeason-1) {
            NotificationPanel.ShowNotification(NotificationMessage.LastDayOfSeason, null);
        }

        GameStatsCollector.LogGameEvent("day_changed", new Dictionary<string, object>{
            { "day", day }
        });
    }

    public void ForceSeason(Season season)
    {
        ChangeSeason(season);
    }

    public Season CalculateSeason()
    {
        return (Season)((day / daysInSeason) % 4);
    }

    public static float GetTimeUntilSeasonChange()
    {
        return (1f - GetSeasonProgress()) * daysInSeason * DayTimeController.GetDayDuration();
    }

    public static float GetSeasonProgress()
    {
        if (Instance == null) {
            return 0f;
        }

        return (Instance.day % daysInSeason) / (float)daysInSeason + DayTimeController.GetDayTime() * (1f / daysInSeason);
    }

    private void ChangeSeason(Season season, bool init = false)
    {
        currentSeason = season;

        switch (season) {
            case Season.Spring:
                terrainMaterial.SetColor("_GrassColor", terrainGrassSpring);
                terrainMaterial.SetColor("_SplatColor", terrainSplatSpring);
                break;
            case Season.Summer:
                terrainMaterial.SetColor("_GrassColor", terrainGrassSummer);
                terrainMaterial.SetColor("_SplatColor", terrainSplatSummer);
                break;
            case Season.Fall:
                terrainMaterial.SetColor("_GrassColor", terrainGrassFall);
                terrainMaterial.SetColor("_SplatColor", terrainSplatFall);
                break;
            case Season.Winter:
                terrainMaterial.SetColor("_GrassColor", terrainGrassWinter);
                terrainMaterial.SetColor("_SplatColor", terrainSplatWinter);
                break;
        }

        NotificationPanel.ShowNotification(NotificationMessage.SeasonChanged, null);

        foreach (Furniture seasonalFurniture in FurnitureFactory.GetSeasonalFurniture()) {
            seasonalFurniture.SetSeason(season);
        }
        foreach (SeasonChangeObserver observer in seasonChangeObservers) {
            observer.SeasonUpdated(season, !init);
        }
    }

    public static Season GetNextSeason()
    {
        return (Season)((((int)currentSeason) + 1) % 4);
    }

    public static Season GetCurrentSeason()
    {
        return currentSeason;
    }

    public void InitFromSerializable(SeasonManager.Serializable serial)
    {
        day = serial.day;
        ChangeSeason(CalculateSeason(), init:true);
    }

    private void OnDisable()
    {
        if (terrain == null) {
            return;
        }

        terrainMaterial.SetColor("_GrassColor", terrainGrassSummer);
        terrainMaterial.SetColor("_SplatColor", terrainSplatSummer);
    }

    private void SetTerrainTexture(Texture2D texture)
    {
        TerrainLayer[] _mtl_layers = terrain.terrainData.terrainLayers;
        _mtl_layers[0].diffuseTexture = texture;
        terrain.terrainData.terrainLayers = _mtl_layers;
    }

    [System.Serializable]
    public class Serializable
    {
        public int day;
        public Serializable(SeasonManager manager)
        {
            this.day = manager.day;
        }
    }
}
