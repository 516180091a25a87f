/*
 * A panel for one equipment storage module, such as a tool or weapon rack. It shows the rack's
 * owner and stored item, and uses EquipmentOverview to pick an item to put into it. While the
 * panel is enabled, it registers with the overview so that clicks there call EquipmentSelected.
 * Only items whose storageShape the module has a transform for are clickable. Update redraws the
 * owner and item only when they differ from the cached values.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class EquipmentStoragePanel : MonoBehaviour
{
    public EquipmentOverview equipmentOverview;

    public Text titleText;
    public Image equipmentImage;
    public Button equipmentClearButton;
    public RawImage ownerIcon;
    public Text ownerNameText;
    public Texture noOwnerTexture;
    public Sprite noToolSprite;
    public Sprite noWeaponSprite;
    public Sprite noClothingSprite;
    public Sprite noArmorSprite;
    public Color emptyIconColor;

    /// <summary>
    /// These hold the last drawn item name and owner, so the icons and texts are rebuilt only when
    /// they change.
    /// </summary>
    private string equipmentCached;
    private HumanAI ownerCached;
    private EquipmentStorageModule equipmentStorageModule;
    private OwnershipModule ownershipModule;

    private void Start()
    {
        equipmentClearButton.onClick.AddListener(() => ClearEquipment());
    }

    /// <summary>
    /// This must run before UpdateUI does anything, because UpdateUI returns early while no module
    /// is set.
    /// </summary>
    public void SetEquipmentStorageModule(EquipmentStorageModule equipmentStorageModule)
    {
        this.equipmentStorageModule = equipmentStorageModule;
        this.ownershipModule = equipmentStorageModule.parent.GetModule<OwnershipModule>();
        titleText.text = GetTitleText(ownershipModule);

        // This lambda captures the module passed in, while the one in OnEnable reads the field
        // each time it runs.
        equipmentOverview.UpdateButtonEnabledFunc(x => equipmentStorageModule.storageTransforms.Keys.Contains(x.storageShape));

        UpdateUI(true, true);
    }

    private void OnEnable()
    {
        equipmentOverview.AddEquipmentClickedEventListener(EquipmentSelected,
            x => equipmentStorageModule.storageTransforms.Keys.Contains(x.storageShape));
    }

    private void OnDisable()
    {
        equipmentOverview.RemoveEquipmentClickedEventListener(EquipmentSelected);
    }

    /// <summary>
    /// The item goes into storage only if GameState accepts removing one unit from the colony's
    /// stock, i.e. AddEquipment with -1 returns true. The overview is then closed.
    /// </summary>
    public void EquipmentSelected(string equipmentName)
    {
        if (GameState.Instance.AddEquipment(equipmentName, -1))
        {
            equipmentStorageModule.PutInStorage(equipmentName);
            equipmentOverview.Escape();
        }
    }

    public void Update()
    {
        UpdateUI();
    }

    private void UpdateUI(bool forceOwnerUpdate = false, bool forceEquipmentUpdate = false)
    {
        // Returns early when no module is set yet or its parent object is no longer valid.
        if (equipmentStorageModule == null || !equipmentStorageModule.parent.IsValid()) return;

        if (ownerCached != ownershipModule.owner || forceOwnerUpdate)
        {
            ownerCached = ownershipModule.owner;
            if (ownerCached == null)
            {
                ownerIcon.texture = noOwnerTexture;
                ownerIcon.color = emptyIconColor;
                ownerNameText.text = Localization.GetText("noOwner");
            }
            else
            {
                ownerIcon.texture = ownerCached.iconTexture;
                ownerIcon.color = Color.white;
                ownerNameText.text = ownerCached.GetFullName();
            }
        }

        // The item is compared by name. An empty rack is represented as null both in the cache and
        // in this comparison.
        if (forceEquipmentUpdate || equipmentCached != (equipmentStorageModule.equipment == null ? null : equipmentStorageModule.equipment.equipmentName))
        {
            equipmentCached = equipmentStorageModule.equipment == null ? null : equipmentStorageModule.equipment.equipmentName;

            if (equipmentCached == null)
            {
                // Categories not listed here keep whatever placeholder sprite was set before.
                switch (ownershipModule.GetOwnershipCategory())
                {
                    case OwnershipCategory.ToolStorage:
                        equipmentImage.overrideSprite = noToolSprite;
                        break;
                    case OwnershipCategory.WeaponStorage:
                        equipmentImage.overrideSprite = noWeaponSprite;
                        break;
                    case OwnershipCategory.ClothesStorage:
                        equipmentImage.overrideSprite = noClothingSprite;
                        break;
                    case OwnershipCategory.ArmorStorage:
                        equipmentImage.overrideSprite = noArmorSprite;
                        break;
                }
                equipmentImage.color = emptyIconColor;
            }
            else
            {
                equipmentImage.overrideSprite = Equipment.GetDescriptions()[equipmentCached].GetSprite();
                equipmentImage.color = Color.white;
            }

            // The clear button is shown only while something is stored.
            equipmentClearButton.gameObject.SetActive(equipmentCached != null);
        }
    }

    private void ClearEquipment()
    {
        equipmentStorageModule.RemoveFromStorage();
    }

    /// <summary>
    /// The ownership category's enum name is used directly as the localization key for the title.
    /// </summary>
    public static string GetTitleText(OwnershipModule ownershipModule)
    {
        return Localization.GetText(ownershipModule.GetOwnershipCategory().ToString());
    }
}
