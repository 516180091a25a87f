/*
 * Carries an error message across a scene load. ShowError stores the message and a flag in static
 * state and loads the error scene, whose Start copies the message into the text field. The back
 * button clears the flag and loads the main menu scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ErrorScreen : MonoBehaviour
{
    public InputField errorText;
    public Button backToMainMenuButton;


    public static string errorString = "";
    public static bool isShowingError { get; private set; } = false;

    void Start()
    {
        backToMainMenuButton.onClick.AddListener(BackToMainMenu);
        errorText.text = errorString;
    }

    private void BackToMainMenu()
    {
        isShowingError = false;
        SceneManager.LoadScene("mainMenuBackground");
    }

    public static void ShowError(string errorString)
    {
        isShowingError = true;
        ErrorScreen.errorString = errorString;
        SceneManager.LoadScene("errorScreen");
    }
}
