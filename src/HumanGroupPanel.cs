/*
 * Shows a group of humans as portraits plus one detail row per human. UpdateHumanGroup fills the
 * portraits in list order and hides the unused ones, then rebuilds every detail row from the
 * hidden template. Update refreshes the rows' health bars each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HumanGroupPanel : MonoBehaviour
{
    public List<RawImage> portraitImages;

    public GameObject backgroundImage;

    public Transform detailPanelParent;

    public GameObject detailPanelTemplate;

    public List<HumanGroupDetailPanel> detailPanels = new List<HumanGroupDetailPanel>();

    void Start()
    {
        detailPanelTemplate.SetActive(false);
    }

    public void UpdateHumanGroup(List<HumanAI> humans)
    {
        for (int i = 0; i < portraitImages.Count; i++)
        {
            if (humans.Count > i)
            {
                portraitImages[i].enabled = true;
                portraitImages[i].texture = humans[i].iconTexture;
            }
            else
            {
                portraitImages[i].enabled = false;
                portraitImages[i].texture = null;
            }
        }
        // The background appears only when there are more than seven humans.
        backgroundImage.SetActive(humans.Count > 7);

        foreach(HumanGroupDetailPanel detailPanel in detailPanels)
        {
            Destroy(detailPanel.gameObject);
        }
        detailPanels.Clear();

        foreach (HumanAI human in humans)
        {
            // The template is inactive, so each clone is set up before it is switched on.
            GameObject humanPanelObject = Instantiate(detailPanelTemplate, detailPanelParent);
            humanPanelObject.GetComponent<HumanGroupDetailPanel>().SetHuman(human);
            humanPanelObject.SetActive(true);
            detailPanels.Add(humanPanelObject.GetComponent<HumanGroupDetailPanel>());
        }
    }

    void Update()
    {
        foreach(HumanGroupDetailPanel detailPanel in detailPanels)
        {
            detailPanel.UpdateUI();
        }
    }
}
