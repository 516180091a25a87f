/*
 * Detail panel for the selected piece of furniture. It shows the name and icon, picks at most one
 * sub-panel (production, immigration, sleeping spot, equipment storage, custom text or party) and
 * sets the panel width to match. Each frame it clears the game mode once the furniture is gone or
 * invalid. When the factory reports a build, the selection is refreshed so a finished build shows
 * its sub-panel. Escape and the destroy button both reset the game mode to None.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class FurnitureStatusPanel : MonoBehaviour, EscapableMenu
{
    public Image icon;
    public Text title;
    public GameObject productionPanel;
    public GameObject immigrationPanel;
    public GameObject sleepingspotPanel;
    public GameObject equipmentStoragePanel;
    public GameObject customTextPanel;
    public GameObject partyPanel;
    public GameObject productionSelectionPanel;
    public Button destroyFurnitureButton;
    public FurnitureFactory furnitureFactory;

    private Furniture furniture;

    void Start()
    {
        destroyFurnitureButton.onClick.AddListener(DestroySelectedFurniture);
        furnitureFactory.onFurnitureBuilt.AddListener(FurnitureBuilt);
        productionSelectionPanel.SetActive(false);
    }

    /// <summary>
    /// A missing or invalid selection sets the game mode to None.
    /// </summary>
    void Update()
    {
        if (furniture == null || !furniture.IsValid())
        {
            GameState.Instance.gameMode = GameMode.None;
        }
    }

    /// <summary>
    /// Only refreshes when the built furniture is the one on display.
    /// </summary>
    private void FurnitureBuilt(Furniture furniture)
    {
        if (this.furniture == furniture)
            SetSelectedFurniture(furniture);
    }

    public void SetSelectedFurniture(Furniture furniture)
    {
        // A null selection hides the panel and forgets the furniture.
        if (furniture == null)
        {
            gameObject.SetActive(false);
            this.furniture = null;
            return;
        }
        this.furniture = furniture;

        FurnitureDescription desc = furniture.GetDescription();

        title.text = furniture.GetDisplayName();
        furniture.GetDisplayIconName();

        if (furniture.HasModule<InteractionIconModule> ())
            icon.sprite = furniture.GetModule<InteractionIconModule>().GetIconBig();
        else
            icon.sprite = desc.GetBigSprite();

        bool furnitureIsBuilt = furniture.IsBuilt();
        bool playerCanChangeProduction = furniture.GetModule<ProductionModule>() != null && furniture.GetModule<ProductionModule>().PlayerCanChangeProduction();
        bool isSelectionTower = furniture.GetModule<AttentionModule>() != null;
        // Sleeping spots and equipment storage count only for colony-owned furniture that also has
        // an OwnershipModule.
        bool isSleepingSpot = furniture.GetModule<SleepModule>() != null && furniture.GetModule<OwnershipModule>() != null && furniture.faction != null && furniture.faction.GetFactionType() == FactionType.Colony;
        bool isEquipmentStorage = furniture.GetModule<EquipmentStorageModule>() != null && furniture.GetModule<OwnershipModule>() != null && furniture.faction != null && furniture.faction.GetFactionType() == FactionType.Colony;
        bool customText = furniture.GetCustomText() != null;
        bool hasPartyModule = furniture.HasModule<PartyModule>();

        // The first match in this order wins and sets the width: production 1330, immigration 890,
        // sleeping spot 620, equipment storage 560, custom text 790, party 670, and 620 for
        // everything else, including unbuilt furniture.
        if (furnitureIsBuilt && playerCanChangeProduction)
        {
            ProductionModule production = furniture.GetModule<ProductionModule>();
            productionPanel.GetComponent<ProductionPanel>().SetProductionModule(production);
            GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 1330);
        }
        else if (furnitureIsBuilt && isSelectionTower)
        {
            GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 890);
        }
        else if (furnitureIsBuilt && isSleepingSpot)
        {
            sleepingspotPanel.GetComponent<SleepingspotPanel>().Init(furniture.GetModule<OwnershipModule>());
            GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 620);
        }
        else if (furnitureIsBuilt && isEquipmentStorage)
        {
            equipmentStoragePanel.GetComponent<EquipmentStoragePanel>().SetEquipmentStorageModule(furniture.GetModule<EquipmentStorageModule>());
            GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 560);
        }
        else if (furnitureIsBuilt && customText)
        {
            customTextPanel.transform.GetChild(0).GetComponent<Text>().text = furniture.GetCustomText();
            GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 790);
        }
        else if (furnitureIsBuilt && hasPartyModule)
        {
            partyPanel.GetComponent<PartyPanel>().SetPartyModule(furniture.GetModule<PartyModule>());
            GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 670);
        }
        else
        {
            GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 620);
        }


        // An unbuilt piece shows none of the sub-panels.
        productionPanel.SetActive(furnitureIsBuilt && playerCanChangeProduction);
        immigrationPanel.SetActive(furnitureIsBuilt && isSelectionTower);
        sleepingspotPanel.SetActive(furnitureIsBuilt && isSleepingSpot);
        equipmentStoragePanel.SetActive(furnitureIsBuilt && isEquipmentStorage);
        customTextPanel.SetActive(furnitureIsBuilt && customText);
        partyPanel.SetActive(furnitureIsBuilt && hasPartyModule);
        
        // The flags are counted whether or not the furniture is built. Two or more throw here,
        // after the panels above were already switched.
        if ((playerCanChangeProduction ? 1 : 0) + (isSelectionTower ? 1 : 0) + (isSleepingSpot ? 1 : 0) +
            (isEquipmentStorage ? 1 : 0) + (customText ? 1 : 0) + (hasPartyModule ? 1 : 0) > 1)
        {
            throw new Exception("Furniture doesn't support multiple FurnitureStatusPanels");
        }

        Vector2 titleOffset = title.GetComponent<RectTransform>().offsetMax;
        // The title's right edge moves in to -60 for movable furniture, which also shows the
        // destroy button, and to -20 otherwise.
        titleOffset = new Vector2(desc.movable ? -60 : -20, titleOffset.y);
        title.GetComponent<RectTransform>().offsetMax = titleOffset;

        destroyFurnitureButton.gameObject.SetActive(desc.movable);
    }

    private void DestroySelectedFurniture()
    {
        if (furniture != null)
        {
            furniture.Destroy();
            GameState.Instance.gameMode = GameMode.None;
        }
    }

    private void OnEnable()
    {
        // While enabled, the panel is in the escapable-menu list, so Escape can deselect it.
        IngameMainMenuHandler.escapableMenus.Add(this);
    }

    public bool Escape()
    {
        // Reports true only when there was a mode to leave.
        bool escaped = GameState.Instance.gameMode != GameMode.None;
        GameState.Instance.gameMode = GameMode.None;
        return escaped;
    }

    private void OnDisable()
    {
        IngameMainMenuHandler.escapableMenus.Remove(this);
    }
}
