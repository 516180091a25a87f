/*
 * Switches sibling modules on the same furniture on only while the current weather is one of the
 * configured kinds. Start turns them off, and each Update recomputes the state from the
 * WeatherManager, so the modules follow weather changes on the next update. The only controlled
 * module name acted on is "sound".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class WeatherControlModule : Module
{
    public string[] turnOnWeatherNames = new string[0];
    private Weather[] turnOnWeather;
    private float remainingStartDelay;

    public string[] controlledModules = new string[0];

    private Weather[] GetTurnOnWeather()
    {
        if (turnOnWeather == null)
        {
            // Names are parsed case-insensitively on first use and then cached; an unknown name
            // makes Enum.Parse throw on that first call.
            turnOnWeather = turnOnWeatherNames
            .Select(x => Enum.Parse(typeof(Weather), x, true))
            .Cast<Weather>()
            .ToArray();
        }
        return this.turnOnWeather;
    }

    public override void Start()
    {
        SetActive(false);
    }

    public override void Update(float updateDeltaTime)
    {
        SetActive(ShouldBeActive());
    }

    private bool ShouldBeActive()
    {
        // Looks up the WeatherManager on the WorldScripts-tagged object on every update.
        var wm = GameObject.FindWithTag("WorldScripts").GetComponent<WeatherManager>();
        Weather currentWeather = wm.currentWeather;
        Weather[] onWeather = GetTurnOnWeather();

        // An empty weather list means the controlled modules stay off.
        return onWeather.Any(x => x == currentWeather);
    }

    public void SetActive(bool active)
    {
        foreach(string moduleName in controlledModules)
        {
            if(moduleName == "sound")
            {
                // Furniture without a SoundModule is skipped.
                if(parent.GetModule<SoundModule>() != null)
                {
                    parent.GetModule<SoundModule>().SetActive(active);
                }
            }
        }
    }

    public override List<Interaction> GetEverPossibleNotRegisteredInteractions()
    {
        return new List<Interaction>();
    }

}
