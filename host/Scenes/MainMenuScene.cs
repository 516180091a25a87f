// Builder of the scene "mainMenuBackground": the persistent services and the main menu.
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the main menu scene and, through BuildMenu, the menu tree that the gameplay scene reuses.
/// Build adds the persistent services only when no StatsCollector is among the scene objects. It
/// then adds a TestManager that takes the runTests flag, a UI audio source and the canvas.
/// BuildMenu creates the left panel's sub-panels and templates, lets AutoWire fill the rest, labels
/// the buttons, and hides five sub-panels before it returns the menu root.
/// </summary>
public static class MainMenuScene
{
    // Set by the start program's --tests option.
    public static bool runTests;

    public static void Build()
    {
        // The persistent services come with the first load only. Each has its own root, because
        // DontDestroyOnLoad keeps a whole root.
        if (!Wiring.SceneObjects().Any(go => go.GetComponent<StatsCollector>() != null))
        {
            // StatsCollector is the marker here: if one is present on a later load, these services
            // are taken to exist already.
            new GameObject("ExceptionReporter").AddComponent<ExceptionReporter>();
            new GameObject("StatsCollector").AddComponent<StatsCollector>();
            new GameObject("MusicManager").AddComponent<MusicManager>();
        }
        // A TestManager is made on every load, and each one takes the current runTests value set
        // by --tests.
        new GameObject("TestManager").AddComponent<TestManager>().runTests = runTests;
        var audio = new GameObject("UIAudioSource").AddComponent<UIAudioSource>();
        Transform canvas = Wiring.Canvas();
        BuildMenu(canvas);
        Wiring.Add<TranslatorsDashboard>(canvas, "TranslatorsDashboard");
        // AutoWire runs over the canvas and the audio root separately, because the audio source is
        // a root of its own outside the canvas.
        Wiring.AutoWire(canvas.gameObject);
        Wiring.AutoWire(audio.gameObject);
    }

    // The menu with its sub-panels under parent (the gameplay scene uses it as the in-game menu).
    public static MainMenuCanvas BuildMenu(Transform parent)
    {
        var menu = Wiring.Add<MainMenuCanvas>(parent, "MainMenuCanvas");
        var left = menu.leftPanel = Wiring.Add<MainMenuLeftPanel>(menu.transform, "leftPanel");
        left.gameObject.AddComponent<OnlineInfoDownloader>().leftPanel = left;

        Transform save = Wiring.Add<RectTransform>(left.transform, "savePanel");
        left.savePanel = save.gameObject;
        left.newSaveRow = Wiring.Add<RectTransform>(save, "newSaveRow").gameObject;
        left.newSaveNameInput = (InputField)Wiring.Widget(Wiring.Add<InputField>(left.newSaveRow.transform, "newSaveNameInput"));
        left.newSaveButton = (Button)Wiring.Widget(Wiring.Add<Button>(left.newSaveRow.transform, "newSaveButton"));
        left.saveErrorText = Wiring.Add<Text>(save, "saveErrorText");
        // saveList is made here only as the template's parent and is kept in no field.
        left.saveRowTemplate = Wiring.Add<SaveDetailPanel>(Wiring.Add<RectTransform>(save, "saveList"), "saveRowTemplate");
        left.saveRowTemplate.rightButton = (Button)Wiring.Widget(Wiring.Add<Button>(left.saveRowTemplate.transform, "rightButton"));
        // Find("Text") expects the button returned by Widget to hold a child named Text. Without
        // one, GetComponent on the null result throws a NullReferenceException.
        left.saveRowTemplate.buttonText = left.saveRowTemplate.rightButton.transform.Find("Text").GetComponent<Text>();

        left.settingsPanel = Wiring.Add<SettingsPanel>(left.transform, "settingsPanel");
        var keys = Wiring.Add<KeybindingsPanel>(left.transform, "keybindingsPanel");
        left.keybindingsPanel = keys.gameObject;
        // keyList exists only as the row template's parent, and keyText under the template is kept
        // in no field.
        keys.rowTemplate = (Button)Wiring.Widget(Wiring.Add<Button>(Wiring.Add<RectTransform>(keys.transform, "keyList"), "rowTemplate"));
        Wiring.Add<Text>(keys.rowTemplate.transform, "keyText");
        var mods = left.modOverviewPanel = Wiring.Add<ModOverviewPanel>(left.transform, "modOverviewPanel");
        mods.modPanelParent = Wiring.Add<RectTransform>(mods.transform, "modList");
        mods.modPanelTemplate = Wiring.Add<ModDetailPanel>(mods.modPanelParent, "modPanelTemplate").gameObject;
        var feedback = left.feedbackHandler = Wiring.Add<FeedbackHandler>(left.transform, "feedbackHandler");
        feedback.formPanel = Wiring.Add<RectTransform>(feedback.transform, "formPanel").gameObject;
        feedback.feedbackTypeGroup = Wiring.Group(feedback.formPanel.transform, "feedbackTypeGroup", "feedbackType_1", "feedbackType_2", "feedbackType_3");
        Wiring.WireInto(feedback, feedback.formPanel.transform, "feedbackText", "emailAddress", "greatButton", "okButton", "notokButton", "terribleButton");
        feedback.responsePanel = Wiring.Add<RectTransform>(feedback.transform, "responsePanel").gameObject;
        Wiring.WireInto(feedback, feedback.responsePanel.transform, "responseTitle", "responseText", "responseButton", "responseSmiley1", "responseSmiley2");
        // responseButton is assigned only by the WireInto call above, so that call must run first.
        feedback.responseButtonText = feedback.responseButton.transform.Find("Text").GetComponent<Text>();
        left.updatePanel = Wiring.Add<UpdatePanel>(left.transform, "updatePanel");
        left.customMessagePanel = Wiring.Add<RectTransform>(left.transform, "customMessagePanel").gameObject;
        left.customMessageImage = Wiring.Add<RawImage>(left.customMessagePanel.transform, "customMessageImage");
        // AutoWire must run before the labels. The buttons labelled below, from newGameButton to
        // the mod and update buttons, are not assigned anywhere in this method.
        Wiring.AutoWire(menu.gameObject);

        Wiring.Label(left.newGameButton, "newGame");
        Wiring.Label(left.saveButton, "saveGame");
        Wiring.Label(left.loadButton, "loadGame");
        Wiring.Label(left.settingsButton, "settings");
        Wiring.Label(left.modsButton, "mods");
        Wiring.Label(left.feedbackButton, "feedback");
        Wiring.Label(left.quitButton, "quit");
        Wiring.Label(left.newSaveButton, "save");
        Wiring.Label(left.settingsPanel.keybindingsButton, "keybindings");
        Wiring.Label(left.settingsPanel.cancelButton, "cancel");
        Wiring.Label(left.settingsPanel.applyButton, "apply");
        Wiring.Label(keys.applyButton, "apply");
        // Each setting is labelled with its field's name ("languageDropdown": "language").
        foreach (FieldInfo f in typeof(SettingsPanel).GetFields().Where(f => f.FieldType == typeof(Dropdown) || f.FieldType == typeof(Slider)))
        {
            // For example, languageDropdown becomes language, while a Slider field's name passes
            // unchanged unless it contains Dropdown. GetFields lists only public fields, so a
            // non-public setting gets no label.
            Wiring.Label((Component)f.GetValue(left.settingsPanel), f.Name.Replace("Dropdown", ""));
        }
        Wiring.Label(mods.openModFolderButton, "openModFolder");
        Wiring.Label(left.updatePanel.getCurrentVersionButton, "getCurrentVersion");
        Wiring.Label(mods.cancelButton, "cancel");
        Wiring.Label(mods.applyButton, "apply");
        // The sub-panels open from the button column.
        foreach (GameObject panel in new[] { left.savePanel, left.settingsPanel.gameObject, left.keybindingsPanel, mods.gameObject, feedback.gameObject })
        {
            // Only these five are hidden; updatePanel and customMessagePanel stay active. Find and
            // the screen and tree commands skip inactive objects, so a hidden panel can't be
            // reached until its button opens it.
            panel.SetActive(false);
        }
        return menu;
    }
}
