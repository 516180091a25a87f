/*
 * Turns mouse buttons and rotate keys into game actions each frame, depending on the current game
 * mode. Left clicks first try to select a colonist under the cursor, then pass to the furniture,
 * build or designation handlers. Left clicks that are not handled can become a drag rectangle that
 * selects a group of humans. Right clicks cast a ray and offer interactions for the selected human
 * or group on the nearest suitable hit. Drag state is shared between the press, the drag check and
 * the release, and it is cleared whenever the button is not held.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(BuildComponent))]
public class ClickHandler : MonoBehaviour
{
    /// <summary>
    /// Its collider counts as ground for right-click movement targets.
    /// </summary>
    public Terrain myTerrain;
    public HumanAI human;
    public InteractionPanel interactionPanel;
    public CanvasHandler canvasHandler;
    public Interactable lastInteractableClicked { get; private set; }
    public Canvas canvas;
    public HumanManager humanManager;
    public TutorialManager tutorialManager;
    public ToggleButton researchButton;
    public IngameDebugger ingameDebugger;
    public DesignationComponent designationComponent;
    public GameObject draggingGameObject;

    /// <summary>
    /// Set on a left press that no handler took; it becomes isDragging once the mouse moves far
    /// enough.
    /// </summary>
    private bool couldStartDragging;
    private bool isDragging;
    private Vector3 dragStartPosition;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (ModalManager.IsModal() || GodMode.GodModeActive)
        {
            return;
        }
        

        if (Input.GetButtonDown("Fire1"))
        {
            // Clicks that the UI takes are not passed on to the world.
            if (!canvasHandler.CheckForMouseClick())
            {

                switch (GameState.Instance.gameMode)
                {
                    case GameMode.People:
                    case GameMode.PeopleGroup:
                    case GameMode.None:
                    case GameMode.FurnitureStatus:

                        // Human selection comes first, furniture second; only a click neither
                        // handles resets the mode and can start a drag.
                        if (!CheckSwitchToHuman() && !GetComponent<FurnitureBuildComponent>().HandleMouseDown())
                        {

                            GameState.Instance.gameMode = GameMode.None;
                            couldStartDragging = true;
                            dragStartPosition = Input.mousePosition;

                        }
                        break;
                        
                    case GameMode.Build:

                        // With || short-circuiting, CheckSwitchToHuman only runs if the build
                        // component allows it. A successful switch makes the condition false, so
                        // the build click is skipped.
                        if((!GetComponent<BuildComponent>().CanSwitchToHuman()) || (!CheckSwitchToHuman()))
                        {
                            if (!GetComponent<BuildComponent>().HandleMouseDown())
                            {
                                couldStartDragging = true;
                                dragStartPosition = Input.mousePosition;

                            }
                        }
                        break;

                    case GameMode.ColonySettings:

                        if ((!designationComponent.CanSwitchToHuman()) || (!CheckSwitchToHuman()))
                        {
                            designationComponent.HandleMouseDown();
                        }
                        break;
                        
                }
                researchButton.SetIsPressed(false);
            }

        }
        else if (Input.GetButtonUp("Fire1"))
        {
            if (isDragging)
            {
                isDragging = false;
                couldStartDragging = false;

                // Bounds are in viewport space, so each human's upper body is projected with
                // WorldToViewportPoint before the check.
                Bounds viewportBounds = Helper.GetViewportBounds(Camera.main, dragStartPosition, Input.mousePosition);

                IEnumerable<HumanAI> humansToSelect;
                if(IngameDebugger.IsDebuggingEnabled())
                {
                    // While debugging, any living controllable human can be selected; otherwise
                    // only the colony faction's humans can be.
                    humansToSelect = humanManager.GetHumans().Where(x => x.alive && x.IsControllable() && viewportBounds.Contains(Camera.main.WorldToViewportPoint(x.GetRagdoll().GetUpperBodyPosition())));
                }
                else
                {
                    humansToSelect = humanManager.colonyFaction.GetLivingHumans().Where(x => x.IsControllable() && viewportBounds.Contains(Camera.main.WorldToViewportPoint(x.GetRagdoll().GetUpperBodyPosition())));
                }
                humanManager.SetActiveHumanGroup(humansToSelect);
                // Returning skips right-click, rotate and drag-rectangle handling for this frame,
                // so the flags are cleared above first.
                return;
            }
            else
            {
                // Furniture gets the release in every mode, before the handler for the current
                // mode.
                GetComponent<FurnitureBuildComponent>().HandleMouseUp();

                switch (GameState.Instance.gameMode)
                {
                    case GameMode.Build:
                        GetComponent<BuildComponent>().HandleMouseUp();
                        break;

                    case GameMode.ColonySettings:

                        designationComponent.HandleMouseUp();
                        break;
                }
            }         
        }
        else if (!isDragging)
        {
            canvasHandler.CheckForMouseHover();
        }

        
        // Comparing squared distances against 9 means more than 3 pixels of movement. A move of
        // (2,2) gives 8 and does not drag; (3,1) gives 10 and does.
        if (couldStartDragging && Vector3.SqrMagnitude(dragStartPosition - Input.mousePosition) > 3 * 3)
        {
            isDragging = true;

        }
        draggingGameObject.SetActive(isDragging);
        if (isDragging)
        {
            // Min and max corners let the rectangle be dragged in any direction.
            Vector3 upperLeft = Vector3.Min(dragStartPosition, Input.mousePosition);
            Vector3 lowerRight = Vector3.Max(dragStartPosition, Input.mousePosition);
            draggingGameObject.GetComponent<RectTransform>().position = upperLeft;
            // Dividing by scaleFactor turns screen pixels into canvas units: at scale 2, a 200 px
            // drag gives width 100.
            draggingGameObject.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ((lowerRight.x - upperLeft.x) / canvas.scaleFactor));
            draggingGameObject.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ((lowerRight.y - upperLeft.y) / canvas.scaleFactor));
        }

        if (Input.GetButtonDown("Fire2"))
        {

            canvasHandler.HandleRightMouseClick();

            switch (GameState.Instance.gameMode)
            {
                
                case GameMode.People:
                case GameMode.PeopleGroup:
                    HandlePeopleModeRightMouseDown();
                    break;

                case GameMode.FurnitureStatus:
                case GameMode.Build:
                    GetComponent<BuildComponent>().HandleRightMouseDown();
                    GetComponent<FurnitureBuildComponent>().HandleRightMouseDown();
                    break;

                case GameMode.ColonySettings:
                    designationComponent.HandleRightMouseDown();
                    break;
            }
        }
        if (Input.GetButtonUp("Fire2"))
        {
            switch (GameState.Instance.gameMode)
            {
                case GameMode.Build:
                    GetComponent<BuildComponent>().HandleRightMouseUp();
                    break;

                case GameMode.ColonySettings:
                    designationComponent.HandleRightMouseUp();
                    break;
            }
        }

        if (CustomInput.GetButtonDown(Keybinding.FurnitureRotateRight))
        {
            GetComponent<FurnitureBuildComponent>().RotateFurniture(true);
        }
        if (CustomInput.GetButtonDown(Keybinding.FurnitureRotateLeft))
        {
            GetComponent<FurnitureBuildComponent>().RotateFurniture(false);
        }

        // Drag state is cleared whenever the button is up, even if no release event was handled.
        if (!Input.GetButton("Fire1"))
        {
            couldStartDragging = false;
            isDragging = false;
        }
    }

    private bool HandleClickOnInteractable(Interactable interactable, Vector3 clickPosition)
    {

        return ShowInteractionsForActiveHumans(interactable, clickPosition);
    }

    /// <summary>
    /// A single active human is preferred over a group and is wrapped in a one-element list, so the
    /// panel always gets a collection.
    /// </summary>
    private bool ShowInteractionsForActiveHumans(Interactable interactable, Vector3 clickPosition)
    {
        

        if (humanManager.GetActiveHuman() != null)
        {
            return interactionPanel.ShowInteractionsFor(new List<HumanAI> { humanManager.GetActiveHuman() }, interactable, clickPosition);
        }
        else if (humanManager.GetActiveHumanGroup() != null)
        {
            return interactionPanel.ShowInteractionsFor(humanManager.GetActiveHumanGroup(), interactable, clickPosition);
        }
        return false;
    }

    private void HandlePeopleModeRightMouseDown()
    {
        

        // Hits are sorted nearest first, so the closest collider decides unless the loop
        // continues.
        foreach (RaycastHit hit in Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition)).OrderBy(h => h.distance).ToArray())
        {
            GameObject gameObject = hit.collider.gameObject;
            InteractableHolder componentInHierarchy = Helper.GetComponentInHierarchy<InteractableHolder>(ref gameObject);
            // hit interactable
            if (componentInHierarchy != null && HandleClickOnInteractable(componentInHierarchy.GetInteractable(), hit.point))
            {
                Wall wall = hit.collider.GetComponent<Wall>();
                // A wall collider that does not block clicks lets the ray go on to objects behind
                // it after its interactions are shown.
                if (wall != null && wall.IsNotClickBlockingCollider(hit.collider))
                {
                    continue;
                }
                return;
            }
            // hit ground
            else if (hit.collider == myTerrain.GetComponent<Collider>() || hit.collider.gameObject.name == "floor")
            {
                
                Interactable clickedGround = new WorldTarget(hit.point);
                ShowInteractionsForActiveHumans(clickedGround, hit.point);
                return;
            }
            else if (hit.collider.gameObject.name == "wall")
            {
                continue;
            }
            // Any other collider ends the search without an action.
            return;
        }

    }

    private bool CheckSwitchToHuman()
    {



        RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition)).OrderBy(h => h.distance).ToArray();
        bool isTopmostInteractable = true;
        foreach (RaycastHit hit in hits)
        {
            // Hits below a height of -5 are ignored.
            if (hit.point.y < -5)
            {
                continue;
            }
            GameObject hitGameObject = hit.collider.gameObject;
            // hitGameObject is passed by ref, so the checks below use whatever object the helper
            // leaves in it.
            InteractableHolder interactableHolder = Helper.GetComponentInHierarchy<InteractableHolder>(ref hitGameObject);
            // Only the first interactable along the ray is recorded; a selected human's
            // interactable can overwrite it later.
            if (interactableHolder != null && isTopmostInteractable)
            {
                SetLastInteractableClicked(hitGameObject.GetComponent<InteractableHolder>().GetInteractable());
                isTopmostInteractable = false;
            }

            // hit human
            if (hitGameObject != null && hitGameObject.GetComponent<HumanMonoBehaviour>() != null)
            {
                HumanAI hitHuman = hitGameObject.GetComponent<HumanMonoBehaviour>().human;
                // Debug mode allows selecting humans of any faction.
                bool belongsToPlayerFaction = hitHuman.faction.GetFactionType() == FactionType.Colony || IngameDebugger.IsDebuggingEnabled();
                if (hitHuman.alive && belongsToPlayerFaction)
                {
                    SetLastInteractableClicked(hitHuman.GetInteractable());
                    humanManager.SwitchActiveHuman(hitHuman);
                    GameState.Instance.gameMode = GameMode.People;
                    UIAudioSource.PlayAudioClip(UISound.HumanSelect);
                    return true;
                }
            }
            if (interactableHolder != null)
            {
                Wall wall = hit.collider.GetComponent<Wall>();
                if (wall != null)
                {
                    wall.IsNotClickBlockingCollider(hit.collider);
                }
            }

        }

        // False lets the caller treat the click as a build, furniture or drag action.
        return false;
    }
    private void SetLastInteractableClicked(Interactable interactable)
    {
        lastInteractableClicked = interactable;
        // Keeps the debugger's display of the clicked interactable in step with the property.
        ingameDebugger.UpdateInteractableClicked(interactable);
    }


    
}
