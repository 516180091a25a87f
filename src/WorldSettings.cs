/*
 * Holds the chosen difficulty level, plus damage multipliers for the easy and hard levels.
 */
using System;

[Serializable]
public class WorldSettings
{
  [NonSerialized]
  public static WorldSettings createGameSettings;

  [NonSerialized]
  public const float damageMultiplayerDifficulty0 = 0.5f;
  [NonSerialized]
  public const float damageMultiplayerDifficulty2 = 1.5f;

  public int difficulty = 1; // 0 - easy, 1 - normal, 2 - hard
}
