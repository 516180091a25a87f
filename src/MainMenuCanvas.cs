using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Root of the menu. In the main menu scene it is always shown; in a running game the same menu is
/// opened and closed by IngameMainMenuHandler.
/// </summary>
public class MainMenuCanvas : MonoBehaviour
{
    public MainMenuLeftPanel leftPanel;

    /// <summary>
    /// True when the menu belongs to a running game (the gameplay scene) rather than the main menu.
    /// </summary>
    public bool IsIngame()
    {
        return SceneManager.GetActiveScene().name == "scene";
    }

    /// <summary>
    /// Closing also closes any open sub-panel, so the menu opens plain the next time.
    /// </summary>
    public void SetOpen(bool open)
    {
        if (!open)
        {
            leftPanel.SetMainMenuStateNothing();
        }
        gameObject.SetActive(open);
    }
}
