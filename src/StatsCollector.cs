/*
 * Keeps a device id and a running play-time total across runs and reports them to the stats
 * endpoint. One persistent instance adds unscaled frame time to the total and posts it every five
 * minutes and on quit. It zeroes the total after a successful post and writes it to a versioned
 * file after each attempt. It also posts metric packages that GameStatsCollector hands over when
 * it is destroyed.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SocialPlatforms;

public class StatsCollector : MonoBehaviour {
    public const string url = "https://stats.example/scripts/gameData.php";
    private static StatsCollector instance;
    private float lastStatsTime;
    private Statistics statistics;
    private SurrogateSelector ss;
    private void Start()
    {
        // Runs before the duplicate check, so an id is created and stored on first launch.
        string id = GetId();
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // A second copy removes its whole GameObject and skips loading.
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(this);   
        
        lastStatsTime = Time.unscaledTime;
        ss = new SurrogateSelector();
        LoadStatistics();
    }

    private void Update()
    {
        // Frames of 5 s or more are not counted.
        if (Time.unscaledDeltaTime < 5)
        {
            statistics.playSeconds += Time.unscaledDeltaTime;
        }

        const float fiveMinutes = 60 * 5;
        if (Time.unscaledTime - lastStatsTime > fiveMinutes)
        {
            StartCoroutine(TryTransmission());
            lastStatsTime = Time.unscaledTime;
        }
    }

    private void OnApplicationQuit()
    {
        // Steps the iterator by hand in this call; each MoveNext resumes it right away, so the
        // code after the yield runs without waiting for the request.
        IEnumerator cr = TryTransmission();
        while (cr.MoveNext()) ;
    }

    /// <summary>
    /// Makes a GUID on first use and keeps it in PlayerPrefs under Id, so later calls return the
    /// same id.
    /// </summary>
    public static string GetId()
    {
        if (PlayerPrefs.HasKey("Id"))
        {
            return PlayerPrefs.GetString("Id");
        }

        Guid g = Guid.NewGuid();
        string id = g.ToString();
        PlayerPrefs.SetString("Id", id);
        return id;
    }

    private IEnumerator<UnityWebRequestAsyncOperation> TryTransmission()
    {
        string id = GetId();
        var dict = new Dictionary<string, string>();
        dict.Add("messageType", "gameStats");
        dict.Add("deviceId", id);
        dict.Add("gameVersion", Application.version);
        // Sends whole seconds, so 299.8 becomes 299, and the fraction is lost when Reset runs.
        dict.Add("playSeconds", ((int) statistics.playSeconds).ToString());
        var request = UnityWebRequest.Post(url, dict);
        request.timeout = 180;
        yield return request.SendWebRequest();
        if (request.isDone && !request.isNetworkError && !request.isHttpError)
        {
            statistics.Reset();
        }
        // Saved after every attempt, so unsent time carries over to the next run.
        SaveStatistics();
        if (request.isNetworkError || request.isHttpError)
        {
            // Thrown after saving, so the total stays on disk for the next try.
            throw new Exception("Stats failed: " + request.error);
        }
    }

    void SaveStatistics()
    {
        string path = Application.persistentDataPath + "/foundersfortune_stats";
        // Line one is the game version and line two the JSON; LoadStatistics needs both.
        File.WriteAllText(path, Application.version + "\n" + JsonConvert.SerializeObject(statistics));
    }

    void LoadStatistics()
    {
        string path = Application.persistentDataPath + "/foundersfortune_stats";
        if (File.Exists(path))
        {
            try
            {
                string[] lines = File.ReadAllLines(path);
                // A file from another game version, or a shorter one, starts the count again.
                if (lines.Length < 2 || lines[0] != Application.version)
                {
                    statistics = new Statistics();
                }
                else
                {
                    statistics = JsonConvert.DeserializeObject<Statistics>(lines[1]) ?? new Statistics();
                }
            }
            catch (Exception)
            {
                statistics = new Statistics();
            }
        }
        else
        {
            statistics = new Statistics();
        }
    }

    public static void StartTransmissionGameStats(List<GameStatsCollector.MetricPackage> metricPackagesToTransmit)
    {
        if (instance == null)
        {
            return;
        }
        // Copies the list so the upload is not affected by later changes to the caller's list.
        List<GameStatsCollector.MetricPackage> metricPackagesToTransmitCopy = new List<GameStatsCollector.MetricPackage>();
        metricPackagesToTransmitCopy.AddRange(metricPackagesToTransmit);
        instance.StartCoroutine(instance.TryTransmissionGameStats(metricPackagesToTransmitCopy));
    }

    private IEnumerator<UnityWebRequestAsyncOperation> TryTransmissionGameStats(List<GameStatsCollector.MetricPackage> metricPackagesToTransmit)
    {
        string deviceId = GetId();
        // Each package is posted in turn; failures are skipped without retry.
        foreach (var metricPackage in metricPackagesToTransmit)
        {
            var dict = new Dictionary<string, string>();
            dict.Add("messageType", "ingameStats");
            dict.Add("deviceId", deviceId);
            dict.Add("gameVersion", Application.version);
            dict.Add("metrics", JsonConvert.SerializeObject(metricPackage));

            var request = UnityWebRequest.Post(GameStatsCollector.url, dict);
            yield return request.SendWebRequest();
            if (request.isNetworkError || request.isHttpError)
            {
                continue;
            }
        }
    }
}
