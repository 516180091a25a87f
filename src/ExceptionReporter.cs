/*
 * Catches Unity log errors and exceptions and reports them, trimmed in size, accepting at most one
 * log every 30 seconds of unscaled time. A report is added to the active GameStatsCollector's
 * event list when one exists. Otherwise a coroutine posts it straight to the stats endpoint,
 * taking a mutex without waiting and releasing it when it ends. A separate watchdog loop compares
 * the wall clock with the time Update last stamped, under a shared lock. When frames have stopped
 * for over 4 seconds, it posts a stall report through a blocking WebClient call.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using ProceduralToolkit;

public class ExceptionReporter : MonoBehaviour {
    /// <summary>
    /// Single live reporter; Start destroys later copies before they reach the log hook, so the
    /// hook is added once.
    /// </summary>
    private static ExceptionReporter instance = null;

    /// <summary>
    /// Unscaled time of the last accepted log; starting at -1000 lets the first log through, since
    /// any time t gives t + 1000 &gt; 30.
    /// </summary>
    private float timeSinceLastException = -1000f;
    /// <summary>
    /// Guards lastUpdateTime and loadWorldTime, which the main thread and the watchdog loop share.
    /// </summary>
    private static readonly object updateTimeLock = new object();

    private Mutex transmissionMutex = new Mutex();
    private Thread watchdogThread;
    private Thread mainThread;
    private DateTime lastUpdateTime = DateTime.UtcNow;
    private DateTime loadWorldTime = DateTime.MinValue;
    private DateTime lastMessageTime = DateTime.MinValue;
    private string deviceId;
    private string gameVersion;
    private bool isQuitting = false;

    private void Start()
    {
        if (instance != null)
        {
            Destroy(this);
            return;
        }
        instance = this;
        DontDestroyOnLoad(this);

        Application.logMessageReceived += LogCallback;

        deviceId = StatsCollector.GetId();
        gameVersion = Application.version;
        // Kept so SubmitStacktraceImmediately can compare it with the calling thread.
        mainThread = Thread.CurrentThread;
    }

    private void Update()
    {
        lock (updateTimeLock)
        {
            // A stamp older than 4 seconds is what the watchdog treats as a stalled frame.
            lastUpdateTime = DateTime.UtcNow;
        }
    }

    public static void StartedLoadingWorld()
    {
    }
    /// <summary>
    /// Stamps the load start; the watchdog ignores stalls until 30 seconds after it.
    /// </summary>
    private void StartedLoadingWorldImpl()
    {
        lock (updateTimeLock)
        {
            loadWorldTime = DateTime.UtcNow;
        }
    }

    private void OnDestroy()
    {
        // Ends the watchdog loop, which checks this flag on each pass.
        isQuitting = true;
    }

    public static void LogException(string condition, string stackTrace)
    {
        // Before Start has run, or with no reporter, the report is dropped.
        if (instance == null)
        {
            return;
        }
        instance.LogCallback(condition, stackTrace, LogType.Exception);
    }
    
    void LogCallback(string condition, string stackTrace, LogType type)
    {
        // Any log type that arrives after the window lapses restarts it, not only errors, so a
        // warning at 40 s blocks an error at 50 s.
        if (Time.unscaledTime - timeSinceLastException > 30f)
        {
            timeSinceLastException = Time.unscaledTime;
            if (type == LogType.Exception || type == LogType.Error) {
                // Keeps the first 200 characters of the message and 2000 of the stack trace;
                // shorter strings pass whole.
                string cut_condition = condition.Substring(0, Mathf.Min(200, condition.Length));
                string cut_stackTrace = stackTrace.Substring(0, Mathf.Min(2000, stackTrace.Length));
                bool success = GameStatsCollector.LogGameEvent("error", new Dictionary<string, object> {
                    { "condition", cut_condition },
                    { "stack_trace", cut_stackTrace }
                });
                // False means no GameStatsCollector exists, so the report is sent directly
                // instead.
                if (!success)
                {
                    // WaitOne(0) tries to take the mutex without blocking; the coroutine's finally
                    // block releases it.
                    if (!transmissionMutex.WaitOne(0))
                    {
                        return;
                    }
                    StartCoroutine(TryTransmission(cut_condition, cut_stackTrace));
                }
            }
        }
    }

    private IEnumerator<UnityWebRequestAsyncOperation> TryTransmission(string condition, string stackTrace)
    {
        try
        {
            string deviceId = StatsCollector.GetId();
            // Uses game id 0, since no collector supplies one here, and stamps the event with
            // milliseconds since the Unix epoch rather than game time.
            GameStatsCollector.MetricPackage package = new GameStatsCollector.MetricPackage(0);
            package.events = new List<Dictionary<string, object>> {
            new Dictionary<string, object> {
                { "name", "error" },
                { "time", (long) DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds },
                { "condition", condition },
                { "stack_trace", stackTrace }
            }
        };
            var dict = new Dictionary<string, string>();
            dict.Add("messageType", "ingameStats");
            dict.Add("deviceId", deviceId);
            dict.Add("gameVersion", Application.version);
            var packageJson = JsonConvert.SerializeObject(package);
            // Oversized payloads are dropped with a warning rather than sent.
            if (packageJson.Length > 30000)
            {
                Debug.LogWarning("metrics package > 30000 characters. Discarding!");
                yield break;
            }
            dict.Add("metrics", packageJson);
            var request = UnityWebRequest.Post(GameStatsCollector.url, dict);
            yield return request.SendWebRequest();
            // A failed request is not retried, and the report is lost.
            if (request.isNetworkError || request.isHttpError)
            {
                yield break;
            }
        }
        finally
        {
            // Runs on every exit path, including the early yield break, so the mutex is freed.
            transmissionMutex.ReleaseMutex();
        }
    }

    private void WatchdogThread()
    {
        // Loops until OnDestroy sets isQuitting; each pass takes the lock and checks three
        // windows.
        while (!isQuitting)
        {
            lock (updateTimeLock)
            {
                DateTime now = DateTime.UtcNow;
                const int loadWorldTimeInMs = 30000;
                const int updateTimeInMs = 4000;
                const int submitCooldownInMs = 60000;
                // Reports only when Update has not stamped for over 4 s, no world load began in
                // the last 30 s, and no report went out in the last 60 s; for example, a 5 s stall
                // 40 s after loading, with the last report 90 s ago, is sent.
                if ((now - lastUpdateTime).TotalMilliseconds > updateTimeInMs)
                {
                    if ((now - loadWorldTime).TotalMilliseconds > loadWorldTimeInMs)
                    {
                        if ((now - lastMessageTime).TotalMilliseconds > submitCooldownInMs)
                        {
                            lastMessageTime = DateTime.UtcNow;
                            SubmitStacktraceImmediately();
                        }
                    }
                }
            }
        }
    }

    private void SubmitStacktraceImmediately()
    {
        if (Thread.CurrentThread == mainThread)
        {
            // don't submit error if it was generated by the main thread
            return;
        }
        var httpClient = new HttpClient();
        GameStatsCollector.MetricPackage package = new GameStatsCollector.MetricPackage(0);
        package.events = new List<Dictionary<string, object>> {
            new Dictionary<string, object> {
                { "name", "error" },
                { "time", (long) DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds },
                { "condition", "infinite loop or unusually long frame detected" },
                { "stack_trace", "no stack trace" }
            }
        };
        // UploadValues blocks this thread until the form post finishes, using the deviceId and
        // gameVersion cached in Start rather than reading them here.
        using (var client = new WebClient())
        {
            var v = new System.Collections.Specialized.NameValueCollection()
            {
                { "messageType", "ingameStats" },
                { "deviceId", deviceId },
                { "gameVersion", gameVersion },
                { "metrics", JsonConvert.SerializeObject(package) },
            };

            client.Headers = new WebHeaderCollection { };
            var response = System.Text.Encoding.UTF8.GetString(client.UploadValues(GameStatsCollector.url, v));
        }
    }
}
