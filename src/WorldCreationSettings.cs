/*
 * Holds tunable world-generation parameters such as noise periods, thresholds, densities and
 * spacing, and the Serializable attribute lets them be edited in the Inspector. Init seeds Unity's
 * global random generator and uses it to pick forestNoisePeriod.
 */
using System;
using UnityEngine;

[Serializable]
public class WorldCreationSettings
{
    public bool generateSmallWorld;
    [HideInInspector] public bool testWorld;
    public float terrainNoisePeriod = 130;
    public float terrainHeightMultiplier = 0.6666667f;
    public float forestNoisePeriodMin = 30;
    public float forestNoisePeriodMax = 60;
    /// <summary>
    /// Stays 0 until Init runs. After that it lies between forestNoisePeriodMin and
    /// forestNoisePeriodMax, which is 30 to 60 with the defaults.
    /// </summary>
    [HideInInspector] public float forestNoisePeriod;
    public float forestThreshold = 0.6f;
    public int treeDistance = 4;
    public int crystalDistance = 2;
    public float grassNoisePeriod = 5;
    public float grassThreshold = 0.5f;
    public float grassDensity = 0.5f;
    public float weedNoisePeriod = 5;
    public float weedThreshold = 0.5f;
    public float weedDensity = 0.9f;
    public float twigNoisePeriod = 5;
    public float twigThreshold = 0.5f;
    public float twigDensity = 0.9f;
    public float stoneFoliageNoisePeriod = 5;
    public float stoneFoliageThreshold = 0.5f;
    public float stoneFoliageDensity = 0.9f;
    public float mushroomFoliageNoisePeriod = 5;
    public float mushroomFoliageThreshold = 0.5f;
    public float mushroomFoliageDensity = 0.9f;
    public float farnFoliageNoisePeriod = 5;
    public float farnFoliageThreshold = 0.5f;
    public float farnFoliageDensity = 0.9f;
    
    public void Init(int seed)
    {
        // Reseeding resets the global random state, so the same seed always gives the same
        // forestNoisePeriod and the same sequence for later Random calls.
        UnityEngine.Random.InitState(seed);
		forestNoisePeriod = UnityEngine.Random.Range(forestNoisePeriodMin, forestNoisePeriodMax);
    }
}
