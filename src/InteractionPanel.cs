/*
 * Builds and runs a radial menu of commands for an interactable object that a group of humans was
 * ordered to act on. ShowInteractionsFor collects the interactions the humans offer and spawns one
 * labelled UI panel per distinct interaction around the clicked point. It keeps the humans, the
 * target and the world position as the ring's state, and a non-null current interactable means the
 * ring is open. While the ring is open, Update keeps it pinned to the screen point of that world
 * position. CheckMouseHitResults takes raycast results: hovering recolours options and shows
 * restriction reasons, and a click issues the chosen order and closes the ring through
 * HideInteractions, which destroys the panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InteractionPanel : MonoBehaviour
{
    public Camera cam;
    public Font textFont;
    public Sprite glowSprite, arrowSprite;
    public TutorialManager tutorialManager;
    /// <summary>
    /// Null whenever the ring is closed; IsOpen reads a non-null value as the ring being open.
    /// </summary>
    public Interactable currentInteractable
    {
        get;
        private set;
    }
    /// <summary>
    /// World-space point the ring is anchored to, converted to screen space every frame while open.
    /// </summary>
    Vector3 clickPosition = Vector3.zero;

    List<HumanAI> humansToInteract; // Humans that were commanded to interact with the current interactable

    /// <summary>
    /// One entry per panel on screen, in ring order; HideInteractions empties it.
    /// </summary>
    List<InteractionOption> interactionOptions = new List<InteractionOption>();
    /// <summary>
    /// Panel hovered at the previous CheckMouseHitResults call, compared with the new one so the
    /// hover sound plays only when the pointer moves onto a different panel.
    /// </summary>
    GameObject lastSelectedPanelObject; // (Optimization variable)

    void Start()
    {
        // Hidden until ShowInteractionsFor activates it.
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (IsOpen())
            UpdatePosition();
    }

    public bool IsOpen()
    {
        return currentInteractable != null;
    }

    public GameObject GetInteractionOptionGameObject(Interaction interaction)
    {
        // Returns the panel of the first option whose interaction matches.
        return interactionOptions.FirstOrDefault(x => x.interactionRestricted.interaction == interaction).panelObject;
    }

    public IEnumerable<Interaction> GetInteractionOptions()
    {
        return interactionOptions.Select(x => x.interactionRestricted.interaction);
    }

    public void UpdatePosition()
    {
        // Re-projecting every frame keeps the ring over the same world point when the camera
        // moves.
        Vector3 panelPos = cam.WorldToScreenPoint(clickPosition);
        transform.position = panelPos;
    }

    /// <summary>
    /// Returns false and leaves nothing open when no human is controllable or nothing is offered,
    /// though any previous ring has already been closed by then.
    /// </summary>
    public bool ShowInteractionsFor(List<HumanAI> humansToInteract, Interactable currentInteractable, Vector3 clickPosition)
    {
        // A ring still open is torn down silently before the new one is built.
        if (this.currentInteractable != null)
            HideInteractions(false, false);

        // All is true for an empty list, so an empty group also returns false here.
        if (humansToInteract.All(x => !x.IsControllable()))
            return false;

        // Merges every human's offered interactions and keeps the first entry of each interaction,
        // so its restrictions come from the first human listing it. For example, two humans both
        // offering Fight yield one Fight option.
        var interactionOptions = humansToInteract.SelectMany(x => currentInteractable.GetInteractions(x, false)).GroupBy(x => x.interaction).Select(group => group.First()).ToList();

        if (interactionOptions.Count == 0)
            return false;

        // The tutorial is notified only once at least one option will be shown.
        tutorialManager.HasRightClickCommanded();
        this.humansToInteract = humansToInteract;
        this.currentInteractable = currentInteractable;
        this.clickPosition = clickPosition;

        gameObject.SetActive(true);

        int i = 0;
        foreach (InteractionRestricted interactionRestricted in interactionOptions)
        {
            // An option is greyed only when every commanded human is restricted from it.
            bool isInteractionPossible = humansToInteract.Any(x => !interactionRestricted.IsRestricted(currentInteractable, x, false));

            // Even spacing i/count is warped by asin within each half, so options crowd toward the
            // quarter marks. With 6 options, i=1 gives 1/6, doubled to 0.333, then
            // asin(-0.333)/π+0.5 ≈ 0.392, halved to about 0.196; the six land at 0, 0.196, 0.304,
            // 0.5, 0.696 and 0.804. With 4 options the warp leaves 0, 0.25, 0.5 and 0.75
            // unchanged.
            float startProg = ((float)i) / interactionOptions.Count;

            if (startProg < 0.5f)
            {
                startProg *= 2f;
                startProg = Mathf.Asin(startProg * 2f - 1) / Mathf.PI + 0.5f;
                startProg /= 2;
            }
            else
            {
                startProg -= 0.5f;
                startProg *= 2f;
                startProg = Mathf.Asin(startProg * 2f - 1) / Mathf.PI + 0.5f;
                startProg /= 2;
                startProg += 0.5f;
            }

            GameObject panelObject = new GameObject();
            panelObject.transform.SetParent(transform, false);
            Image glowImage = panelObject.AddComponent<Image>();
            glowImage.sprite = glowSprite;
            if (isInteractionPossible)
                glowImage.color = new Color(0, 0, 0, 1);
            else
                glowImage.color = new Color(0.5f, 0.5f, 0.5f, 1);

            // 6.283 approximates 2π. The pivot sits on the side facing the ring centre so the
            // label grows outward: at progress 0 the pivot is bottom-centre (0.5, 0), and at 0.25
            // it is the left edge (0, 0.5).
            glowImage.rectTransform.pivot = new Vector2(0.5f - 0.5f * Mathf.Sin(6.283f * startProg), 0.5f - 0.5f * Mathf.Cos(6.283f * startProg));
            // Rotating (0, 80) clockwise by the progress places the panel on an 80-unit circle,
            // with progress 0 straight up and 0.25 to the right.
            panelObject.transform.localPosition = Quaternion.Euler(0, 0, -360f * startProg) * new Vector3(0, 80, 0);
            panelObject.AddComponent<HorizontalLayoutGroup>();
            // Padding of 65 on each side, with a preferred-size fitter, sizes the panel width to
            // its label, while the height is fixed at 60.
            panelObject.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(65, 65, 0, 0);
            panelObject.AddComponent<ContentSizeFitter>();
            panelObject.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            panelObject.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            panelObject.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60);

            GameObject arrowObject = new GameObject();
            arrowObject.transform.SetParent(panelObject.transform, false);
            arrowObject.transform.localPosition = new Vector3(0, -40, 0);
            arrowObject.transform.rotation = Quaternion.Euler(0, 0, 270);
            Image arrowImage = arrowObject.AddComponent<Image>();
            arrowImage.sprite = arrowSprite;
            arrowObject.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 50);
            arrowObject.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 50);

            // The arrow is handed to Highlightable as its highlight object.
            panelObject.AddComponent<Highlightable>().hightlightGameObject = arrowObject;

            GameObject textObject = new GameObject();
            textObject.transform.SetParent(panelObject.transform, false);
            textObject.transform.localPosition = new Vector3(0, 0, 0);
            Text text = textObject.AddComponent<Text>();
            text.fontSize = 20;
            text.font = textFont;
            text.text = currentInteractable.GetInteractionName(interactionRestricted.interaction);
            if (isInteractionPossible)
                text.color = new Color(1, 1, 1, 1);
            else
                text.color = new Color(1, 1, 1, 0.5f);

            textObject.AddComponent<ContentSizeFitter>();
            textObject.GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            textObject.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // Both the panel and its label are recorded so CheckMouseHitResults can recolour and
            // retitle them and HideInteractions can destroy them.
            this.interactionOptions.Add(new InteractionOption(interactionRestricted, panelObject, textObject));

            i += 1;
        }

        UpdatePosition();
        UIAudioSource.PlayAudioClip(UISound.ShowInteractions);

        return true;
    }

    public void HideInteractions(bool didSelectInteraction, bool playSound = true)
    {
        // Clearing the target makes IsOpen false at once. Destroy takes effect at the end of the
        // frame, and the list is cleared so the destroyed objects are never matched again.
        humansToInteract = null;
        currentInteractable = null;

        gameObject.SetActive(false);
        foreach (InteractionOption interactionOption in interactionOptions)
        {
            Destroy(interactionOption.panelObject);
            Destroy(interactionOption.textObject);
        }
        interactionOptions.Clear();

        if (didSelectInteraction)
            UIAudioSource.PlayAudioClip(UISound.ClickOnInteraction);
        else
            UIAudioSource.PlayAudioClip(UISound.HideInteractions);
    }

    public bool CheckMouseHitResults(List<RaycastResult> results, bool click)
    {
        if (!IsOpen())
            return false;

        bool success = false;
        GameObject newLastSelectedPanelObject = null;
        // On a click the first panel hit is acted on and the loop stops. On hover the loop keeps
        // going, so the last matching result becomes the hovered panel.
        foreach (RaycastResult result in results)
        {
            if (interactionOptions.Any(x => x.panelObject == result.gameObject))
            {
                // Found a matching interaction panel
                var targetInteractionOption = interactionOptions.First(x => x.panelObject == result.gameObject);

                success = true;
                newLastSelectedPanelObject = result.gameObject;
                Interaction targetInteraction = targetInteractionOption.interactionRestricted.interaction;

                if (click)
                {
                    foreach (var humanToInteract in humansToInteract)
                    {
                        // Only humans for whom the chosen interaction is currently possible
                        // receive the order; others in the group are left alone.
                        if (currentInteractable.GetPossibleInteractions(humanToInteract, false).Contains(targetInteraction))
                        {
                            // Each receiving human gets its own InteractionInfo carrying the
                            // option's restrictions and the default priority for that interaction.
                            var interactionInfo = new InteractionInfo(targetInteraction, currentInteractable, issuedByAI: false, restrictions: targetInteractionOption.interactionRestricted.restrictions, priority: GetInteractionDefaultPriority(targetInteraction));
                            // Holding the multiple-orders key queues the task behind existing
                            // ones. Otherwise the human's interactions are cleared, the task is
                            // set directly and its own decisions are suppressed for 10 seconds.
                            if (CustomInput.GetButton(Keybinding.MultipleOrders))
                            {
                                // Add multiple interactions
                                humanToInteract.AddTaskInteraction(interactionInfo);
                            }
                            else
                            {
                                // Clear previous interactions
                                humanToInteract.ClearInteractions(true);
                                humanToInteract.SetCurrentTask(interactionInfo);
                                humanToInteract.decisionMaker.NoDecisionsForSeconds(10);
                            }
                        }
                    }

                    // The ring's target is dropped here, before HideInteractions runs below.
                    currentInteractable = null;
                    break;
                }
            }
        }

        if (newLastSelectedPanelObject != lastSelectedPanelObject)
        {
            if (newLastSelectedPanelObject != null)
                UIAudioSource.PlayAudioClip(UISound.HoverOverInteraction);
        }
        lastSelectedPanelObject = newLastSelectedPanelObject;

        if (click)
        {
            // Any click closes the ring; the argument picks the click sound when an option was hit
            // and the hide sound otherwise.
            HideInteractions(newLastSelectedPanelObject != null);
        }
        else
        {
            foreach (InteractionOption interactionOption in interactionOptions)
            {
                // On hover, restriction is judged for the first commanded human only, whereas the
                // build step greys an option only when all humans are restricted.
                bool isRestricted = interactionOption.interactionRestricted.IsRestricted(currentInteractable, humansToInteract.First(), false);

                // A hovered option that is allowed turns gold. A hovered restricted option shows
                // its restriction reason, and its name comes back once it is no longer hovered.
                if (interactionOption.panelObject == newLastSelectedPanelObject && !isRestricted)
                    interactionOption.panelObject.GetComponent<Image>().color = new Color(0.592f, 0.503f, 0, 1);
                else if (!isRestricted)
                    interactionOption.panelObject.GetComponent<Image>().color = new Color(0, 0, 0, 1);
                else
                {
                    interactionOption.panelObject.GetComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f, 1);
                    if (interactionOption.panelObject == newLastSelectedPanelObject)
                    {
                        string restrictionReason = interactionOption.interactionRestricted.GetRestrictionReason(currentInteractable, humansToInteract.First(), false);
                        interactionOption.textObject.GetComponent<Text>().text = restrictionReason;
                    }
                    else
                    {
                        interactionOption.textObject.GetComponent<Text>().text = currentInteractable.GetInteractionName(interactionOption.interactionRestricted.interaction);
                    }
                }
            }
        }

        // True when any raycast result lay on an option panel.
        return success;
    }

    /// <summary>
    /// Priority given to player-issued orders: 90 for Fight and Kill, 85 for the listed positioning
    /// and support commands, and 75 for anything else.
    /// </summary>
    public static int GetInteractionDefaultPriority(Interaction interaction)
    {
        if (interaction == Interaction.Fight || interaction == Interaction.Kill)
            return 90;
        else if (interaction == Interaction.GoHere
            || interaction == Interaction.WaitHere
            || interaction == Interaction.SleepUntilHealthy
            || interaction == Interaction.AcceptMigrants
            || interaction == Interaction.RejectMigrants
            || interaction == Interaction.BandageWounds
            || interaction == Interaction.LightBonfire
            || interaction == Interaction.PutOutBonfire
            || interaction == Interaction.TryFluTreatment
            || interaction == Interaction.GiveFood
            || interaction == Interaction.GiveHealingPotion
            || interaction == Interaction.RemoveInfestedPlants)
        {
            return 85;
        }
        return 75;
    }
}
