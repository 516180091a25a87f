/*
 * End-of-game screen. Init registers it as the modal element, reads totals from the world's
 * managers into the text fields and plays the game-over sound. The button goes back to the
 * main-menu scene. Init needs a GameObject tagged WorldScripts that carries HumanManager and
 * TimeManager components.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class GameOverCanvas : MonoBehaviour, ModalElement
{
    public Text totalTimeText;
    public Text avgHappinessText;
    public Text totalResearchText;
    public Text totalNativesKilledText;
    public Text maxColonistsText;
    public Button backToMainMenuButton;

    void Start()
    {
        backToMainMenuButton.onClick.AddListener(ToMainMenu);
    }

    public void Init()
    {
        ModalManager.SetModalElement(this);

        GameObject worldObject = GameObject.FindWithTag("WorldScripts");
        HumanManager humanManager = worldObject.GetComponent<HumanManager>();
        TimeManager timeManager = worldObject.GetComponent<TimeManager>();
        
        totalTimeText.text = timeManager.GetTotalPlayTimeFormatted();

        float happiness = humanManager.GetAverageHappiness();
        // The cast to int drops the fraction, so 72.9 shows as 72.
        avgHappinessText.text = ((int)happiness).ToString();
        totalResearchText.text = ResearchManager.Instance.GetTotalSciencePoints().ToString();
        totalNativesKilledText.text = humanManager.totalEnemiesKilled.ToString("");
        maxColonistsText.text = humanManager.maxColonists.ToString("");

        UIAudioSource.PlayAudioClip(UISound.GameOver);
    }

    public void Close()
    {
        
    }

    private void ToMainMenu()
    {
        // The scene is loaded by name, replacing the current scene.
        SceneManager.LoadScene("mainMenuBackground");
    }
}
