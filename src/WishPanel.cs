using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The selected colonist's two current wishes (the simple and the difficult one), each with a
/// button to decline it, and the satisfaction the fulfilled wishes have brought, with a button that
/// opens the SatisfactionPanel to spend the colonist's lifetime points.
/// </summary>
public class WishPanel : MonoBehaviour
{
    public Text firstWishText;
    public Image firstWishIcon;
    public Button declineFirstWishButton;
    public Text secondWishText;
    public Image secondWishIcon;
    public Button declineSecondWishButton;
    public BarPanel satisfactionBar;
    public Text satisfactionLevelText;
    public Button satisfactionButton;
    public SatisfactionPanel satisfactionPanel;

    private HumanAI human;

    private void Start()
    {
        declineFirstWishButton.onClick.AddListener(() => human.wishManager.DeclineFirstWish());
        declineSecondWishButton.onClick.AddListener(() => human.wishManager.DeclineSecondWish());
        satisfactionButton.onClick.AddListener(() =>
        {
            satisfactionPanel.SetHuman(human);
            satisfactionPanel.gameObject.SetActive(true);
        });
    }

    /// <summary>
    /// On a change of colonist the bar jumps to the new value instead of animating.
    /// </summary>
    public void UpdateHuman(HumanAI human)
    {
        this.human = human;
        satisfactionBar.SetProgress(human.wishManager.GetSatisfactionProgress(), true);
        UpdateUI(human);
    }

    public void UpdateUI(HumanAI human)
    {
        ShowWish(human.wishManager.GetCurrentFirstWish(), firstWishText, firstWishIcon);
        ShowWish(human.wishManager.GetCurrentSecondWish(), secondWishText, secondWishIcon);
        satisfactionBar.SetProgress(human.wishManager.GetSatisfactionProgress());
        satisfactionLevelText.text = human.wishManager.satisfactionLevel.ToString();
    }

    private void ShowWish(Wish wish, Text text, Image icon)
    {
        text.text = wish.GetDisplayText() + " (+" + wish.satisfactionPoints + ")";
        icon.sprite = wish.GetIcon();
    }
}
