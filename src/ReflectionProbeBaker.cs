/*
 * Bakes reflection cubemaps for every combination of season, time of day and weather. Start
 * generates a world and creates the enumerator, and each Update advances it one step. When it
 * yields a name instead of null, the camera renders a cubemap, which is saved as a PNG strip of
 * six faces in the data path's Resources/reflectionBaked folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ReflectionProbeBaker : MonoBehaviour
{
    public Camera reflectionCamera;
    public DayTimeController dayTimeController;

    public SeasonManager seasonManager;
    public WeatherManager weatherManager;
    public WorldCreator worldCreator;

    public IEnumerator<string> reflectionCreator;

    private void Start()
    {
        worldCreator.GenerateWorld(-1, false, true);
        reflectionCreator = ReflectionCreator().GetEnumerator();
        // Game time runs five times faster, so each ten-second wait below takes about two real
        // seconds.
        Time.timeScale = 5;
    }


    private void Update()
    {
        // Null yields are waiting frames; once every combination is done, MoveNext returns false
        // and Update does nothing more.
        if (reflectionCreator.MoveNext() && reflectionCreator.Current != null)
        {
            RecordReflection(reflectionCreator.Current);
        }
    }

    public IEnumerable<string> ReflectionCreator()
    {
        foreach (Season season in Enum.GetValues(typeof(Season)))
        {
            seasonManager.ForceSeason(season);

            foreach (DayTime daytime in Enum.GetValues(typeof(DayTime)))
            {
                dayTimeController.ForceDayTime(daytime);

                foreach (Weather weather in Enum.GetValues(typeof(Weather)))
                {
                    weatherManager.ChangeWeather(weather);

                    lastSetTime = Time.time;
                    // Waits ten seconds of scaled game time after each weather change before
                    // yielding the name.
                    while (Time.time - lastSetTime < 10)
                    {
                        yield return null;
                    }

                    // Names are built from the three enum names, as season_daytime_weather, giving
                    // one file per combination.
                    yield return season + "_" + daytime + "_" + weather;
                }
            }
        }
    }

    private float lastSetTime = 0;

    private void RecordReflection(string name)
    {
        Cubemap cubemap = new Cubemap(256, TextureFormat.ARGB32, false);
        if (!reflectionCamera.RenderToCubemap(cubemap))
        {
            throw new Exception("rendering to cubemap failed");
        }

        SaveCubemap(cubemap, "reflectionBaked/" + name);
    }

    private void SaveCubemap(Cubemap cubemap, string path)
    {
        CubemapFace[] faces = { CubemapFace.PositiveX, CubemapFace.NegativeX, CubemapFace.PositiveY, CubemapFace.NegativeY, CubemapFace.PositiveZ, CubemapFace.NegativeZ };

        string filename = Application.dataPath + "/Resources/" + path + ".png";
        // The six faces sit side by side in one row: a 256 cubemap gives a 1536 by 256 texture,
        // ordered +X, -X, +Y, -Y, +Z, -Z from the left.
        Texture2D tex = new Texture2D(cubemap.width * 6, cubemap.height, TextureFormat.ARGB32, false);

        for (int i = 0; i < 6; i++)
        {
            Color[] pixels = cubemap.GetPixels(faces[i]);
            if (faces[i] == CubemapFace.PositiveY || faces[i] == CubemapFace.NegativeY)
            {
                Color[] pixelsFlipped = new Color[pixels.Length];
                for (int y = 0; y < cubemap.width * cubemap.height; y++)
                {
                    pixelsFlipped[y] = pixels[cubemap.width * cubemap.height - 1 - y];
                }
                tex.SetPixels(i * cubemap.width, 0, cubemap.width, cubemap.height, pixelsFlipped);
            }
            else
            {
                Color[] pixelsFlipped = new Color[pixels.Length];

                for (int y = 0; y < cubemap.width; y++)
                {
                    for (int x = 0; x < cubemap.height; x++)
                    {
                        // Row x is written to row height - 1 - x, flipping the other four faces
                        // vertically; the row stride 256 matches the cubemap size set in
                        // RecordReflection.
                        pixelsFlipped[y + (cubemap.height - 1 - x) * 256] = pixels[y + cubemap.height * x];
                    }
                }

                tex.SetPixels(i * cubemap.width, 0, cubemap.width, cubemap.height, pixelsFlipped);
            }
        }

        File.WriteAllBytes(filename, tex.EncodeToPNG());
        print("saved reflection to " + path);
    }
}

/// <summary>
/// Serializable holder of positions, rotations and scales, each keyed by a string name.
/// </summary>
[Serializable]
public class SkeletonTransform
{
    public Dictionary<string, Vector3> positions = new Dictionary<string, Vector3>();
    public Dictionary<string, Quaternion> rotations = new Dictionary<string, Quaternion>();
    public Dictionary<string, Vector3> scales = new Dictionary<string, Vector3>();
}
