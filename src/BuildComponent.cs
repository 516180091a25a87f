using UnityEngine;

/// <summary>
/// Base of the two build tools, ConstructionBuildComponent (walls, floors) and
/// FurnitureBuildComponent, which share the build menu and its references. The toolbar opens the
/// build menu through it, and ClickHandler sends Build mode mouse input to the first BuildComponent
/// on its object, so the scene adds the ConstructionBuildComponent before the furniture tool
/// (furniture placing gets its clicks from ClickHandler directly).
/// </summary>
public abstract class BuildComponent : MonoBehaviour
{
    public TutorialManager tutorialManager;
    public BuildSelectPanel buildSelectPanel;
    public Material ghostMaterial;
    public Material redGhostMaterial;

    /// <summary>
    /// The menu half last opened, kept while the menu is closed so the toolbar shows it again.
    /// </summary>
    public BuildSelectPanelMode buildSelectPanelMode { get; private set; }

    /// <summary>
    /// Switches to Build mode, which makes CanvasHandler show the build menu, and fills the menu
    /// with the household or the construction categories.
    /// </summary>
    public void OpenBuildPanel(BuildSelectPanelMode mode)
    {
        buildSelectPanelMode = mode;
        GameState.Instance.gameMode = GameMode.Build;
        // Shown before it is configured: a hidden panel's category buttons are not found.
        buildSelectPanel.gameObject.SetActive(true);
        buildSelectPanel.Configure(mode);
    }

    /// <summary>
    /// False while a drag is in progress, so a click is not taken as selecting a colonist.
    /// </summary>
    public abstract bool CanSwitchToHuman();

    /// <summary>
    /// Returns true when the press was used by the tool.
    /// </summary>
    public abstract bool HandleMouseDown();

    public abstract void HandleMouseUp();

    /// <summary>
    /// Tools without a right-button action ignore it.
    /// </summary>
    public virtual void HandleRightMouseDown()
    {
    }

    public virtual void HandleRightMouseUp()
    {
    }
}
