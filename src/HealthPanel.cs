/*
 * Lists one colonist's effects as rows next to the total health change per second, and lets the
 * player set the food ration. UpdateUI reuses the existing rows and only adds or removes enough to
 * match the effect count, then fills every row. It also stores the colonist that
 * FoodRationsChanged writes to, so UpdateUI must run before a ration button is used.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class HealthPanel : MonoBehaviour
{
    public GameObject templateTextPanel;
    public GameObject content;
    public Text totalHealthPerSecText;
    public ToggleButtonGroup foodRationButtons;
    public Text foodRationSmallText;
    public Color greenColor;
    public Color redColor;

    private HumanAI human;

    public void Start()
    {
        // The template stays hidden and is only cloned; UpdateUI skips it when counting rows.
        templateTextPanel.SetActive(false);

        foodRationButtons.onButtonPressed.AddListener(FoodRationsChanged);
        // Difficulty 0 shows 50%; any other difficulty shows 70%.
        foodRationSmallText.text = GameState.Instance.worldSettings.difficulty == 0 ? "50%" : "70%";
    }

    public void UpdateUI(HumanAI human)
    {
        this.human = human;
        EffectSet effectSet = human.effectSet;

        List<GameObject> effectObjects = new List<GameObject>();
        for (int i = 0; i < content.transform.childCount; i++)
        {
            GameObject child = content.transform.GetChild(i).gameObject;

            if (child != templateTextPanel)
            {
                effectObjects.Add(child);
            }
        }

        // For example, 5 effects and 3 rows give +2, so two clones are added; 2 effects and 3 rows
        // give -1, so the first row is removed.
        int effectDifference = effectSet.effects.Count - effectObjects.Count;
        if (effectDifference > 0)
        {
            for (int i = 0; i < effectDifference; i++)
            {
                GameObject effectObject = Object.Instantiate(templateTextPanel);
                effectObject.SetActive(true);
                effectObject.transform.SetParent(content.transform, false);
                // New rows get a tooltip component, which the fill loop below sets up on every
                // row.
                effectObject.AddComponent<TooltipHoverable>();
                effectObjects.Add(effectObject);
            }
        }
        else if (effectDifference < 0)
        {
            for (int i = 0; i < -effectDifference; i++)
            {
                // Destroy takes effect at the end of the frame, so the rows are dropped from the
                // list here by index rather than by Unity's null check.
                Destroy(effectObjects[i]);
            }
            effectObjects.RemoveRange(0, -effectDifference);
        }

        for (int i = 0; i < effectSet.effects.Count; i++)
        {
            Text titleText = effectObjects[i].transform.Find("templateText").GetComponent<Text>();
            titleText.text = effectSet.effects[i].GetTitleInEffectPanel();
            // Health-relevant effects are green when they add health and red when they are zero or
            // negative; other effects are white. The same colour goes to all three columns.
            Color color = effectSet.effects[i].IsHealthRelevant() ? (effectSet.effects[i].GetHealthPerSec() > 0 ? greenColor : redColor) : Color.white;
            titleText.color = color;

            string severityString = effectSet.effects[i].GetSecondString();
            string durationString = effectSet.effects[i].GetThirdString();
            effectObjects[i].transform.Find("templateSeverity").GetComponent<Text>().text = severityString;
            effectObjects[i].transform.Find("templateSeverity").GetComponent<Text>().color = color;
            effectObjects[i].transform.Find("templateDuration").GetComponent<Text>().text = durationString;
            effectObjects[i].transform.Find("templateDuration").GetComponent<Text>().color = color;

            effectObjects[i].GetComponent<TooltipHoverable>().Init(effectSet.effects[i].GetTitle(), effectSet.effects[i].GetDescription(human));
        }

        // Only health-relevant effects count, using their difficulty-adjusted rate.
        float healthPerSec = effectSet.effects.Sum(x => x.IsHealthRelevant() ? x.GetHealthPerSecDifficultyAdjusted() : 0);

        // Values between -0.01 and 0.01 show as a white 0. For example, -0.004 shows as 0, while
        // -0.25 shows as -0.25 in red.
        if (healthPerSec < 0.01f && healthPerSec > -0.01f)
        {
            totalHealthPerSecText.text = "0 /" + Localization.GetText("second_S");
            totalHealthPerSecText.color = Color.white;
        }
        else
        {
            totalHealthPerSecText.text = healthPerSec.ToString("0.00") + " /" + Localization.GetText("second_S");
            totalHealthPerSecText.color = healthPerSec > 0 ? greenColor : redColor;
        }

        // The button index is the FoodRation value cast to int, and FoodRationsChanged casts it
        // back the same way.
        foodRationButtons.SetIsPressed((int)human.foodRation, true);
    }

    public void FoodRationsChanged()
    {
        human.SetFoodRation((FoodRation)foodRationButtons.selectedButton);
    }
}
