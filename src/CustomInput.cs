/*
 * Reads keyboard state through the key codes stored in the current settings, so rebound keys apply
 * everywhere input is queried.
 */
using UnityEngine;

public class CustomInput
{
  private CustomInput()
  {
  }

  /// <summary>
  /// The four camera-movement bindings also respond to the arrow keys, whatever key they are bound
  /// to.
  /// </summary>
  public static bool GetButton(Keybinding binding)
  {
    var keyCode = SettingsHandler.GetCurrentSettings().keybindings[binding];

    switch (binding)
    {
      case Keybinding.CameraMoveForward:
        return Input.GetKey(keyCode) || Input.GetKey(KeyCode.UpArrow);
      case Keybinding.CameraMoveBack:
        return Input.GetKey(keyCode) || Input.GetKey(KeyCode.DownArrow);
      case Keybinding.CameraMoveLeft:
        return Input.GetKey(keyCode) || Input.GetKey(KeyCode.LeftArrow);
      case Keybinding.CameraMoveRight:
        return Input.GetKey(keyCode) || Input.GetKey(KeyCode.RightArrow);
      default:
        return Input.GetKey(keyCode);
    }

  }

  /// <summary>
  /// Unlike GetButton, this has no arrow-key fallback and reports only the frame the bound key went
  /// down.
  /// </summary>
  public static bool GetButtonDown(Keybinding binding)
  {
    var keyCode = SettingsHandler.GetCurrentSettings().keybindings[binding];

    return Input.GetKeyDown(keyCode);
  }
}
