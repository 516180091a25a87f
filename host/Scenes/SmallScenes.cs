// Builders of the scenes "loadingScreen" and "errorScreen".
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the loading and error scenes, each a canvas that carries one screen component and its
/// labelled text or button.
/// </summary>
static class SmallScenes
{
    public static void LoadingScreen()
    {
        Transform canvas = Wiring.Canvas();
        canvas.gameObject.AddComponent<LoadingScreen>();
        Wiring.Label(Wiring.Add<Text>(canvas, "loadingText"), "loading");
    }

    public static void ErrorScreen()
    {
        Transform canvas = Wiring.Canvas();
        var screen = canvas.gameObject.AddComponent<ErrorScreen>();
        Wiring.AutoWire(canvas.gameObject);
        // backToMainMenuButton comes only from the AutoWire call above.
        Wiring.Label(screen.backToMainMenuButton, "backToMainMenu");
    }
}
