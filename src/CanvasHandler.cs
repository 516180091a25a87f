/*
 * Drives the in-game canvas. Each frame it shows only the panels that match
 * GameState.Instance.gameMode, and when the mode is GameOver it hands over to the game-over
 * canvas. The mouse query methods raycast this object's GraphicRaycaster at the current mouse
 * position and ask child panels in turn whether they take a click or hover, so callers can tell
 * whether input landed on UI. SelectFurniture only changes the mode and the selected furniture,
 * and the next Update then shows the furniture status panel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CanvasHandler : MonoBehaviour
{
    public CharacterPanel characterPanel;
    public GameObject humanGroupPanel;
    public InteractionPanel interactionPanel;
    public GameObject buildGroup;
    public BuildSelectPanel buildSelectPanel;
    public FurnitureStatusPanel furnitureStatusPanel;
    public InteractionChainPanel interactionChainPanel;
    public TeamPanel teamPanel;
    public GameOverCanvas gameOverCanvas;
    public ResearchPanel researchPanel;
    public ColonySettingsPanel colonySettingsPanel;
    public CameraMovement cameraMovement;

   

    void Start () {
		// Hidden until Update sees the GameOver mode.
		gameOverCanvas.gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () {
        // Deactivating this object stops later Update calls, but the rest of this frame's Update
        // still runs and sets the panels below.
        if (GameState.Instance.gameMode == GameMode.GameOver)
        {
            gameObject.SetActive(false);
            gameOverCanvas.gameObject.SetActive(true);
            gameOverCanvas.Init();
        }

        characterPanel.gameObject.SetActive(GameState.Instance.gameMode == GameMode.People);
        humanGroupPanel.SetActive(GameState.Instance.gameMode == GameMode.PeopleGroup);
        // The interaction panel is shared by the single-person and group modes, while the
        // character and chain panels show only for a single person.
        interactionPanel.gameObject.SetActive(GameState.Instance.gameMode == GameMode.People || GameState.Instance.gameMode == GameMode.PeopleGroup);
        interactionChainPanel.gameObject.SetActive(GameState.Instance.gameMode == GameMode.People);
        furnitureStatusPanel.gameObject.SetActive(GameState.Instance.gameMode == GameMode.FurnitureStatus);
        buildGroup.gameObject.SetActive(GameState.Instance.gameMode == GameMode.Build);
        buildSelectPanel.gameObject.SetActive(GameState.Instance.gameMode == GameMode.Build);
        colonySettingsPanel.gameObject.SetActive(GameState.Instance.gameMode == GameMode.ColonySettings);

        // Called every frame in every mode, not only while the build panels are visible.
        buildSelectPanel.ConfigurationStep();
    }

    /// <summary>
    /// Returns true when the click lands on UI. Plain buttons and toggles win first, then each
    /// panel handler is asked in a fixed order with the click flag set, and the first one to return
    /// true ends the chain, so later panels never see that click.
    /// </summary>
    public bool CheckForMouseClick()
    {
        GraphicRaycaster gr = GetComponent<GraphicRaycaster>();
        PointerEventData ped = new PointerEventData(null);

        ped.position = Input.mousePosition;
        List<RaycastResult> results = new List<RaycastResult>();

        gr.Raycast(ped, results);


        // Hits without a UITag are kept, and tagged hits are kept only when clickable.
        results = results.Where(x => x.gameObject.GetComponent<UITag>() == null || x.gameObject.GetComponent<UITag>().clickable).ToList();

        if (results.Any(x => x.gameObject.GetComponent<Button>() != null || x.gameObject.GetComponent<ToggleButton>() != null))
        {
            return true;
        }

        // Read before the panel handles the click, so the final result uses the open state from
        // before this click.
        bool interactionPanelIsOpen = interactionPanel.IsOpen();
        if (interactionPanel.CheckMouseHitResults(results, true))
        {
            return true;
        }

        if (interactionChainPanel.CheckMouseClickHitResults(results))
        {
            return true;
        }

        if(teamPanel.CheckMouseClickHitResults(results))
        {
            return true;
        }

        if(characterPanel.CheckMouseClickHitResults(results, ped))
        {
            return true;
        }

        if(buildSelectPanel.CheckMouseHitResults(results, true))
        {
            return true;
        }

        if (researchPanel.CheckMouseClickHitResults(results))
        {
            return true;
        }

        // && binds tighter than ||: a hit with neither Image nor RawImage is kept, while an image
        // hit is kept only when the mouse is over an opaque pixel.
        results = results.Where(x => x.gameObject.GetComponent<RawImage>() == null && x.gameObject.GetComponent<Image>() == null || Helper.IsClickOnImageOverOpaque(x.gameObject, ped)).ToList();

        // With no remaining hits, an open interaction panel still takes the click, and nested
        // canvases are checked last.
        return results.Count > 0 || interactionPanelIsOpen || OtherCanvasClicked(gameObject, ped, true);
    }

    /// <summary>
    /// Depth-first search of the hierarchy. The root's own raycaster is skipped, a descendant that
    /// has a GraphicRaycaster is raycast instead of searched further, and the first hit returns
    /// true.
    /// </summary>
    private bool OtherCanvasClicked(GameObject parent, PointerEventData ped, bool isRoot)
    {
        if(!isRoot && parent.GetComponent<GraphicRaycaster>() != null)
        {
            List<RaycastResult> results = new List<RaycastResult>();
            parent.GetComponent<GraphicRaycaster>().Raycast(ped, results);
            return results.Count > 0;
        }

        foreach(Transform child in parent.transform)
        {
            if(OtherCanvasClicked(child.gameObject, ped, false))
            {
                return true;
            }
        }

        return false;
    }

    public void HandleRightMouseClick()
    {
        if(interactionPanel.IsOpen())
        {
            interactionPanel.HideInteractions(false);
        }
    }

    /// <summary>
    /// Checks only the hit object and its direct parent for a ScrollRect, not higher ancestors.
    /// </summary>
    public bool IsMouseOverScrollView()
    {
        GraphicRaycaster gr = GetComponent<GraphicRaycaster>();
        PointerEventData ped = new PointerEventData(null);

        ped.position = Input.mousePosition;
        List<RaycastResult> results = new List<RaycastResult>();

        gr.Raycast(ped, results);

        return results.Any(x => x.gameObject.GetComponent<ScrollRect>() != null || (x.gameObject.transform.parent != null && x.gameObject.transform.parent.gameObject.GetComponent<ScrollRect>() != null));
    }

    /// <summary>
    /// Hover uses the raw raycast hits, with no UITag or opacity filtering, and passes false so the
    /// panels treat it as a hover rather than a click.
    /// </summary>
    public bool CheckForMouseHover()
    {
        GraphicRaycaster gr = GetComponent<GraphicRaycaster>();
        PointerEventData ped = new PointerEventData(null);

        ped.position = Input.mousePosition;
        List<RaycastResult> results = new List<RaycastResult>();

        gr.Raycast(ped, results);

        if(buildSelectPanel.CheckMouseHitResults(results, false))
        {
            return true;
        }

        if(interactionPanel.CheckMouseHitResults(results, false))
        {
            return true;
        }

        return results.Count > 0;
    }

    public void SelectFurniture(Furniture furniture, bool panToFurniture = false)
    {
        GameState.Instance.gameMode = GameMode.FurnitureStatus;
        furnitureStatusPanel.SetSelectedFurniture(furniture);

        if(panToFurniture)
        {
            cameraMovement.PanToPosition(furniture.GetPosition());
        }
    }
}
