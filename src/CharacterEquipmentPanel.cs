/*
 * Shows a character's equipped action item and clothing, plus four storage slots for tools,
 * clothes, weapons and armor. UpdateHuman stores the human that the storage slots and the remove
 * handlers use, while UpdateUI reads equipped items from its own argument. The storage part of
 * UpdateUI reads the stored field, so UpdateHuman must be called before UpdateUI. Equipped slots
 * are rebuilt only when the item name or control mode changes, and storage slots are rebuilt on
 * every call.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterEquipmentPanel : MonoBehaviour {

    private HumanAI human;
    public Text weaponNameText;
    public Text armorNameText;
    public Image equippedWeaponToolImage;
    public Image equippedClothingArmorImage;
    public Image toolImage;
    public Image clothingImage;
    public Image weaponImage;
    public Image armorImage;
    public TooltipHoverable toolTooltip;
    public TooltipHoverable clothingTooltip;
    public TooltipHoverable weaponTooltip;
    public TooltipHoverable armorTooltip;
    public Text weaponDamageText;
    public Text armorProtectionText;
    public Sprite noToolSprite;
    public Sprite noWeaponSprite;
    public Sprite noClothingSprite;
    public Sprite noArmorSprite;
    public Sprite defaultWeaponSprite;
    public Sprite defaultClothingSprite;
    public Color equippedDefaultSpriteColor;
    public Color defaultSpriteColor;

    private ControlMode lastControlMode;
    /// <summary>
    /// Start value differs from null, so the first UpdateUI call with nothing equipped still enters
    /// the refresh branch.
    /// </summary>
    private string lastWeaponName = "abc";
    private string lastArmorName = "abc";

    // Use this for initialization
    void Start () {
        equippedWeaponToolImage.DisableSpriteOptimizations();
        equippedClothingArmorImage.DisableSpriteOptimizations();

        toolImage.DisableSpriteOptimizations();
        clothingImage.DisableSpriteOptimizations();
        weaponImage.DisableSpriteOptimizations();
        armorImage.DisableSpriteOptimizations();
    }

    /// <summary>
    /// Sets a TakeTool task on the human's own interactable at that interaction's default priority.
    /// ArmorRemoveButtonClicked below does the same with TakeClothes.
    /// </summary>
    private void WeaponRemoveButtonClicked()
    {
        human.SetCurrentTask(new InteractionInfo(Interaction.TakeTool, human.GetInteractable(), null, false, InteractionPanel.GetInteractionDefaultPriority(Interaction.TakeTool)), false);
    }

    private void ArmorRemoveButtonClicked()
    {
        human.SetCurrentTask(new InteractionInfo(Interaction.TakeClothes, human.GetInteractable(), null, false, InteractionPanel.GetInteractionDefaultPriority(Interaction.TakeClothes)), false);
    }

    public void UpdateHuman(HumanAI human)
    {
        this.human = human;
    }

    /// <summary>
    /// The human argument drives the equipped slots, and the stored human drives the storage slots.
    /// </summary>
    public void UpdateUI(HumanAI human)
    {
        string weaponName = human.equipmentSet.actionEquipment == null ? null : human.equipmentSet.actionEquipment.equipmentName;
        // The control mode is part of the check because the empty-slot sprite depends on it, so
        // switching modes with nothing equipped still swaps the sprite.
        if (weaponName != lastWeaponName || human.controlMode != lastControlMode)
        {
            lastWeaponName = weaponName;

            if (weaponName == null)
            {
                weaponNameText.text = Localization.GetText("tool");
                // Civilian mode shows the empty-tool sprite, and any other mode shows the
                // empty-weapon sprite.
                equippedWeaponToolImage.overrideSprite = human.controlMode == ControlMode.Civilian ? noToolSprite : noWeaponSprite;
                equippedWeaponToolImage.color = equippedDefaultSpriteColor;
                weaponDamageText.text = Localization.GetText("damage") + ":";
                // Grey text marks the empty slot, and the white text in the other branch resets
                // it.
                weaponDamageText.color = new Color(0.3f, 0.3f, 0.3f);
                // Init with nulls clears the tooltip left over from the last equipped item.
                equippedWeaponToolImage.GetComponent<TooltipHoverable>().Init(null, null);
            }
            else
            {
                ActionEquipmentDescription weaponDescription = human.equipmentSet.actionEquipment.GetDescription() as ActionEquipmentDescription;
                weaponNameText.text = weaponDescription.GetDisplayName();
                equippedWeaponToolImage.overrideSprite = weaponDescription.GetSprite();
                equippedWeaponToolImage.color = Color.white;
                weaponDamageText.text = weaponDescription.GetDamageProtectionText();
                weaponDamageText.color = Color.white;
                equippedWeaponToolImage.GetComponent<TooltipHoverable>().Init(weaponDescription.GetDisplayName(), weaponDescription.GetDescriptionText());
            }
        }

        string armorName = human.equipmentSet.clothingEquipment == null ? null : human.equipmentSet.clothingEquipment.equipmentName;
        // Same caching as the weapon slot, keyed on the clothing name and control mode.
        if (armorName != lastArmorName || human.controlMode != lastControlMode)
        {
            lastArmorName = armorName;

            if (armorName == null)
            {
                armorNameText.text = Localization.GetText("clothing");
                // Civilian mode shows the empty-clothing sprite, and any other mode shows the
                // empty-armor sprite.
                equippedClothingArmorImage.overrideSprite = human.controlMode == ControlMode.Civilian ? noClothingSprite : noArmorSprite;
                equippedClothingArmorImage.color = equippedDefaultSpriteColor;
                armorProtectionText.text = Localization.GetText("protection") + ":";
                armorProtectionText.color = new Color(0.3f, 0.3f, 0.3f);
                equippedClothingArmorImage.GetComponent<TooltipHoverable>().Init(null, null);
            }
            else
            {
                ClothingEquipmentDescription clothingDescription = human.equipmentSet.clothingEquipment.GetDescription() as ClothingEquipmentDescription;
                armorNameText.text = clothingDescription.GetDisplayName();
                equippedClothingArmorImage.overrideSprite = clothingDescription.GetSprite();
                equippedClothingArmorImage.color = Color.white;
                armorProtectionText.text = clothingDescription.GetDamageProtectionText();
                armorProtectionText.color = Color.white;
                equippedClothingArmorImage.GetComponent<TooltipHoverable>().Init(clothingDescription.GetDisplayName(), clothingDescription.GetDescriptionText());
            }
        }

        // Updated only after both checks, so the weapon and armor checks compare against the same
        // previous mode. Updating it earlier would hide a mode change from the armor check.
        lastControlMode = human.controlMode;

        UpdateStorageSprite(toolImage, toolTooltip, OwnershipCategory.ToolStorage, noToolSprite);
        UpdateStorageSprite(clothingImage, clothingTooltip, OwnershipCategory.ClothesStorage, noClothingSprite);
        UpdateStorageSprite(weaponImage, weaponTooltip, OwnershipCategory.WeaponStorage, noWeaponSprite);
        UpdateStorageSprite(armorImage, armorTooltip, OwnershipCategory.ArmorStorage, noArmorSprite);
    }

    /// <summary>
    /// Three states: with no owned storage it shows the default sprite tinted, with a prompt to
    /// take ownership; with owned but empty storage it shows the furniture's sprite and a prompt to
    /// choose equipment; with stored equipment it shows that item's sprite and long description.
    /// </summary>
    private void UpdateStorageSprite(Image image, TooltipHoverable tooltip, OwnershipCategory category, Sprite defaultSprite)
    {
        bool noOwner = human.GetOwnedStuff(category) == null;
        // The category enum name is used as the localization key for the tooltip title.
        string name = Localization.GetText(category.ToString());
        if (noOwner)
        {
            image.overrideSprite = defaultSprite;
            image.color = defaultSpriteColor;
            tooltip.Init(name, Localization.GetText("takeOwnershipOfStorageFurniture"));
        }
        else
        {
            Furniture ownedFurniture = human.GetOwnedStuff(category).parent;
            // Assumes the owned furniture has an EquipmentStorageModule.
            Equipment equipmentInStorage = ownedFurniture.GetModule<EquipmentStorageModule>().equipment;
            if (equipmentInStorage == null)
            {
                image.overrideSprite = ownedFurniture.GetDescription().GetSprite();
                tooltip.Init(name, Localization.GetText("selectEquipmentInStorageFurniture"));
            }
            else
            {
                image.overrideSprite = equipmentInStorage.GetDescription().GetSprite();
                tooltip.Init(name, equipmentInStorage.GetDescription().GetLongDescriptionText());
            }
            // Clears the defaultSpriteColor tint in both owned states.
            image.color = Color.white;
        }
    }

}
