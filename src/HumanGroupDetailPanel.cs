/*
 * One detail row per human: it shows the full name once when set, and the ratio of health to
 * maxHealth on each UpdateUI call, which does nothing before SetHuman.
 */
using UnityEngine;
using UnityEngine.UI;

public class HumanGroupDetailPanel : MonoBehaviour
{
    public Text text;

    public BarPanel barPanel;

    HumanAI human;

    public void SetHuman(HumanAI human)
    {
        this.human = human;
        text.text = human.GetFullName();
    }

    public void UpdateUI()
    {
        if(human == null)
        {
            return;
        }
        barPanel.SetProgress(human.health / human.maxHealth, false);
    }
}
