/*
 * Picks background music from the active scene, the world's time of day and season, and theme
 * requests, and plays it through one AudioSource that survives scene loads. Each frame Update
 * works out the wanted theme. A change of theme starts a fade-out, and a track that ends on its
 * own starts a silent gap. Once both are over, PlayTheme picks a clip and starts an asynchronous
 * Resources load, which Update finishes on a later frame. Other code adds and removes Fight or
 * Party requests through the static RequestTheme and UnrequestTheme, which need the Instance set
 * by Awake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using static SaveLoadHandler;

[RequireComponent(typeof(AudioSource))]
public class MusicManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. The static request methods dereference it, so they throw if no manager has
    /// woken yet.
    /// </summary>
    public static MusicManager Instance;

    private AudioSource audioSource;
    /// <summary>
    /// Unscaled time at which the last track ended on its own. Starting far in the past lets the
    /// first track play without waiting.
    /// </summary>
    private float silenceTime = -1000f;
    /// <summary>
    /// Length of the gap after a track ends: 90 seconds in game, and 5 after the main menu track or
    /// when the next theme is Fight or MainMenu.
    /// </summary>
    private float silenceDuration = 90f;
    private MusicTheme currentTheme = MusicTheme.None;
    [SerializeField]
    private string currentTrackName;
    /// <summary>
    /// Volume during a fade, read by UpdateVolume only while isFadingOut is set.
    /// </summary>
    private float fadeoutVolume = -1f;
    private bool isFadingOut = false;
    /// <summary>
    /// The same requester may appear here more than once, and UnrequestTheme removes all of its
    /// entries.
    /// </summary>
    private List<ThemeRequest> themeRequests = new List<ThemeRequest>();

    /// <summary>
    /// While true, Update only polls resourceRequest and does nothing else that frame.
    /// </summary>
    private bool isLoadingMusic = false;
    private ResourceRequest resourceRequest = null;

    private void Awake()
    {
        // A second manager destroys its own GameObject, so the music already playing is not
        // restarted.
        if(Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(this.gameObject);
        audioSource = GetComponent<AudioSource>();
    }

    private void Update() {
        if (isLoadingMusic) {
            // Once the load finishes, the clip plays at full volume unless a fade is in progress.
            if (resourceRequest.isDone) {
                AudioClip clip = resourceRequest.asset as AudioClip;
                audioSource.clip = clip;
                audioSource.Play();
                UpdateVolume();
                isLoadingMusic = false;
            }

            return;
        }

        MusicTheme nextTheme = GetMusicTheme();
        // Runs when the wanted theme changed or the track stopped. A stopped source counts as an
        // ended track only while the application has focus.
        if(ShouldSwitchMusic(currentTheme, nextTheme) || (!audioSource.isPlaying && Application.isFocused)) {
            if(currentTheme != MusicTheme.None && !isFadingOut) {
                // The track ended on its own, so the silent gap starts and the theme is cleared so
                // later frames pass through the gap check. Example: a day track ends at t=100, so
                // nothing new plays before t=190.
                if (!audioSource.isPlaying) {
                    silenceTime = Time.unscaledTime;
                    if (currentTheme == MusicTheme.MainMenu) {
                        silenceDuration = 5;
                    } else {
                        silenceDuration = 90;
                    }
                    currentTheme = MusicTheme.None;
                    return;
                }
                // The theme changed while a track was playing, so a fade starts from full volume
                // and later frames lower it.
                fadeoutVolume = 1;
                isFadingOut = true;
                return;
            }
            // Overrides the gap just set, so a fight, or a return to the menu, starts within 5
            // seconds.
            if(nextTheme == MusicTheme.Fight || nextTheme == MusicTheme.MainMenu) {
                silenceDuration = 5;
            }
            if (Time.unscaledTime - silenceTime < silenceDuration) {
                return;
            }
            if (isFadingOut) {
                // The fade lasts 4 seconds, or 1 second when switching to Fight. At 0.25 per
                // second and 60 frames per second, volume drops about 0.004 per frame.
                float fadeoutSpeed = 1f / 4;
                if (nextTheme == MusicTheme.Fight) {
                    fadeoutSpeed = 1;
                }
                fadeoutVolume -= Time.unscaledDeltaTime * fadeoutSpeed;
                if(fadeoutVolume < 0) {
                    // The fade is done, so control falls through and starts the new theme in this
                    // same frame.
                    isFadingOut = false;
                } else {
                    UpdateVolume();
                    return;
                }
            }

            currentTheme = nextTheme;
            PlayTheme(currentTheme);
        } else if (isFadingOut) {
            isFadingOut = false;
            UpdateVolume();
        }
    }

    /// <summary>
    /// Priority is a Fight request, then a Party request, then night, then the season by day. The
    /// game scene without a WorldScripts object gets DefaultIngame, and any scene other than the
    /// game or the loading screen gets MainMenu.
    /// </summary>
    private MusicTheme GetMusicTheme() {
        if(SceneManager.GetActiveScene().name == "scene") {
            if(GameObject.FindWithTag("WorldScripts") != null) {
                bool fight = themeRequests.Any(req => req.theme == MusicTheme.Fight);
                bool party = themeRequests.Any(req => req.theme == MusicTheme.Party);

                if (fight) {
                    return MusicTheme.Fight;
                }

                if (party) {
                    return MusicTheme.Party;
                }

                if (DayTimeController.IsDay()) {
                    switch (SeasonManager.GetCurrentSeason()) {
                        case Season.Spring:
                        case Season.Summer: return MusicTheme.DefaultIngame;
                        case Season.Fall: return MusicTheme.Fall;
                        case Season.Winter: return MusicTheme.Winter;
                        default: return MusicTheme.DefaultIngame;
                    }
                } else {
                    return MusicTheme.Night;
                }
            } else {
                return MusicTheme.DefaultIngame;
            }
        } else if (SceneManager.GetActiveScene().name == "loadingScreen") {
            return MusicTheme.Loading;
        }

        return MusicTheme.MainMenu;
    }

    /// <summary>
    /// Loading never triggers a switch, so the previous track keeps playing through the loading
    /// screen.
    /// </summary>
    private bool ShouldSwitchMusic(MusicTheme currentTheme, MusicTheme nextTheme) {
        if (currentTheme == nextTheme) {
            return false;
        }

        if (nextTheme == MusicTheme.Loading) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only starts the load. Update assigns and plays the clip once resourceRequest is done.
    /// </summary>
    private void PlayTheme(MusicTheme theme) {
        if(theme == MusicTheme.None) {
            audioSource.Stop();
            return;
        }

        List<string> clips = GetClipsForTheme(theme);

        string clip = Helper.GetRandom(GetClipsForTheme(theme));
        
        currentTrackName = clip;

        resourceRequest = Resources.LoadAsync<AudioClip>("music/" + clip);
        isLoadingMusic = true;
    }

    /// <summary>
    /// Paths are relative to Resources/music, matching the prefix used by PlayTheme and GetClip.
    /// Loading shares the main menu track, and values not listed throw.
    /// </summary>
    private List<string> GetClipsForTheme(MusicTheme theme) {
        switch (theme) {
            case MusicTheme.None: return new List<string>();
            case MusicTheme.MainMenu:
            case MusicTheme.Loading:
                return new List<string>() { "mainMenu/Fantasy Title" };
            case MusicTheme.DefaultIngame: return new List<string>() {
                "default/Awkard LOOP LONG",
                "default/Harp and Pizz LOOP",
                "default/Pizz Menu LOOP",
                "default/Calm Ambient",
                "default/Lighthearted LOOP LONG",
                "default/Pretty Cave",
                "default/Calm Bright LOOP",
                "default/Meadow",
                "default/Village",
                "default/Eastern",
                "default/Medieval Market LOOP",
                "default/Grand Fantasy City",
                "default/Open Exploring"
            };
            case MusicTheme.Night: return new List<string>() {
                "night/Loneliness",
                "night/Melancholy Ambience",
                "night/Very Sparse Piano",
                "night/Lonely House",
                "night/Pretty Dungeon LOOP",
                "night/Western INSIDE LOOP"
            };
            case MusicTheme.Fall: return new List<string>() {
                "fall/Solemn City LOOP",
                "fall/Sophisticated City",
                "fall/Upbeat City"
            };
            case MusicTheme.Winter: return new List<string>() {
                "winter/Barren Settlement",
                "winter/Frozen Landscape",
                "winter/Nordic Landscape AMBIENT EDIT"
            };
            case MusicTheme.Fight: return new List<string>() {
                "fight/Bandits LOOP PERCUSSION ONLY",
                "fight/Barren Combat",
                "fight/Close Combat LOOP",
                "fight/Combat LOOP",
                "fight/Combat Percussion LOOP",
                "fight/Danger"
            };
            case MusicTheme.Party: return new List<string>() {
                "party/JasonsParty"
            };
        }

        throw new Exception("Invalid music theme: " + theme.ToString());
    }

    public void UpdateVolume() {
        audioSource.volume = isFadingOut ? fadeoutVolume : 1f;
    }

    /// <summary>
    /// Squares the music setting, so 0.5 gives 0.25.
    /// </summary>
    public static float GetMusicFactor() {
        return SettingsHandler.GetCurrentSettings().musicVolume * SettingsHandler.GetCurrentSettings().musicVolume;
    }

    private AudioClip GetClip(string name) {
        return Resources.Load<AudioClip>("music/" + name);
    }
    
    public static void RequestTheme(object requester, MusicTheme theme) {
        // Drops entries whose requester is null before anything else, even when this call adds
        // nothing.
        Instance.themeRequests.RemoveAll(req => req.requester == null);
        if(requester == null) {
            return;
        }
        Instance.themeRequests.Add(new ThemeRequest(requester, theme));
    }
    public static void UnrequestTheme(object requester) {
        // Compares as object references and removes every request from this requester, whatever
        // its theme.
        Instance.themeRequests.RemoveAll(req => req.requester == requester);
    }

    public enum MusicTheme
    {
        None,
        MainMenu,
        Loading,
        DefaultIngame,
        Night,
        Fall,
        Winter,
        Fight,
        Party
    }

    public class ThemeRequest
    {
        public object requester;
        public MusicTheme theme;

        public ThemeRequest(object requester, MusicTheme theme) {
            this.requester = requester;
            this.theme = theme;
        }
    }
}
