// The game's web traffic against the server stand-in, started once for these tests on
// a free loopback port; GAME_SERVER_URL sends the game's requests there.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Xunit;

// The server stand-in as a child process; it prints one line per request. It knows a newer version
// than the game's, so the update notice shows.
public sealed class GameServer : IDisposable
{
    private readonly Process process;
    private readonly List<string> lines = new List<string>();

    public GameServer()
    {
        // The server DLL path comes from assembly metadata keyed GameServer; First throws if that
        // entry is absent.
        string dll = typeof(GameServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "GameServer").Value;
        // Binding port 0 lets the OS choose a free loopback port; the listener is stopped at once
        // so the child process can take that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port;
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        // ArgumentList passes each argument separately, so the DLL path needs no quoting; 1.1.0 is
        // the version the update test expects the server to report.
        foreach (string arg in new[] { dll, "--port", port.ToString(), "--current-version", "1.1.0" }) start.ArgumentList.Add(arg);
        process = Process.Start(start);
        // Output arrives on another thread, so every access to lines takes the lock; a null Data
        // marks the end of the stream and is skipped.
        process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.BeginOutputReadLine();
        // Blocks for up to 30 seconds until a line containing "listening" appears, so no test
        // sends a request before the server accepts one.
        Assert.True(SpinWait.SpinUntil(() => Lines().Any(l => l.Contains("listening")), 30000), "the server stand-in did not start");
    }

    public string Url { get; }

    public string[] Lines()
    {
        // Returns a copy, so callers can enumerate it while more output arrives.
        lock (lines) return lines.ToArray();
    }

    public void Dispose()
    {
        // The fixture is disposed after the class's last test, so the child process lives for the
        // whole class.
        process.Kill();
        process.Dispose();
    }
}

/// <summary>
/// IClassFixture shares one GameServer across every test in the class. Each instance points
/// GAME_SERVER_URL at it, and Dispose clears the variable again.
/// </summary>
public class ServerTests : IClassFixture<GameServer>, IDisposable
{
    private const string Menu = "Canvas/MainMenuCanvas/leftPanel/";
    private readonly GameServer server;
    private readonly int seen;

    public ServerTests(GameServer server)
    {
        this.server = server;
        // Lines before this count belong to earlier tests; Received skips them so each test
        // matches only its own requests.
        seen = server.Lines().Length;
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
    }

    public void Dispose() => Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);

    [Fact]
    public void FeedbackIsSentAndThanked()
    {
        Play.Start();
        SendFeedback();
        string request = Received("messageType=feedback");
        Assert.Contains("feedbackType=2 feedbackText=The trees are lovely feedbackEmail=player@mail.example feedbackSmiley=1 deviceId=" + StatsCollector.GetId(), request);
        // Each server line ends with the response status, here -> 200.
        Assert.EndsWith("-> 200", request);
        Until(() => Text(Menu + "feedbackHandler/responsePanel/responseTitle") == "Thank you!");
        Assert.Equal("Feedback sent.", Text(Menu + "feedbackHandler/responsePanel/responseText"));
        Assert.Null(GameObject.Find(Menu + "feedbackHandler/formPanel"));
    }

    [Fact]
    public void FeedbackWithoutServerShowsTheConnectionIssue()
    {
        // Cleared before the game starts, so the feedback request has no server to reach.
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
        Play.Start();
        SendFeedback();
        Until(() => Text(Menu + "feedbackHandler/responsePanel/responseText") == "Couldn't reach the server.");
        Assert.Equal("Retry", Text(Menu + "feedbackHandler/responsePanel/responseButton/Text"));
    }

    [Fact]
    public void UpdateCheckShowsTheNewerVersion()
    {
        Play.Start();
        Assert.EndsWith("-> 200", Received("GET /scripts/updateInfo.php"));
        // Text returns null until the update panel exists, so this loop waits for the panel to
        // appear.
        Until(() => Text(Menu + "updatePanel/currentVersionText") != null);
        Assert.Equal("Current version: 1.1.0", Text(Menu + "updatePanel/currentVersionText"));
        Assert.Equal("Your version: " + Application.version, Text(Menu + "updatePanel/playerVersionText"));
    }

    [Fact]
    public void NewsMessageShowsItsImage()
    {
        Play.Start();
        Received("GET /scripts/customMessageInfo.php");
        // The ?. keeps the check false while the panel is still missing; the image request is
        // looked up only once the texture is set.
        Until(() => GameObject.Find(Menu + "customMessagePanel/customMessageImage")?.GetComponent<RawImage>().texture != null);
        Assert.EndsWith("-> 200", Received("GET /images/news.png"));
        Assert.Equal(256, GameObject.Find(Menu + "customMessagePanel/customMessageImage").GetComponent<RawImage>().texture.width);
    }

    [Fact]
    public void GameTelemetryIsUploaded()
    {
        StartNewGame();
        // The game's ID links the uploaded stats request to this particular game.
        long gameId = Play.World<GameStatsCollector>().gameId;
        Play.Do("wait 11");
        string request = Received("game_id=" + gameId);
        Assert.Contains("messageType=ingameStats deviceId=" + StatsCollector.GetId(), request);
        Assert.Contains("events=[game_started, difficulty_exciting", request);
    }

    [Fact]
    public void PlayTimeIsSentEveryFiveMinutesAndTheCounterSaved()
    {
        Play.Start();
        Play.Do("wait 301");
        string request = Received("messageType=gameStats");
        Assert.Contains("deviceId=" + StatsCollector.GetId() + " gameVersion=" + Application.version, request);
        // Takes the number after "playSeconds=" up to the next space; the range 300 to 302 allows
        // for the 301-second wait and frame rounding.
        int seconds = int.Parse(request.Split("playSeconds=")[1].Split(' ')[0]);
        Assert.InRange(seconds, 300, 302);
        // A successful upload resets the counter, and the file keeps it for the next session.
        string file = Path.Combine(Application.persistentDataPath, "foundersfortune_stats");
        Until(() => File.Exists(file));
        // After the upload, the file holds the version line followed by a zeroed playSeconds
        // counter.
        Assert.Equal(new[] { Application.version, "{\"playSeconds\":0.0}" }, File.ReadAllLines(file));
    }

    [Fact]
    public void LoggedErrorIsReported()
    {
        Play.Start();
        Debug.LogError("Test error outside a game");
        // An error logged outside any game is reported with game_id 0.
        Assert.Contains("game_id=0 events=[error] -> 200", Received("/scripts/ingameStats.php"));
    }

    [Fact]
    public void LongPlayAsksToSupportDevelopment()
    {
        StartNewGame();
        // The player pauses and leaves the game open for three hours: only play time passes, in
        // coarse frames that still count as play (under 5 s).
        Play.Do("key Space");
        float step = Engine.step;
        // With 4-second frames, 10860 seconds (three hours plus 60) take 2715 frames; finally
        // restores the step even if the wait throws.
        Engine.step = 4f;
        try
        {
            Play.Do("wait 10860");
        }
        finally
        {
            Engine.step = step;
        }
        Until(() => Text("Canvas/messageBackground/MessagePanel/titleText") == "Thank you");
        Assert.Equal("You have played for 3 hours. Please support the game.", Text("Canvas/messageBackground/MessagePanel/descriptionText"));
    }

    private void SendFeedback()
    {
        Play.Do("click " + Menu + "feedbackButton",
            "click " + Menu + "feedbackHandler/formPanel/feedbackTypeGroup/button1",
            "set " + Menu + "feedbackHandler/formPanel/feedbackText The trees are lovely",
            "set " + Menu + "feedbackHandler/formPanel/emailAddress player@mail.example",
            "click " + Menu + "feedbackHandler/formPanel/greatButton");
    }

    /// <summary>
    /// Returns null when the object is missing, which callers use to wait for a panel.
    /// </summary>
    private static string Text(string path) => GameObject.Find(path)?.GetComponent<Text>().text;

    private static void StartNewGame()
    {
        Play.Start();
        Play.Do("click " + Menu + "newGameButton", "click Canvas/continueButton", "click Canvas/continueButton");
        // The switch to the game scene can take several frames, so it is polled.
        Until(() => Play.Scene == "scene");
        Play.Do("wait 1");
    }

    // Runs frames until the condition holds (network calls finish on background tasks).
    private static void Until(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            // The limit is 20 seconds of wall-clock time, not game time.
            Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out");
            Play.Do("frames 1");
            // The short sleep gives background network tasks time to finish between frames.
            Thread.Sleep(5);
        }
    }

    // The first request line of this test that contains part.
    private string Received(string part)
    {
        string line = null;
        // line is assigned inside the predicate, so the match found by the last successful check
        // is the one returned.
        Until(() => (line = server.Lines().Skip(seen).FirstOrDefault(l => l.Contains(part))) != null);
        return line;
    }
}
