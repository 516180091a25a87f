/*
 * An equipment grid that keeps one detail panel per equipment name GameState holds and lets other
 * panels react when an item is clicked. Every frame UpdateUI removes panels for items whose count
 * reached 0, adds panels for new keys and shows an empty panel when there is nothing. Callers
 * register through AddEquipmentClickedEventListener together with a predicate that decides which
 * panels' buttons are clickable. While no listener is registered, every button is made
 * non-interactable.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EquipmentClickedEvent : UnityEvent<string>
{

}

public class EquipmentOverview : MonoBehaviour, EscapableMenu
{
    public GameObject gridPanel;
    public GameObject emptyPanel;
    public EquipmentDetailPanel equipmentDetailPanelTemplate;

    /// <summary>
    /// Keyed by equipment name. Each value is an instance cloned from equipmentDetailPanelTemplate
    /// under gridPanel.
    /// </summary>
    public Dictionary<string, EquipmentDetailPanel> equipmentDetailPanels = new Dictionary<string, EquipmentDetailPanel>();
    /// <summary>
    /// Records which state the buttons were last set to, so UpdateUI switches them only when the
    /// listener count crosses zero. It starts true, so the first UpdateUI with no listeners
    /// disables every button.
    /// </summary>
    public bool buttonsEnabled = true;

    private EquipmentClickedEvent equipmentClickedEvent = new EquipmentClickedEvent();
    private Func<EquipmentDescription, bool> buttonEnabledFunc;
    /// <summary>
    /// The count is kept by hand, because UnityEvent does not expose how many runtime listeners it
    /// has.
    /// </summary>
    private int equipmentClickedEventListenerCount = 0;

    private void Start()
    {
        equipmentDetailPanelTemplate.gameObject.SetActive(false);
    }

    private void Update()
    {
        UpdateUI();
    }

    /// <summary>
    /// Registering a listener also replaces the shared predicate, so the most recently registered
    /// caller decides which buttons are enabled.
    /// </summary>
    public void AddEquipmentClickedEventListener(UnityAction<string> action, Func<EquipmentDescription, bool> buttonEnabledFunc)
    {
        equipmentClickedEvent.AddListener(action);
        equipmentClickedEventListenerCount++;
        UpdateButtonEnabledFunc(buttonEnabledFunc);
    }

    /// <summary>
    /// The predicate is applied to the existing panels at once only while at least one listener
    /// exists. Without a listener it is stored for the next re-enable.
    /// </summary>
    public void UpdateButtonEnabledFunc(Func<EquipmentDescription, bool> buttonEnabledFunc)
    {
        this.buttonEnabledFunc = buttonEnabledFunc;
        if (equipmentClickedEventListenerCount > 0)
        {
            foreach (EquipmentDetailPanel panel in equipmentDetailPanels.Values)
            {
                var description = Equipment.GetDescriptions()[panel.equipmentName];
                panel.SetButtonInteractable(buttonEnabledFunc(description));
            }
        }
    }

    /// <summary>
    /// Clearing the predicate means panels added later are enabled only by buttonsEnabled.
    /// </summary>
    public void RemoveEquipmentClickedEventListener(UnityAction<string> action)
    {
        equipmentClickedEvent.RemoveListener(action);
        equipmentClickedEventListenerCount--;
        buttonEnabledFunc = null;
    }

    public void UpdateUI()
    {
        // The keys are copied with ToList because RemoveEquipmentDetailPanel removes entries, and
        // changing a Dictionary while enumerating its keys throws.
        foreach (string equipmentName in equipmentDetailPanels.Keys.ToList())
        {
            if (GameState.Instance.GetEquipment(equipmentName) == 0)
            {
                RemoveEquipmentDetailPanel(equipmentName);
            }
        }
        foreach (string equipmentName in GameState.Instance.GetEquipmentKeys())
        {
            if (!equipmentDetailPanels.ContainsKey(equipmentName))
            {
                AddEquipmentDetailPanel(equipmentName);
            }
        }

        bool hasAnyEquipment = equipmentDetailPanels.Count() > 0;
        gridPanel.SetActive(hasAnyEquipment);
        emptyPanel.SetActive(!hasAnyEquipment);

        foreach (EquipmentDetailPanel equipmentDetailPanel in equipmentDetailPanels.Values)
        {
            equipmentDetailPanel.UpdateUI();
        }

        // This switches only on a change of state. With a listener and disabled buttons, the
        // predicate re-enables them per item. With no listener and enabled buttons, every button
        // is disabled.
        if (equipmentClickedEventListenerCount > 0 && !buttonsEnabled)
        {
            buttonsEnabled = true;
            foreach (EquipmentDetailPanel panel in equipmentDetailPanels.Values)
            {
                panel.SetButtonInteractable(buttonEnabledFunc(Equipment.GetDescriptions()[panel.equipmentName]));
            }
        }
        else if (equipmentClickedEventListenerCount == 0 && buttonsEnabled)
        {
            buttonsEnabled = false;
            foreach (EquipmentDetailPanel panel in equipmentDetailPanels.Values)
            {
                panel.SetButtonInteractable(buttonsEnabled);
            }
        }
    }

    public void AddEquipmentDetailPanel(string equipmentName)
    {
        GameObject newPanel = Instantiate(equipmentDetailPanelTemplate.gameObject, gridPanel.transform);
        newPanel.SetActive(true);
        newPanel.GetComponent<EquipmentDetailPanel>().SetEquipment(equipmentName);
        equipmentDetailPanels[equipmentName] = newPanel.GetComponent<EquipmentDetailPanel>();
        newPanel.GetComponent<EquipmentDetailPanel>().SetButtonAction(EquipmentClicked);
        // A new panel is clickable only if buttons are enabled and either there is no predicate or
        // the predicate accepts the item's description.
        newPanel.GetComponent<EquipmentDetailPanel>().SetButtonInteractable(buttonsEnabled && (buttonEnabledFunc == null || buttonEnabledFunc(Equipment.GetDescriptions()[equipmentName])));
    }

    private void EquipmentClicked(string name)
    {
        equipmentClickedEvent.Invoke(name);
    }

    public void RemoveEquipmentDetailPanel(string equipmentName)
    {
        if (!equipmentDetailPanels.ContainsKey(equipmentName)) return;

        Destroy(equipmentDetailPanels[equipmentName].gameObject);
        equipmentDetailPanels.Remove(equipmentName);
    }

    void OnEnable()
    {
        IngameMainMenuHandler.escapableMenus.Add(this);
    }

    void OnDisable()
    {
        IngameMainMenuHandler.escapableMenus.Remove(this);
    }

    /// <summary>
    /// Hiding the overview makes OnDisable remove it from the escapable menus. It returns true only
    /// if it was visible.
    /// </summary>
    public bool Escape()
    {
        bool wasActive = gameObject.activeInHierarchy;
        gameObject.SetActive(false);
        return wasActive;
    }
}
