/*
 * Fills one row of the mod list with a mod's name, author and compatibility icons, and holds the
 * on/off toggle that ModOverviewPanel reads back when applying.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class ModDetailPanel : MonoBehaviour
{
    public Toggle activeToggle;
    public Text titleText;
    public Text authorText;
    public Image compatibleImage;
    public Image incompatibleImage;

    public ModInfo modInfo {
        get;
        private set;
    }

    public void Init(ModInfo modInfo)
    {
        activeToggle.isOn = modInfo.active;
        // Only mods marked Incompatible lock the toggle; any other compatibility value leaves it
        // switchable.
        activeToggle.interactable = (modInfo.compatibility != ModInfo.Compatibility.Incompatible);
        titleText.text = modInfo.name;
        authorText.text = Localization.GetText("author") + ": " + modInfo.author;
        // A compatibility value other than these two leaves both icons hidden.
        compatibleImage.gameObject.SetActive(modInfo.compatibility == ModInfo.Compatibility.Compatible);
        incompatibleImage.gameObject.SetActive(modInfo.compatibility == ModInfo.Compatibility.Incompatible);
        this.modInfo = modInfo;
    }

    public bool IsModActive()
    {
        return activeToggle.isOn;
    }
}
