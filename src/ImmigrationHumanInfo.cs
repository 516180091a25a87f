/*
 * Shows a human's first name, kept current through the onNameChanged event. When CustomUpdate is
 * called, it greys the entry out while the human is locked up.
 */
using UnityEngine;
using UnityEngine.UI;


public class ImmigrationHumanInfo : MonoBehaviour
{
    public HumanAI human;

    public Text nameText;

    public Image smileyImage;

    public GreyablePanel greyablePanel;

	// Use this for initialization
	void Start ()
    {
        nameText.text = human.firstName;
        human.onNameChanged.AddListener(NameChanged);
	}

    public void CustomUpdate()
    {
        greyablePanel.SetGreyedOut(human.IsLockedUp());
    }

    private void NameChanged(HumanAI human)
    {
        nameText.text = human.firstName;
    }

    void OnDestroy()
    {
        if(human != null)
        {
            // Unsubscribes so the human's event no longer calls into this destroyed component.
            human.onNameChanged.RemoveListener(NameChanged);
        }
    }
}
