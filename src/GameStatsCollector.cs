/*
 * Collects per-game metrics for upload. These are named events, added through the static
 * LogGameEvent, and a snapshot of frame rate, wealth, resources, active incidents and living
 * humans taken every 150 seconds of Time.time. Both go into the package whose game_id matches this
 * game's id. Every 10 seconds the pending list is handed to a coroutine and emptied, and each
 * package is posted as JSON on its own; on destroy, the remaining packages pass to StatsCollector.
 * Serializable carries the id and package list through save and load.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(TimeManager))]
[RequireComponent(typeof(IncidentManager))]
public class GameStatsCollector : MonoBehaviour
{
    public FpsDisplay fpsDisplay;
    
    /// <summary>
    /// -1 means unset; Awake then uses milliseconds since the Unix epoch, and InitFromSerializable
    /// can replace it with a loaded id.
    /// </summary>
    public long gameId = -1;
    /// <summary>
    /// Packages waiting for upload; emptied each time a transmission starts.
    /// </summary>
    public List<MetricPackage> metricPackages = new List<MetricPackage>();
    /// <summary>
    /// Held while a transmission coroutine runs; a Mutex is re-entrant for its owning thread, and
    /// the coroutine runs on the main thread, so Update also checks transmitting.
    /// </summary>
    public Mutex transmissionMutex = new Mutex();
    public const string url = "https://stats.example/scripts/ingameStats.php";
    private static GameStatsCollector gameInstance;
    private float lastStatsTime;
    private float lastStatisticsTime;
    private bool transmitting;
    /// <summary>
    /// Seconds of game time between statistics snapshots.
    /// </summary>
    private const float statisticsPeriod = 150;
    /// <summary>
    /// Seconds of game time between upload attempts.
    /// </summary>
    private const float uploadPeriod = 10;

    private void Awake()
    {
        if (gameId < 0)
        {
            gameId = (long) DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        lastStatsTime = Time.time;
        lastStatisticsTime = Time.time;
        // The most recent Awake wins, so the static LogGameEvent writes to the newest collector.
        gameInstance = this;
    }

    private void Update()
    {
        // Snapshots go into the same package as events, so one upload carries both.
        if (Time.time - lastStatisticsTime > statisticsPeriod)
        {
            GetCurrentMetricPackage().statistics.Add(GetCurrentStatistics());
            lastStatisticsTime = Time.time;
        }

        if (Time.time - lastStatsTime > uploadPeriod)
        {
            // Returning leaves lastStatsTime unchanged, so the attempt repeats next frame until
            // the previous transmission ends.
            if (transmitting || !transmissionMutex.WaitOne(0))
            {
                return;
            }
            transmitting = true;
            StartTryTransmission();
            lastStatsTime = Time.time;
        }
    }

    private void StartTryTransmission()
    {
        // Copies then clears the list so events logged during the upload start a fresh package
        // instead of changing the ones being sent.
        List<MetricPackage> metricPackagesToTransmit = new List<MetricPackage>();
        metricPackagesToTransmit.AddRange(metricPackages);
        metricPackages.Clear();
        StartCoroutine(TryTransmission(metricPackagesToTransmit));
    }

    private IEnumerator<UnityWebRequestAsyncOperation> TryTransmission(List<MetricPackage> metricPackagesToTransmit)
    {
        try
        {
            string deviceId = StatsCollector.GetId();
            // Packages go one at a time, each waiting for its request; one that is too large or
            // fails is dropped, not queued again.
            foreach (var metricPackage in metricPackagesToTransmit)
            {
                var dict = new Dictionary<string, string>();
                dict.Add("messageType", "ingameStats");
                dict.Add("deviceId", deviceId);
                dict.Add("gameVersion", Application.version);
                var metricPackageJson = JsonConvert.SerializeObject(metricPackage);
                if (metricPackageJson.Length > 30000)
                {
                    Debug.LogWarning("metrics package > 30000 characters. Discarding!");
                    continue;
                }
                dict.Add("metrics", metricPackageJson);

                var request = UnityWebRequest.Post(url, dict);
                yield return request.SendWebRequest();
                if (request.isNetworkError || request.isHttpError)
                {
                    continue;
                }
            }
        }
        finally
        {
            // Reset on every exit, so Update can start the next upload.
            transmitting = false;
            transmissionMutex.ReleaseMutex();
        }
    }

    private MetricPackage GetCurrentMetricPackage()
    {
        // After a clear, the next call creates a new package with the same game_id, so one game
        // can span several uploads; for example, events at 5 s and 15 s with an upload at 10 s go
        // out in two packages.
        if (!metricPackages.Any(x => x.game_id == gameId))
        {
            metricPackages.Add(new MetricPackage(gameId));
        }
        return metricPackages.Where(x => x.game_id == gameId).First();
    }
    
    /// <summary>
    /// Returns false when no collector has woken, so callers can fall back; the event's time is the
    /// TimeManager's total game time.
    /// </summary>
    public static bool LogGameEvent(string name)
    {
        if (gameInstance != null)
        {
            gameInstance.LogGameEventImpl(name);
            return true;
        }
        return false;
    }

    public void LogGameEventImpl(string name)
    {
        MetricPackage package = GetCurrentMetricPackage();
        package.events.Add(new Dictionary<string, object> {
            { "name", name },
            { "time", GetComponent<TimeManager>().GetTotalGameTime() }
        });
    }

    public static bool LogGameEvent(string name, Dictionary<string, object> dict)
    {
        if (gameInstance != null)
        {
            gameInstance.LogGameEventImpl(name, dict);
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Writes name and time into the caller's dictionary itself, overwriting those keys, and stores
    /// that same dictionary.
    /// </summary>
    public void LogGameEventImpl(string name, Dictionary<string, object> dict)
    {
        MetricPackage package = GetCurrentMetricPackage();
        dict["name"] = name;
        dict["time"] = GetComponent<TimeManager>().GetTotalGameTime();
        package.events.Add(dict);
    }

    private void OnDestroy()
    {
        // Only when the mutex can be taken are the unsent packages handed to StatsCollector, which
        // persists across scene loads and copies the list.
        if (!transmissionMutex.WaitOne(0))
        {
            return;
        }
        StatsCollector.StartTransmissionGameStats(metricPackages);
    }

    /// <summary>
    /// One living human's state in a snapshot; the four expectation flags are filled only for
    /// colony members and stay false for others.
    /// </summary>
    [Serializable]
    public class HumanPackage
    {
        public long id;
        public string faction_type;
        public float health;
        public float mood;
        public float hunger;
        public float energy;
        public bool conscious;
        public bool foodExpectation;
        public bool homeExpectation;
        public bool satisfactionExpectation;
        public bool promotionExpectation;
    }
    
    [Serializable]
    public class ResourcePackage
    {
        public string name;
        public int count;

        public ResourcePackage(string name, int count)
        {
            this.name = name;
            this.count = count;
        }
    }

    [Serializable]
    public class StatisticPackage
    {
        public float time;
        public float avg_fps;
        public float colony_wealth;
        public List<ResourcePackage> resources = new List<ResourcePackage>();
        public List<string> activeGameEvents = new List<string>();
        public List<HumanPackage> humanPackages = new List<HumanPackage>();
    }

    /// <summary>
    /// Unit of upload: one game's events and snapshots, serialized to JSON with Newtonsoft.
    /// </summary>
    [Serializable]
    public class MetricPackage
    {
        public long game_id;
        public List<Dictionary<string, object>> events = new List<Dictionary<string, object>>();
        public List<StatisticPackage> statistics = new List<StatisticPackage>();
        
        public MetricPackage(long game_id)
        {
            this.game_id = game_id;
        }
    }

    private StatisticPackage GetCurrentStatistics()
    {
        StatisticPackage package = new StatisticPackage();
        package.avg_fps = fpsDisplay.GetAverageFpsOverLastMinute();
        package.time = GetComponent<TimeManager>().GetTotalGameTime();
        package.colony_wealth = Furniture.totalWealth;
        package.resources = new List<ResourcePackage>();
        // Adds one entry for every Resource enum value, keyed by its name.
        foreach (Resource resource in (Resource[]) Enum.GetValues(typeof(Resource)))
        {
            package.resources.Add(new ResourcePackage(resource.ToString(), GameState.Instance.GetResource(resource)));
        }
        package.activeGameEvents = GetComponent<IncidentManager>().currentEvents.Select(x => x.GetHumanReadableEventName()).ToList();
        package.humanPackages = new List<HumanPackage>();
        foreach (var human in GetComponent<HumanManager>().GetHumans().Where(x => x.alive))
        {
            if (human.alive)
            {
                HumanPackage humanPackage = new HumanPackage();
                humanPackage.id = human.GetID();
                humanPackage.faction_type = human.faction.GetFactionType().ToString();
                humanPackage.health = human.health;
                humanPackage.mood = human.thoughtSet.GetMood(human);
                humanPackage.hunger = human.hunger;
                humanPackage.energy = human.energy;
                humanPackage.conscious = human.conscious;
                // Each flag is true when its expectation is inactive, or is active and met.
                if (human.faction.GetFactionType() == FactionType.Colony)
                {
                    humanPackage.foodExpectation = !human.expectations.foodExpectation.IsActive(human) ||
                                                   human.expectations.foodExpectation.IsSatisfied(human);
                    humanPackage.homeExpectation = !human.expectations.homeExpectation.IsActive(human) ||
                                                   human.expectations.homeExpectation.IsSatisfied(human);
                    humanPackage.satisfactionExpectation = !human.expectations.lifeSatisfactionExpectation.IsActive(human) ||
                                                           human.expectations.lifeSatisfactionExpectation.IsSatisfied(human);
                    humanPackage.promotionExpectation = !human.expectations.promotionExpectation.IsActive(human) ||
                                                        human.expectations.promotionExpectation.IsSatisfied(human);
                }
                package.humanPackages.Add(humanPackage);
            }
        }
        return package;
    }

    /// <summary>
    /// Takes the loaded list object itself, not a copy, so later events append to it.
    /// </summary>
    public void InitFromSerializable(Serializable serial)
    {
        this.gameId = serial.gameId;
        this.metricPackages = serial.metricPackages;
    }

    /// <summary>
    /// Save form holding the id and the same list reference the collector uses.
    /// </summary>
    [Serializable]
    public class Serializable
    {
        public long gameId;
        public List<MetricPackage> metricPackages;

        public Serializable(GameStatsCollector gsc)
        {
            this.gameId = gsc.gameId;
            this.metricPackages = gsc.metricPackages;
        }
    }
}
