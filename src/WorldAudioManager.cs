/*
 * Plays sound effects loaded from Resources and picks at random among variants of a name. The clip
 * table, the pending-sound set and the loaded flag are static and shared by all callers. Sounds
 * that are not ready yet wait in the pending set until a manager instance's Update plays them.
 * Init runs lazily from the play paths, so static calls work before any Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldAudioManager : MonoBehaviour
{
  /// <summary>
  /// Keyed by clip name up to its last underscore.
  /// </summary>
  static Dictionary<string, List<AudioClip>> audioClips = new Dictionary<string, List<AudioClip>>();
  static HashSet<SoundConfiguration> delayedSounds = new HashSet<SoundConfiguration>();

  static List<IAudioPlayer> registeredPlayers = new List<IAudioPlayer>();

  static bool initialized = false;

  private void Start()
  {
    Init();
  }

  private void Update()
  {
    HandleDelayedSounds(Time.deltaTime);
  }

  public static void Init()
  {
    // Init runs once; later calls return at once.
    if (initialized) return;
    foreach (AudioClip clip in Resources.LoadAll<AudioClip>("SFX/"))
    {
      string key = clip.name;
      if (key.Contains("_"))
      {
        // Strips the variant suffix, e.g. "door_1" and "door_2" both go under "door", while
        // "foot_step_3" goes under "foot_step".
        key = key.Substring(0, key.LastIndexOf('_'));
      }
      if (!audioClips.ContainsKey(key))
      {
        audioClips.Add(key, new List<AudioClip>());
      }

      audioClips[key].Add(clip);
    }

    initialized = true;
  }

  public static void PlaySoundSFX(AudioSource audioSource, string soundName, float volume = 0, float pitch = 0, float delay = 0)
  {
    PlaySoundSFX(new SoundConfiguration(audioSource, soundName, volume, pitch, delay));
  }

  public static void PlaySoundSFX(SoundConfiguration soundConfig)
  {
    if (soundConfig.ShouldPlayNow())
    {
      PlayRightNow(soundConfig);
    }
    else
    {
      delayedSounds.Add(soundConfig);
    }
  }

  public static void PlayRightNow(SoundConfiguration soundConfig)
  {
    Init();

    // The pitch is set on the source even when no clip is found.
    soundConfig.source.pitch = soundConfig.pitch;

    AudioClip audioClip = GetClip(soundConfig.soundName);

    if (audioClip == null) return;
    soundConfig.source.PlayOneShot(audioClip, soundConfig.volume);
  }

  public static AudioClip GetClip(string soundName)
  {
    if (!initialized)
    {
      Init();
    }

    if (!audioClips.ContainsKey(soundName))
    {
      Debug.LogWarning("Couldn't find sound to play: " + soundName);
      return null;
    }

    var list = audioClips[soundName];
    // The int overload of Random.Range excludes the upper bound, so any variant in the list can be
    // picked.
    var audioClip = list[Random.Range(0, list.Count)];
    return audioClip;
  }

  static void HandleDelayedSounds(float deltaTime)
  {
    // Sounds whose source was destroyed are removed first, so Update never runs on them.
    delayedSounds.RemoveWhere(x => x.source == null);
    foreach (var sound in delayedSounds)
    {
      sound.Update(deltaTime);
      if (sound.ShouldPlayNow())
      {
        PlayRightNow(sound);
      }
    }
    // Played sounds are removed after the loop, because removing from the HashSet while
    // enumerating it would throw.
    delayedSounds.RemoveWhere(x => x.ShouldPlayNow());
  }

  public static void RegisterAudioPlayer(IAudioPlayer audioPlayer)
  {
    // Assigns the first mixer group matching "SFX" in the mainAudioMixer resource.
    audioPlayer.SetAudioMixerGroup(Resources.Load<UnityEngine.Audio.AudioMixer>("mainAudioMixer").FindMatchingGroups("SFX")[0]);
  }
}
