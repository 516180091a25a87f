/*
 * Drives a tutorial arrow that points at the next thing the player must click or reach. Each frame
 * it takes the first shown notification asking for a bonfire or reporting unmet expectations, then
 * walks a decision tree over panels, furniture and the active human to pick one Highlightable. The
 * arrow jumps to its first target and eases towards later ones. Sleeping-spot state spans frames:
 * the expectations panel's event turns the bed flow on, bedToConfigure caches the chosen bed, and
 * both reset when no relevant message is shown.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HighlightManager : MonoBehaviour
{
    private Highlightable currentHighlight;

    public ObjectTrackingHighlightable objectTrackingHighlightable;
    public GameObject highlightArrow;
    public Highlightable furnitureMenuButton;
    public BuildSelectPanel buildSelectPanel;
    public TeamPanel teamPanel;
    public ToggleButton happinessPanelButton;
    public ExpectationsPanel expectationsPanel;
    public InteractionPanel interactionPanel;

    private Vector3 oldPosition;
    private Quaternion oldRotation;
    private Vector3 oldScale;
    private Vector2 oldSize;
    private float switchTime;

    private bool playerWantsToSetSleepingSpot = false;
    private Furniture bedToConfigure;

    // Start is called before the first frame update
    void Start()
    {
        // Alpha never reaches 2, so the arrow image never passes the alpha hit test and clicks go
        // through to the UI beneath it.
        highlightArrow.transform.GetChild(0).GetComponent<Image>().alphaHitTestMinimumThreshold = 2;

        expectationsPanel.playerWantsToSetSleepingSpotEvent.AddListener(PlayerWantsToSetSleepingSpot);
    }

    /// <summary>
    /// Called whenever no relevant message is shown, so a later message restarts the bed flow from
    /// scratch.
    /// </summary>
    private void ResetVariables()
    {
        bedToConfigure = null;
        playerWantsToSetSleepingSpot = false;
    }

    // Update is called once per frame
    void Update() {
        NotificationItem relevantMessage = GetRelevantMessage();
        if (relevantMessage == null) { // no tutorial message currently
            highlightArrow.SetActive(false);
            ResetVariables();
        } else {
            Highlightable nextHighlight = null;
            switch (relevantMessage.message) {
                // If the build menu is closed, point at its button; once open, point at the
                // bonfire icon if the current section shows it, otherwise at the section toggle
                // that holds it.
                case NotificationMessage.NeedToBuildBonfire:
                    if (furnitureMenuButton.GetComponent<ToggleButton>().isPressed) {
                        GridIcon buttonToHighlight = buildSelectPanel.GetIconInCurrentSection("bonfire");
                        if (buttonToHighlight != null) {
                            nextHighlight = buttonToHighlight.GetComponent<Highlightable>();
                        } else {
                            nextHighlight = buildSelectPanel.GetToggleButtonOfFurniture("bonfire").GetComponent<Highlightable>();
                        }
                    } else {
                        nextHighlight = furnitureMenuButton;
                    }
                    break;
                case NotificationMessage.UnfulfilledExpectations:
                    HumanAI relevantHuman = relevantMessage.subject as HumanAI;

                    // A human ready for immigrants gets no highlight at all for this message.
                    if (relevantHuman.expectations.IsReadyForImmigrants(relevantHuman)) { // because message was from home expectation; this stuff can wait a bit
                        relevantHuman = null; // or don't give the mans a room
                    }

                    if (relevantHuman != null) {
                        if (playerWantsToSetSleepingSpot) {
                            // Picks a new bed when none is cached, the cached one is no longer
                            // valid, or someone has since taken ownership of it.
                            if (bedToConfigure == null || !bedToConfigure.IsValid() || bedToConfigure.GetModule<OwnershipModule>().owner != null) {
                                bedToConfigure = null;

                                var nearestUnownedBeds = FurnitureFactory.GetModules<OwnershipModule>()
                                    .Where(x => x.GetOwnershipCategory() == OwnershipCategory.Bed && x.parent.faction == relevantHuman.faction && x.owner == null);
                                if (nearestUnownedBeds.Count() > 0) {
                                    // Nearest by squared distance; 40 * 40 = 1600 drops beds
                                    // farther than 40 units, so a bed 30 units away (900) is kept
                                    // and one 50 away (2500) is not.
                                    bedToConfigure = nearestUnownedBeds.MinBy(x => Vector3.SqrMagnitude(x.parent.GetPosition() - relevantHuman.GetPosition())).parent;
                                    if (Vector3.SqrMagnitude(bedToConfigure.GetPosition() - relevantHuman.GetPosition()) > 40 * 40) {
                                        bedToConfigure = null;
                                    }
                                }
                            }

                            if (bedToConfigure == null) { // need to build new bed
                                // Takes the first placed but unbuilt bed of the same faction
                                // within 40 units, not the nearest one.
                                Furniture unfinishedBed = FurnitureFactory.GetConstructableFurniture().FirstOrDefault(x => x.GetModule<OwnershipModule>() != null && x.GetModule<OwnershipModule>().GetOwnershipCategory() == OwnershipCategory.Bed
                                    && x.faction == relevantHuman.faction
                                    && x.IsPlaced() && !x.IsBuilt() && Vector3.SqrMagnitude(x.GetPosition() - relevantHuman.GetPosition()) < 40 * 40);
                                if (unfinishedBed == null) { // need to build complete bed
                                    // Same menu walk as for the bonfire, aimed at the sleeping
                                    // bag.
                                    if (furnitureMenuButton.GetComponent<ToggleButton>().isPressed) {
                                        GridIcon buttonToHighlight = buildSelectPanel.GetIconInCurrentSection("sleepingBag");
                                        if (buttonToHighlight != null) {
                                            nextHighlight = buttonToHighlight.GetComponent<Highlightable>();
                                        } else {
                                            nextHighlight = buildSelectPanel.GetToggleButtonOfFurniture("sleepingBag").GetComponent<Highlightable>();
                                        }
                                    } else {
                                        nextHighlight = furnitureMenuButton;
                                    }
                                } else { // need to finish constructing this bed
                                    // No UI element exists for a world object, so the tracking
                                    // highlightable follows the unfinished bed.
                                    objectTrackingHighlightable.SetTrackObject(unfinishedBed);
                                    nextHighlight = objectTrackingHighlightable;
                                }
                            } else { // bed already exists, take it!
                                if (base.GetComponent<HumanManager>().GetActiveHuman() == relevantHuman) {
                                    // Taking ownership needs the interaction panel open on this
                                    // exact bed; otherwise the arrow leads the player to the bed.
                                    if (interactionPanel.IsOpen() && interactionPanel.currentInteractable == bedToConfigure.GetInteractable()) { // need to take ownership
                                        GameObject interactionOption = interactionPanel.GetInteractionOptionGameObject(Interaction.TakeOwnership);
                                        if (interactionOption == null) {
                                            string options = "";
                                            // Lists the options found, with a trailing comma, so
                                            // the exception shows what the bed offers instead.
                                            foreach (string s in interactionPanel.GetInteractionOptions().Select(x => x.ToString())) {
                                                options += s + ", ";
                                            }
                                            throw new Exception("OwnershipModules need to have a takeOwnership option for the tutorial. Available options instead: " + options);
                                        }
                                        nextHighlight = interactionOption.GetComponent<Highlightable>();
                                    } else { // need to go to bed
                                        objectTrackingHighlightable.SetTrackObject(bedToConfigure);
                                        nextHighlight = objectTrackingHighlightable;
                                    }
                                } else { // need to change human control
                                    // If the human has no portrait panel, nextHighlight stays null
                                    // and the arrow hides.
                                    PortraitPanel humanPortraitPanel = teamPanel.GetHumanPortraitPanel(relevantHuman);
                                    if (humanPortraitPanel != null) {
                                        nextHighlight = humanPortraitPanel.GetComponent<Highlightable>();
                                    }
                                }
                            }
                        } else {
                            if (base.GetComponent<HumanManager>().GetActiveHuman() == relevantHuman) { // only next if other is closed, otherwise we can't read the tutorial instructions
                                if (happinessPanelButton.isPressed) {
                                    ExpectationIcon unsatisfiedExpectationIcon = expectationsPanel.GetUnsatisfiedExpectationIcon(relevantHuman);
                                    if (unsatisfiedExpectationIcon != null) {
                                        nextHighlight = unsatisfiedExpectationIcon.GetComponent<Highlightable>();
                                        // Highlighting the home icon clears the flag, so the bed
                                        // steps start only once expectationsPanel's event sets it
                                        // again.
                                        if (unsatisfiedExpectationIcon.expectationType == typeof(HomeExpectation)) {
                                            playerWantsToSetSleepingSpot = false;
                                        }
                                    }
                                } else {
                                    nextHighlight = happinessPanelButton.GetComponent<Highlightable>();
                                }
                            } else { // need to change human control
                                PortraitPanel humanPortraitPanel = teamPanel.GetHumanPortraitPanel(relevantHuman);
                                if (humanPortraitPanel != null) {
                                    nextHighlight = humanPortraitPanel.GetComponent<Highlightable>();
                                }
                            }
                        }
                    }
                    break;
            }

            // currentHighlight keeps its old value here, so its CustomUpdate still runs below.
            if (nextHighlight == null) {
                highlightArrow.SetActive(false);
            } else {
                GameObject highlightGameObject = nextHighlight.hightlightGameObject;

                // A hidden arrow jumps straight to the target's position and rotation without
                // animating; its scale and size keep their previous values.
                if (!highlightArrow.activeInHierarchy) {
                    highlightArrow.transform.position = highlightGameObject.transform.position;
                    highlightArrow.transform.rotation = highlightGameObject.transform.rotation;
                } else {
                    // A new target captures the arrow's current pose and the time, which become
                    // the start of the ease.
                    if (currentHighlight != nextHighlight) { // new arrow: save old params
                        oldPosition = highlightArrow.transform.position;
                        oldRotation = highlightArrow.transform.rotation;
                        oldScale = highlightArrow.transform.localScale;
                        oldSize = highlightArrow.GetComponent<RectTransform>().rect.size;
                        switchTime = Time.unscaledTime;
                    }

                    // Ease-out: t = min(1, elapsed × 1.3), then 1 - (1 - t)². After 0.5 s, t =
                    // 0.65 and the arrow is 87.75 % of the way; it arrives after about 0.77 s.
                    // Unscaled time keeps this moving while the game is paused or slowed.
                    float timeRatio = (Time.unscaledTime - switchTime) * 1.3f;
                    timeRatio = Mathf.Min(1, timeRatio);
                    timeRatio = 1 - (1 - timeRatio) * (1 - timeRatio);
                    highlightArrow.transform.position = Vector3.Lerp(oldPosition, highlightGameObject.transform.position, timeRatio);
                    highlightArrow.transform.rotation = Quaternion.Lerp(oldRotation, highlightGameObject.transform.rotation, timeRatio);
                    highlightArrow.transform.localScale = Vector3.Lerp(oldScale, highlightGameObject.transform.localScale, timeRatio);
                    // Width and height are set separately from the lerped rect sizes, so the
                    // target must carry a RectTransform.
                    highlightArrow.transform.GetChild(0).GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Vector2.Lerp(oldSize, highlightGameObject.GetComponent<RectTransform>().rect.size, timeRatio).x);
                    highlightArrow.transform.GetChild(0).GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Vector2.Lerp(oldSize, highlightGameObject.GetComponent<RectTransform>().rect.size, timeRatio).y);
                }

                highlightArrow.SetActive(true);
                currentHighlight = nextHighlight;
            }
        }

        // Runs every frame, even while the arrow is hidden, for the last target shown.
        if (currentHighlight != null) {
            currentHighlight.CustomUpdate();
        }
    }

    /// <summary>
    /// only returns tutorial messages that force the player to do something (that we want to emphasize)
    /// </summary>
    private NotificationItem GetRelevantMessage() {
        foreach(NotificationItem item in NotificationPanel.GetShownItems()) {
            if (item.message == NotificationMessage.NeedToBuildBonfire || item.message == NotificationMessage.UnfulfilledExpectations) {
                return item;
            }
        }
        return null;
    }

    private void PlayerWantsToSetSleepingSpot() {
        playerWantsToSetSleepingSpot = true;
    }
}
