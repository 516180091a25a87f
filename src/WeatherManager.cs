/*
 * Chooses weather from the current season on a timer and pushes each change to the precipitation
 * manager and the onWeatherChange listeners. Update counts the timer down in scaled time and rolls
 * new weather when it passes zero. It calls ChangeWeather only when the result differs from
 * lastWeather, and ChangeWeather resets the timer. Registered in Start as a season observer, it
 * shortens the remaining wait when the season changes.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class WeatherManager : MonoBehaviour, SeasonChangeObserver
{
    private const float weatherChangeTime = 60*10;
    public float timeToNextWeatherChange = weatherChangeTime;

    public Weather currentWeather;
    public Weather lastWeather; // Needs to be initialized to the initial currentWeather in Start()
    public PrecipitationManager precipitationManager;

    public UnityEvent onWeatherChange = new UnityEvent();

    void Start()
    {
        ChangeWeather(currentWeather);

        GetComponent<SeasonManager>().seasonChangeObservers.Add(this);
    }

    public void SeasonUpdated(Season season, bool changed)
    {
        if (changed) {
            // Only real changes shorten the wait, down to 13%; for example, 400 seconds left
            // becomes 52. Calls SeasonManager makes with init pass false.
            timeToNextWeatherChange *= 0.13f;
        }
    }

    void Update()
    {
        timeToNextWeatherChange -= Time.deltaTime;
        if (timeToNextWeatherChange < 0f) {
            Season season = SeasonManager.GetCurrentSeason();
            // Spring, summer and fall always roll Sunny. Winter rolls a storm 20%, snowing 30% and
            // sunny 50% of the time.
            switch (season) {
                case Season.Spring:
                case Season.Summer:
                    currentWeather = Weather.Sunny;
                    break;
                case Season.Fall:
                    currentWeather = Weather.Sunny;
                    break;
                case Season.Winter:
                    {
                        float wr = UnityEngine.Random.Range(0f, 1f);
                        if (wr < 0.2f) {
                            currentWeather = Weather.SnowStorm;
                        } else if (wr < 0.5f) {
                            currentWeather = Weather.Snowing;
                        } else {
                            currentWeather = Weather.Sunny;
                        }
                        break;
                    }
            }
        }

        if (currentWeather != lastWeather) {
            ChangeWeather(currentWeather);
        }
    }

    public void ChangeWeather(Weather nextWeather)
    {
        currentWeather = nextWeather;
        // The int overload of Random.Range excludes its upper bound, so the next change comes 450
        // to 749 scaled seconds later.
        timeToNextWeatherChange = weatherChangeTime + UnityEngine.Random.Range(-150, 150);

        lastWeather = currentWeather;

        if (precipitationManager == null) {
            Debug.Log("Not setting precipitation because precipitationManager is null");
        } else {
            // Snow falls in both snowy states, and the second flag is on only for a storm.
            precipitationManager.SetIsSnowing(currentWeather == Weather.Snowing || currentWeather == Weather.SnowStorm, currentWeather == Weather.SnowStorm);
        }

        onWeatherChange.Invoke();
    }

    [System.Serializable]
    public class Serializable
    {
        public float timeToNextWeatherChange;
        public Weather currentWeather;

        public Serializable(WeatherManager manager)
        {
            timeToNextWeatherChange = manager.timeToNextWeatherChange;
            currentWeather = manager.currentWeather;
        }
    }
    public void InitFromSerializable(WeatherManager.Serializable serial)
    {
        timeToNextWeatherChange = serial.timeToNextWeatherChange;
        currentWeather = serial.currentWeather;
        // Matching lastWeather keeps Update from calling ChangeWeather, which would replace the
        // loaded timer.
        lastWeather = serial.currentWeather;
    }
}
