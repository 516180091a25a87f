/*
 * Shows one colonist's starting configuration at a time: name, portrait render texture, trait
 * labels with tooltips, and a row per profession with its level. The shown index comes from the
 * portrait toggle group or from SwitchToHuman. The randomize button rerolls that colonist through
 * the crew manager, and every change rebuilds the whole display from
 * CrewConfigManager.configurations.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CrewSelectPanel : MonoBehaviour
{
    public Canvas canvas;
    public CrewConfigManager crewConfigManager;
    /// <summary>
    /// Indexed with the same colonist index as CrewConfigManager.configurations, so the two must
    /// match in order and length.
    /// </summary>
    public RenderTexture[] humanTextures;
    public Text nameText;
    public RawImage bigImage;
    public GameObject traitList;
    public GameObject traitTemplate;
    public GameObject experienceList;
    public GameObject experienceTemplate;
    public ToggleButtonGroup portraitButtonGroup;
    public Button randomizeButton;

    private int currentHumanIndex = 0;

    private void Start()
    {
        traitTemplate.SetActive(false);
        experienceTemplate.SetActive(false);
        SwitchToHuman(currentHumanIndex);

        portraitButtonGroup.onButtonPressed.AddListener(SwitchToHumanDepeningOnButton);
        randomizeButton.onClick.AddListener(RandomizeHuman);
    }
    
    public void SwitchToHuman(int index)
    {
        currentHumanIndex = index;
        UpdateUI();
    }

    /// <summary>
    /// The group's selected button index is used directly as the colonist index, so portrait
    /// buttons must be in colonist order.
    /// </summary>
    private void SwitchToHumanDepeningOnButton()
    {
        int pressedButton = portraitButtonGroup.selectedButton;
        SwitchToHuman(pressedButton);
    }

    public void RandomizeHuman()
    {
        crewConfigManager.RandomizeColonist(currentHumanIndex);
        UpdateUI();
    }

    /// <summary>
    /// Instances created by the last UpdateUI. They are destroyed and the lists emptied before each
    /// rebuild, so rows never pile up.
    /// </summary>
    List<GameObject> traits = new List<GameObject>();
    List<GameObject> experienceRows = new List<GameObject>();

    private void UpdateUI()
    {
        HumanConfiguration configuration = CrewConfigManager.configurations[currentHumanIndex];

        nameText.text = configuration.firstName + " " + configuration.lastName;
        bigImage.texture = humanTextures[currentHumanIndex];

        //UPDATE TRAIT LIST

        foreach (var t in traits)
        {
            Destroy(t);
        }
        traits.Clear();

        foreach (var traitType in configuration.traitSet.traits)
        {
            var traitInstance = Instantiate(traitTemplate);

            var title = TraitSet.GetTraitTitle(traitType, configuration.gender);
            var description = TraitSet.GetTraitDescription(traitType);
            // Replaces the firstName key with the colonist's first name, and the gender is passed
            // along to the substitution.
            description = Helper.SubstituteText(description, new Dictionary<string, string>
            {
                { "firstName", configuration.firstName }
            }, configuration.gender);
            traitInstance.GetComponent<Text>().text = title;

            traitInstance.transform.SetParent(traitList.transform, false);

            // The trait template gets its tooltip component added per instance, whereas the
            // experience template already carries one.
            var hoverComponent = traitInstance.AddComponent<TooltipHoverable>();
            hoverComponent.Init(title, description);

            traitInstance.SetActive(true);
            traits.Add(traitInstance);
        }

        //UPDATE PROFESSION LIST

        foreach (var t in experienceRows)
        {
            Destroy(t);
        }
        experienceRows.Clear();

        // Iterates every ProfessionType value except NoJob, so each profession gets a row without
        // changes here.
        foreach(ProfessionType profession in System.Enum.GetValues(typeof(ProfessionType)))
        {
            if (profession != ProfessionType.NoJob)
            {
                var level = configuration.profession.GetProfessionLevel(profession);

                GameObject experienceRow = Instantiate(experienceTemplate);

                experienceRow.transform.Find("Text").GetComponent<Text>().text = Profession.GetProfessionName(profession);
                experienceRow.GetComponent<TooltipHoverable>().Init(Profession.GetProfessionName(profession), Profession.GetProfessionDescription(profession));

                experienceRow.transform.Find("SkillLevelDisplay").GetComponent<SkillLevelDisplay>().UpdateUI(profession, level);

                //parent should be set after all changes to the gameobject are made to avoid the widget resizing
                experienceRow.transform.SetParent(experienceList.transform, false);

                experienceRow.SetActive(true);
                experienceRows.Add(experienceRow);
            }
        }
    }
}
