/*
 * Play-time total kept between runs; starts at 1, Reset zeroes it.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class Statistics {
    public double playSeconds = 1;

    public void Reset()
    {
        playSeconds = 0;
    }
}
