using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws equipment details
/// </summary>
public class EquipmentDetailPanel : MonoBehaviour
{
    public Text title;
    public Text damageProtectionText;
    public Text amountText;
    public Image icon;
    public TooltipHoverable tooltip;
    public Button button;

    /// <summary>
    /// The name of the equipment type this UI shows
    /// </summary>
    public string equipmentName { get; private set; }

    private Action<string> buttonAction;

    private int cachedAmount;

    /// <summary>
    /// Sets an action to be run when this panel's button is clicked. The action is passed
    /// this UI's equipment type name.
    /// </summary>
    public void SetButtonAction(Action<string> buttonAction)
    {
        this.buttonAction = buttonAction;
        // A null action disables the button and unhooks the listener, so a click never reaches a
        // null buttonAction.
        button.enabled = buttonAction != null;
        if (button.enabled)
            button.onClick.AddListener(InvokeButtonAction);
        else
            button.onClick.RemoveListener(InvokeButtonAction);
    }

    /// <summary>
    /// Sets whether or not the button attached to this panel is interactable
    /// </summary>
    public void SetButtonInteractable(bool interactable)
    {
        button.interactable = interactable;
    }

    private void InvokeButtonAction()
    {
        buttonAction(equipmentName);
    }

    public void SetEquipment(string equipmentName)
    {
        this.equipmentName = equipmentName;

        // Indexing the descriptions throws if equipmentName has no entry, so only known equipment
        // names may be passed.
        EquipmentDescription description = Equipment.GetDescriptions()[equipmentName];
        title.text = description.GetDisplayName();
        damageProtectionText.text = $"{description.GetDamageProtectionText()}\n{description.GetSellPriceText()}";
        icon.sprite = description.GetSprite();
        icon.DisableSpriteOptimizations();
        tooltip.Init(description.GetDisplayName(), description.GetDescriptionText());

        // Seeding the cache here lets UpdateUI skip the text rewrite until the owned count
        // actually changes.
        cachedAmount = GameState.Instance.GetEquipment(equipmentName);
        amountText.text = cachedAmount.ToString();
    }

    /// <summary>
    /// Meant for repeated calls; the count is read every time, but the text is rebuilt only on
    /// change.
    /// </summary>
    public void UpdateUI()
    {
        int amount = GameState.Instance.GetEquipment(equipmentName);
        if(cachedAmount != amount)
        {
            cachedAmount = amount;
            amountText.text = cachedAmount.ToString();
        }
    }
}
