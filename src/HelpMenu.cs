/*
 * In-game help window with one content object per page, chosen by a category button group.
 * Enabling it pauses time and registers it as modal and escapable. Disabling it undoes both and
 * restores the earlier time state, but only if time is still paused. DisplayContent both shows the
 * window and switches the page, and it stores the index so Start can show that page.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HelpMenu : MonoBehaviour, ModalElement, EscapableMenu
{
    public ToggleButtonGroup categoryButtonGroup;
    public Button exitButton;
    public ToggleButton helpMenuOpenButton;
    public ScrollRect scrollRect;
    public PageInfo[] pageInfos;

    public TutorialManager tutorialManager;
    public TimeManager timeManager;

    [Serializable]
    public class PageInfo
    {
        public Page page;
        public GameObject contentObject;
    }

    public enum Page
    {
        None,
        Basics,
        Research,
        FoodProduction,
        Health,
        Immigration,
        Professions,
        Mood,
        Wishes
    }

    /// <summary>
    /// Time state saved on enable and restored on disable.
    /// </summary>
    private TimeState timeBeforeEnable;
    /// <summary>
    /// Index into pageInfos of the page to show; Start reads it.
    /// </summary>
    private int contentToDisplay;

    void Start()
    {
        exitButton.onClick.AddListener(Close);
        categoryButtonGroup.onButtonPressed.AddListener(CategoryChanged);
        categoryButtonGroup.SetIsPressed(0, true);
        DisplayContent(contentToDisplay);

        tutorialManager.HasOpenedHelpMenu();
        GameStatsCollector.LogGameEvent("openend_help_menu");
    }

    private void OnEnable()
    {
        timeBeforeEnable = timeManager.timeState;
        timeManager.SetTimeState(TimeState.Paused, false, false);
        IngameMainMenuHandler.escapableMenus.Add(this);
        ModalManager.SetModalElement(this);
    }
    
    /// <summary>
    /// Looks up the first entry with that Page and shows it. Returns false and changes nothing when
    /// no entry matches.
    /// </summary>
    public bool DisplayHelpPage(Page page)
    {
        for (int i = 0; i < pageInfos.Length; i++)
        {
            if (pageInfos[i].page == page)
            {
                DisplayContent(i);
                return true;
            }
        }

        return false;
    }

    private void DisplayContent(int categoryId)
    {
        contentToDisplay = categoryId;
        // Activating the window here runs OnEnable if it was closed, which pauses time.
        gameObject.SetActive(true);

        if (categoryId < 0 || categoryId >= pageInfos.Length)
            throw new Exception("HelpMenu: categoryId out of range: " + categoryId);

        for (int i = 0; i < pageInfos.Length; i++)
        {
            pageInfos[i].contentObject.SetActive(i == categoryId);

            if (i == categoryId)
            {
                // The scroll content takes the chosen page's height so the scroll range fits that
                // page.
                float height = pageInfos[i].contentObject.GetComponent<RectTransform>().sizeDelta.y;
                scrollRect.content.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            }
        }

        // Jumps back to the top, and rebuilds the layout now so the new size applies this frame.
        scrollRect.verticalNormalizedPosition = 1f;
        LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.GetComponent<RectTransform>());
    }

    private void CategoryChanged()
    {
        DisplayContent(categoryButtonGroup.selectedButton);
    }

    private void Close()
    {
        helpMenuOpenButton.SetIsPressed(false);
        gameObject.SetActive(false);
    }

    public bool Escape()
    {
        bool wasOpen = gameObject.activeInHierarchy;
        Close();
        // True only when the window was open and Close actually hid it.
        return wasOpen && !gameObject.activeInHierarchy;
    }

    private void OnDisable()
    {
        // If something changed the time state while the menu was open, that change is kept.
        if (timeManager.timeState == TimeState.Paused)
        {
            timeManager.SetTimeState(timeBeforeEnable, true, false);
        }
        
        ModalManager.SetNotModalElement(this);
        IngameMainMenuHandler.escapableMenus.Remove(this);
    }

    void ModalElement.Close()
    {
        Close();
    }
}
