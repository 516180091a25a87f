using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Handles the Escape key in a running game. Open panels and tools register themselves in
/// escapableMenus; Escape asks them newest first to close, and only when none had anything to
/// close does it open (or close) the in-game menu.
/// </summary>
public class IngameMainMenuHandler : MonoBehaviour
{
    public static List<EscapableMenu> escapableMenus = new List<EscapableMenu>();

    public MainMenuCanvas mainMenuCanvas;

    private void Start()
    {
        mainMenuCanvas.SetOpen(false);
    }

    private void Update()
    {
        if (!Input.GetButtonDown("Cancel"))
        {
            return;
        }
        if (mainMenuCanvas.gameObject.activeSelf)
        {
            mainMenuCanvas.SetOpen(false);
            return;
        }
        // Entries of a previous scene are destroyed objects by now; the list is static.
        escapableMenus.RemoveAll(x => x is Object o && o == null);
        // A copy, because escaping removes entries from the list.
        foreach (EscapableMenu menu in escapableMenus.AsEnumerable().Reverse().ToList())
        {
            if (menu.Escape())
            {
                return;
            }
        }
        mainMenuCanvas.SetOpen(true);
    }
}
