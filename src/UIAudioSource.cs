/*
 * Plays interface sounds through one AudioSource, reached through a static instance set in Start.
 * Callers pass a UISound, which is mapped to an assigned clip and volume, and each sound is
 * throttled so it plays at most once every five frames. The AudioClip overload plays any clip
 * directly and expects Start to have run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class UIAudioSource : MonoBehaviour
{
    /// <summary>
    /// Set in Start; until then, PlayAudioClip(UISound) does nothing.
    /// </summary>
    static UIAudioSource Instance;

    AudioSource source;
    public AudioClip buttonDownClip;
    public AudioClip buttonUpClip;
    public AudioClip takeFurnitureClip;
    public AudioClip placeFurnitureClip;
    public AudioClip errorClip;
    public AudioClip constructionStartClip;
    public AudioClip constructionStepClip;
    public AudioClip constructionDoneClip;
    public AudioClip showInteractionsClip;
    public AudioClip hoverOverInteractionClip;
    public AudioClip clickOnInteractionClip;
    public AudioClip hideInteractionsClip;
    public AudioClip rotateFurnitureClip;
    public AudioClip colonyLevelUpClip;
    public AudioClip migrantsArrivedClip;
    public AudioClip screenshotClip;
    public AudioClip fightingClip;
    public AudioClip deathClip;
    public AudioClip goblinsAttackingClip;
    public AudioClip gameOverClip;
    public AudioClip newColonistClip;
    public AudioClip notificationGenericClip;
    public AudioClip notificationNegativeClip;
    public AudioClip promotionClip;
    public AudioClip technologyUnlockedClip;
    public AudioClip gameSavedClip;
    public AudioClip wishFulfilledClip;
    /// <summary>
    /// HumanSelect picks one of these at random.
    /// </summary>
    public AudioClip[] humanSelectClips;

    void Start()
    {
        Instance = this;
        source = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Frame on which each UISound was last requested, used for throttling.
    /// </summary>
    private Dictionary<UISound, int> lastPlayFrame = new Dictionary<UISound, int>();

    public static void PlayAudioClip(AudioClip clip, float volume = 1f)
    {
        // Null clips are skipped, so an unassigned clip field just plays nothing.
        if(Instance.source != null && clip != null)
        {
            Instance.source.PlayOneShot(clip, volume);
        }
    }

    public static void PlayAudioClip(UISound uiSound)
    {
        if(Instance != null)
        {
            Instance.PlayAudioClipImpl(uiSound);
        }
    }

    private void PlayAudioClipImpl(UISound uiSound)
    {
        // Skips the sound when it was last played less than five frames ago: after a play at frame
        // 100, a request at 104 is dropped because 100 > 99, while one at 105 plays.
        if (lastPlayFrame.ContainsKey(uiSound) && lastPlayFrame[uiSound] > Time.frameCount - 5)
        {
            return;
        }
        switch (uiSound)
        {
            case UISound.ButtonDown:
                PlayAudioClip(buttonDownClip);
                break;
            case UISound.ButtonUp:
                PlayAudioClip(buttonUpClip);
                break;
            case UISound.HumanSelect:
                // With no clips, this returns before recording the frame, so an empty array is
                // never throttled.
                if (humanSelectClips.Length == 0)
                {
                    return;
                }
                // Random.Range with int arguments excludes the upper bound, so any index from 0 to
                // Length - 1 can be picked.
                PlayAudioClip(humanSelectClips[UnityEngine.Random.Range(0, humanSelectClips.Length)]);
                break;
            case UISound.TakeFurniture:
                PlayAudioClip(takeFurnitureClip);
                break;
            case UISound.PlaceFurniture:
                PlayAudioClip(placeFurnitureClip);
                break;
            case UISound.Error:
                PlayAudioClip(errorClip);
                break;
            case UISound.ConstructionStart:
                PlayAudioClip(constructionStartClip);
                break;
            case UISound.ConstructionStep:
                PlayAudioClip(constructionStepClip);
                break;
            case UISound.ConstructionDone:
                PlayAudioClip(constructionDoneClip);
                break;
            case UISound.ShowInteractions:
                PlayAudioClip(showInteractionsClip);
                break;
            case UISound.HoverOverInteraction:
                PlayAudioClip(hoverOverInteractionClip);
                break;
            case UISound.ClickOnInteraction:
                PlayAudioClip(clickOnInteractionClip);
                break;
            case UISound.HideInteractions:
                PlayAudioClip(hideInteractionsClip);
                break;
            case UISound.RotateFurniture:
                PlayAudioClip(rotateFurnitureClip);
                break;
            case UISound.MigrantsArrived:
                PlayAudioClip(migrantsArrivedClip);
                break;
            case UISound.Screenshot:
                PlayAudioClip(screenshotClip);
                break;
            case UISound.Fighting:
                // Several event sounds play below full volume, ranging from 0.6 down to 0.15.
                PlayAudioClip(fightingClip, 0.6f);
                break;
            case UISound.Death:
                PlayAudioClip(deathClip, 0.6f);
                break;
            case UISound.GoblinsAttacking:
                PlayAudioClip(goblinsAttackingClip, 0.6f);
                break;
            case UISound.GameOver:
                PlayAudioClip(gameOverClip);
                break;
            case UISound.NewColonist:
                PlayAudioClip(newColonistClip, 0.6f);
                break;
            case UISound.NotificationGeneric:
                PlayAudioClip(notificationGenericClip, 0.4f);
                break;
            case UISound.NotificationNegative:
                PlayAudioClip(notificationNegativeClip, 0.45f);
                break;
            case UISound.Promotion:
                PlayAudioClip(promotionClip, 0.6f);
                break;
            case UISound.TechnologyUnlocked:
                PlayAudioClip(technologyUnlockedClip, 0.15f);
                break;
            case UISound.GameSaved:
                PlayAudioClip(gameSavedClip, 0.3f);
                break;
            case UISound.WishFulfilled:
                PlayAudioClip(wishFulfilledClip, 0.3f);
                break;
            // Unmapped values play nothing but still record their frame.
            default:
                break;
        }
        // Recorded even when the clip was null, so an unassigned sound is throttled too.
        lastPlayFrame[uiSound] = Time.frameCount;
    }
}
