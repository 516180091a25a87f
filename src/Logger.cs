/*
 * Keeps recent debug messages in memory, in one general list and in lists per id, and only while
 * in-game debugging is enabled. Before appending a timestamped entry, each Log call prunes
 * messages older than five minutes, at most once every five seconds. GetMessages reads the list
 * for one id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public struct LogMessage
{
    public string msg;
    public DateTime time;

    public LogMessage(string msg)
    {
        this.msg = msg;
        this.time = DateTime.Now;
    }
}

public class Logger
{
    static List<LogMessage> generalMessages = new List<LogMessage>();
    static Dictionary<long, List<LogMessage>> objectMessages = new Dictionary<long, List<LogMessage>>();

    public static void Log(string msg)
    {
        if (!IngameDebugger.IsDebuggingEnabled()) return;

        Cleanup();

        generalMessages.Add(new LogMessage(msg));
    }

    public static void Log(long id, string msg)
    {
        if (!IngameDebugger.IsDebuggingEnabled()) return;

        Cleanup();

        if (!objectMessages.ContainsKey(id))
        {
            objectMessages[id] = new List<LogMessage>();
        }

        objectMessages[id].Add(new LogMessage(msg));
    }

    static DateTime lastCleanup = DateTime.Now;
    static void Cleanup()
    {
        if (DateTime.Now - lastCleanup > TimeSpan.FromSeconds(5))
        {
            lastCleanup = DateTime.Now;
            DateTime fiveMinutesAgo = DateTime.Now - TimeSpan.FromSeconds(5 * 60);
            generalMessages = generalMessages.Where(x => x.time > fiveMinutesAgo).ToList();

            // Keys are copied first because reassigning entries while enumerating Keys would
            // throw; lists that become empty stay in the dictionary.
            foreach (long key in objectMessages.Keys.ToList())
            {
                objectMessages[key] = objectMessages[key].Where(x => x.time > fiveMinutesAgo).ToList();
            }
        }
    }

    public static List<LogMessage> GetMessages(long id)
    {
        if (objectMessages.ContainsKey(id))
        {
            // Returns the stored list itself, not a copy; an unknown id gets a new empty list on
            // each call.
            return objectMessages[id];
        }

        return new List<LogMessage>();
    }

    public static List<HumanAI> watchedHumans = new List<HumanAI> { };
}
