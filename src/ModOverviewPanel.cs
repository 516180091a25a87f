/*
 * Runs the mod list screen. Each time the panel is enabled it destroys the previous rows and
 * clones one ModDetailPanel row per mod from a hidden template, showing a placeholder when there
 * are no mods. Apply writes each row's toggle state to PlayerPrefs under "mod_" plus the mod name,
 * then quits the application. Cancel only returns the left menu to its idle state, and nothing is
 * stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ModOverviewPanel : MonoBehaviour
{
    public GameObject modPanelTemplate;
    public Transform modPanelParent;
    public GameObject modPanelPlaceholder;
    public Button openModFolderButton;
    public Button cancelButton;
    public Button applyButton;
    public MainMenuCanvas mainMenuCanvas;
    public List<GameObject> modPanels = new List<GameObject>();

    private void Start()
    {
        // The template stays inactive, so only its active clones show in the list.
        modPanelTemplate.SetActive(false);
        openModFolderButton.onClick.AddListener(new UnityAction(OpenModFolder));
        cancelButton.onClick.AddListener(new UnityAction(Cancel));
        applyButton.onClick.AddListener(new UnityAction(Apply));
        // Apply quits the application, so it is disabled while a game is running.
        applyButton.interactable = !mainMenuCanvas.IsIngame();
    }

    private void OnEnable()
    {
        // Rows are rebuilt on every enable, so the list matches the mods AssetBundleLoader reports
        // at that moment.
        foreach (var go in modPanels)
        {
            Destroy(go);
        }
        modPanels.Clear();

        var mods = AssetBundleLoader.GetMods();

        foreach (var m in mods)
        {
            GameObject modGO = Instantiate(modPanelTemplate, modPanelParent);
            var modDetails = modGO.GetComponent<ModDetailPanel>();
            modDetails.Init(m);
            modGO.SetActive(true);
            modPanels.Add(modGO);
        }

        this.modPanelPlaceholder.SetActive(!mods.Any<ModInfo>());
    }

    private void OpenModFolder()
    {
        string modFolder = AssetBundleLoader.GetModFolder();
        if (!Directory.Exists(modFolder))
        {
            Directory.CreateDirectory(modFolder);
        }
        // Explorer expects backslashes, and "/select," opens the parent folder with the mod folder
        // selected.
        modFolder = modFolder.Replace("/", "\\");
        System.Diagnostics.Process.Start("explorer.exe", "/select," + modFolder);
    }

    private void Cancel()
    {
        mainMenuCanvas.leftPanel.SetMainMenuStateNothing();
    }

    private void Apply()
    {
        foreach (var modGO in modPanels)
        {
            var modDetails = modGO.GetComponent<ModDetailPanel>();
            bool isActive = modDetails.IsModActive();
            // The key is built from the mod name, so two mods with the same name share one entry.
            PlayerPrefs.SetInt("mod_" + modDetails.modInfo.name, isActive ? 1 : 0);
        }
        Application.Quit();
    }
}
