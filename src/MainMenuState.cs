/*
 * Main menu states, Nothing first, then save, load, settings and more.
 */
using System;

[Serializable]
public enum MainMenuState
{
	Nothing,
	Save,
	Load,
	Settings,
	Keybindings,
	Mods,
	Feedback
}
