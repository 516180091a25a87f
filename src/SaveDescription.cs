/*
 * Holds the version, time and mod set that describe a save, and formats them as a short label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SaveDescription
{
    public string version;
    public DateTime dateTime;
    public HashSet<string> mods;

    /// <summary>
    /// Stamps the running application version and the local time, with an empty mod set.
    /// </summary>
    public SaveDescription() {
        version = Application.version;
        dateTime = DateTime.Now;
        mods = new HashSet<string>();
    }

    public SaveDescription(string version, DateTime dateTime, HashSet<string> mods) {
        this.version = version;
        this.dateTime = dateTime;
        this.mods = mods;
    }

    public override string ToString() {
        return dateTime.ToShortDateString() + ", " + dateTime.ToShortTimeString() + "      (" + version + ")";
    }
}
