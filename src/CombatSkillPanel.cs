using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The selected colonist's fighting rank (the Soldier profession level, whatever the current
/// profession), its experience and the button to promote once enough is gathered.
/// </summary>
public class CombatSkillPanel : MonoBehaviour
{
    public SkillLevelDisplay skillLevelDisplay;
    public Text experienceText;
    public Button promoteButton;

    private HumanAI human;

    private void Start()
    {
        promoteButton.onClick.AddListener(() => human.profession.Promote(ProfessionType.Soldier));
    }

    /// <summary>
    /// Called every frame for the shown colonist.
    /// </summary>
    public void UpdateHuman(HumanAI human)
    {
        this.human = human;
        skillLevelDisplay.UpdateUI(human, ProfessionType.Soldier);

        // Negative progress means the top level is reached: nothing left to gain or promote.
        float progress = human.profession.GetExperienceProgress(ProfessionType.Soldier);
        experienceText.gameObject.SetActive(progress >= 0f);
        promoteButton.gameObject.SetActive(progress >= 0f);
        experienceText.text = Localization.GetText("experienceAcroynom") + ": " + human.profession.GetExperiencePoints(ProfessionType.Soldier) + " / " + human.profession.GetNextTargetExperience(ProfessionType.Soldier);
        // Just below 1 to allow for float rounding, as in ProfessionPanel.
        promoteButton.interactable = progress > 0.9999999f;
    }
}
