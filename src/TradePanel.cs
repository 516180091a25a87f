using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Trading with a trader: the buy list shows the trader's goods, the sell list what the trader
/// wants; the difference is paid in coins. The dialog blocks world clicks while open. The scene
/// builds it active; it registers itself and hides in Awake.
/// </summary>
public class TradePanel : MonoBehaviour, ModalElement, EscapableMenu
{
    private static TradePanel instance;

    public SellBuyPanel buyPanel;
    public SellBuyPanel sellPanel;
    public Text balanceText;
    public Button tradeButton;
    public Button cancelButton;

    private TraderOffers offers;

    private void Awake()
    {
        instance = this;
        tradeButton.onClick.AddListener(Trade);
        cancelButton.onClick.AddListener(Close);
        gameObject.SetActive(false);
    }

    public static void OpenStatic(TraderOffers offers)
    {
        instance.Open(offers);
    }

    private void Open(TraderOffers offers)
    {
        this.offers = offers;
        gameObject.SetActive(true);
        buyPanel.Init(offers, true);
        sellPanel.Init(offers, false);
        ModalManager.SetModalElement(this);
        IngameMainMenuHandler.escapableMenus.Add(this);
    }

    /// <summary>
    /// Positive when the colony earns coins; trading is possible while the colony can pay.
    /// </summary>
    private int GetBalance()
    {
        return sellPanel.GetTotal() - buyPanel.GetTotal();
    }

    private void Update()
    {
        int balance = GetBalance();
        balanceText.text = (balance > 0 ? "+" : "") + balance + " " + GameState.GetDisplayNameOfResource(Resource.Coins);
        tradeButton.interactable = GameState.Instance.GetResource(Resource.Coins) + balance >= 0;
    }

    /// <summary>
    /// Bought goods are taken from the trader's stock; sold goods leave the colony's.
    /// </summary>
    private void Trade()
    {
        int balance = GetBalance();
        if (GameState.Instance.GetResource(Resource.Coins) + balance < 0)
        {
            UIAudioSource.PlayAudioClip(UISound.Error);
            return;
        }
        foreach (Pair<CloudItem, int> product in buyPanel.GetProductCounts())
        {
            GameState.Instance.AddItem(product.first, product.second);
            offers.Sell(product.first, product.second);
        }
        foreach (Pair<CloudItem, int> product in sellPanel.GetProductCounts())
        {
            GameState.Instance.AddItem(product.first, -product.second);
        }
        GameState.Instance.AddResource(Resource.Coins, balance);
        Close();
    }

    public void Close()
    {
        gameObject.SetActive(false);
        ModalManager.SetNotModalElement(this);
        IngameMainMenuHandler.escapableMenus.Remove(this);
    }

    public bool Escape()
    {
        bool wasOpen = gameObject.activeSelf;
        Close();
        return wasOpen;
    }
}
