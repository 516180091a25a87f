/*
 * Drives a reflection probe's custom texture from pre-baked cubemaps chosen by season, time of day
 * and weather. A change to any of the three triggers UpdateReflection, which loads the matching
 * cubemap and restarts a timer. Update then blends from the previous cubemap to the new one over
 * five seconds, and after that uses the new cubemap directly.
 */
using UnityEngine;

public class ReflectionMixer : MonoBehaviour, SeasonChangeObserver
{
    public SeasonManager seasonManager;
    public DayTimeController dayTimeController;
    public WeatherManager weatherManager;
    public ReflectionProbe reflectionProbe;
    public RenderTexture renderTexture;

    float cubemapSwitchTime;
    Cubemap lastCubemap;
    Cubemap nextCubemap;

    public void SeasonUpdated(Season season, bool changed)
    {
        UpdateReflection();
    }

    void Start()
    {
        renderTexture = new RenderTexture(512, 512, 0);
        renderTexture.dimension = UnityEngine.Rendering.TextureDimension.Cube;
        seasonManager.seasonChangeObservers.Add(this);
        dayTimeController.onDayTimeChanged.AddListener(UpdateReflection);
        weatherManager.onWeatherChange.AddListener(UpdateReflection);
        UpdateReflection();
    }

    void UpdateReflection()
    {
        // The old target becomes the blend's start point, even if the previous blend had not
        // finished. On the first call both ends become the newly loaded cubemap.
        lastCubemap = nextCubemap;
        Season season = SeasonManager.GetCurrentSeason();
        DayTime dayTime = dayTimeController.dayTime;
        Weather weather = weatherManager.currentWeather;

        string path = "reflectionBaked/" + season.ToString() + "_" + dayTime.ToString() + "_" + weather.ToString();
        nextCubemap = Resources.Load<Cubemap>(path);
        if (lastCubemap == null)
            lastCubemap = nextCubemap;
        cubemapSwitchTime = Time.time;
    }

    void Update()
    {
        // Example: 2.5 seconds after a switch this gives 0.5, a half blend. From 5 seconds on the
        // value reaches 1 and blending stops.
        float lerpAmount = (Time.time - cubemapSwitchTime) * 0.2f;
        if (lerpAmount < 1)
        {
            ReflectionProbe.BlendCubemap(lastCubemap, nextCubemap, lerpAmount, renderTexture);
            reflectionProbe.customBakedTexture = renderTexture;
        }
        else
        {
            reflectionProbe.customBakedTexture = nextCubemap;
        }
    }
}
