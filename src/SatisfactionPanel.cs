/*
 * A modal panel that lets the player spend a human's lifetime satisfaction points on one-off
 * boosts, on removing current traits and on adding allowed new ones. SetHuman must run before the
 * panel is enabled, because OnEnable reads the human's points and calls Reset. Reset rebuilds one
 * toggle row for each current trait and each allowed changeable trait. Every toggle calls
 * UpdatePoints, which recomputes the total cost and enables Confirm only when the points cover it.
 * Confirm spends the points, applies each pressed choice and closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class SatisfactionPanel : MonoBehaviour, ModalElement, EscapableMenu
{
    private HumanAI human;

    public ToggleButton maxHealthButton;
    public ToggleButton cureIllnessButton;
    public ToggleButton motivationBoostButton;
    public ToggleButton forgetBadThoughtsButton;

    public Transform activeTraitsList;
    public Transform availableTraitsList;

    public TraitSelection activeTraitSelectionTemplate;
    public TraitSelection availableTraitSelectionTemplate;

    List<TraitSelection> activeTraits = new List<TraitSelection>();
    List<TraitSelection> availableTraits = new List<TraitSelection>();

    public Text pointsText;
    public Text costText;
    public Button resetButton;
    public Button confirmButton;
    public Button exitButton;

    /// <summary>
    /// Point costs of the four boosts, also shown on their button labels. Each pressed boost adds
    /// its cost once; for example, max health plus motivation boost costs 3.
    /// </summary>
    const int maxHealthCost = 2;
    const int cureIllnessCost = 2;
    const int motivationBoostCost = 1;
    const int forgetBadThoughtsCost = 1;

    public void SetHuman(HumanAI human)
    {
        this.human = human;
    }

    /// <summary>
    /// Registers with the modal and escape handlers each time the panel is shown. OnDisable removes
    /// the escape registration, so the two stay paired through Close.
    /// </summary>
    void OnEnable()
    {
        ModalManager.SetModalElement(this);
        IngameMainMenuHandler.escapableMenus.Add(this);
        pointsText.text = human.wishManager.lifetimeSatisfactionPoints + " " + Localization.GetText("points");
        Reset();
    }

    void Start()
    {
        resetButton.onClick.AddListener(Reset);
        confirmButton.onClick.AddListener(Confirm);
        exitButton.onClick.AddListener(Close);

        maxHealthButton.pressedAction = UpdatePoints;
        cureIllnessButton.pressedAction = UpdatePoints;
        motivationBoostButton.pressedAction = UpdatePoints;
        forgetBadThoughtsButton.pressedAction = UpdatePoints;

        // Start runs after the first OnEnable, so the first Reset has already cloned rows before
        // these templates are hidden. The clones are activated explicitly, so hiding the templates
        // does not affect them.
        activeTraitSelectionTemplate.gameObject.SetActive(false);
        availableTraitSelectionTemplate.gameObject.SetActive(false);

        maxHealthButton.transform.GetChild(0).GetComponent<Text>().text = Localization.GetText("instantMaxHealth") + "\n(" + Localization.GetXPoints(maxHealthCost) + ")";
        cureIllnessButton.transform.GetChild(0).GetComponent<Text>().text = Localization.GetText("cureIllness") + "\n(" + Localization.GetXPoints(cureIllnessCost) + ")";
        motivationBoostButton.transform.GetChild(0).GetComponent<Text>().text = Localization.GetText("motivationBoost") + "\n(" + Localization.GetXPoints(motivationBoostCost) + ")";
        forgetBadThoughtsButton.transform.GetChild(0).GetComponent<Text>().text = Localization.GetText("forgetAllBadThoughts") + "\n(" + Localization.GetXPoints(forgetBadThoughtsCost) + ")";
    }

    /// <summary>
    /// Destroys the previous rows and unpresses every boost, so reopening the panel never carries
    /// over old selections.
    /// </summary>
    public void Reset()
    {
        foreach(TraitSelection t in activeTraits)
        {
            Destroy(t.gameObject);
        }
        activeTraits.Clear();
        foreach(TraitSelection t in availableTraits)
        {
            Destroy(t.gameObject);
        }
        availableTraits.Clear();

        maxHealthButton.SetIsPressed(false, false);
        cureIllnessButton.SetIsPressed(false, false);
        motivationBoostButton.SetIsPressed(false, false);
        forgetBadThoughtsButton.SetIsPressed(false, false);

        // One row for each trait the human has now. Pressing a row marks that trait for removal in
        // Confirm.
        foreach (TraitType traitType in human.traitSet.traits)
        {
            GameObject traitSelectGo = Instantiate(activeTraitSelectionTemplate.gameObject, activeTraitsList);
            traitSelectGo.SetActive(true);
            traitSelectGo.GetComponent<TraitSelection>().Init(traitType, human);
            traitSelectGo.GetComponent<TraitSelection>().button.pressedAction = UpdatePoints;
            activeTraits.Add(traitSelectGo.GetComponent<TraitSelection>());
        }


        // One row for each changeable trait that TraitSet.TraitAllowed accepts alongside the
        // current traits. The check uses the traits before any pending change. Pressing a row
        // marks that trait for adding.
        foreach (TraitType traitType in TraitSet.changableTraits.Where(x => TraitSet.TraitAllowed(x, human.traitSet.traits)))
        {
            GameObject traitSelectGo = Instantiate(availableTraitSelectionTemplate.gameObject, availableTraitsList);
            traitSelectGo.SetActive(true);
            traitSelectGo.GetComponent<TraitSelection>().Init(traitType, human);
            traitSelectGo.GetComponent<TraitSelection>().button.pressedAction = UpdatePoints;
            availableTraits.Add(traitSelectGo.GetComponent<TraitSelection>());
        }

        UpdatePoints();
    }

    public void UpdatePoints()
    {
        int points = GetCostPoints();
        // Equal points are enough. With 3 points, a cost of 3 is covered, while a cost of 4 turns
        // the cost text red and disables Confirm.
        bool costCovered = human.wishManager.lifetimeSatisfactionPoints >= points;
        costText.text = Localization.GetText("cost") + ": " + points + " " + Localization.GetText("points");
        costText.color = costCovered ? Color.white : new Color(1, 0.3f, 0.3f); 
        confirmButton.interactable = costCovered;
    }

    /// <summary>
    /// Sums the costs of all pressed toggles. Trait rows add their own points value as stored on
    /// the row.
    /// </summary>
    private int GetCostPoints()
    {
        int points = 0;
        if (maxHealthButton.isPressed)
        {
            points += maxHealthCost;
        }
        if(cureIllnessButton.isPressed)
        {
            points += cureIllnessCost;
        }
        if(motivationBoostButton.isPressed)
        {
            points += motivationBoostCost;
        }
        if (forgetBadThoughtsButton.isPressed)
        {
            points += forgetBadThoughtsCost;
        }
        
        foreach (TraitSelection trait in activeTraits)
        {
            if(trait.button.isPressed)
            {
                points += trait.points;
            }
        }
        foreach (TraitSelection trait in availableTraits)
        {
            if (trait.button.isPressed)
            {
                points += trait.points;
            }
        }
        return points;
    }

    public void Confirm()
    {
        // The cost is recomputed here rather than taken from the last display. Nothing is applied
        // unless UseLifetimeSatisfactionPoints reports success; on failure the panel stays open.
        bool spendPoints = human.wishManager.UseLifetimeSatisfactionPoints(GetCostPoints());

        if (spendPoints)
        {
            if (maxHealthButton.isPressed)
            {
                human.health = human.maxHealth;
            }
            if (cureIllnessButton.isPressed)
            {
                human.effectSet.RemoveEffect(Effect.Type.Flu, human);
            }
            if (motivationBoostButton.isPressed)
            {
                human.thoughtSet.MotivationBoost(human);
            }
            if (forgetBadThoughtsButton.isPressed)
            {
                human.thoughtSet.ForgetBadThoughts(human);
            }

            // Removals run before additions, and the human is passed to each call.
            foreach (TraitSelection trait in activeTraits)
            {
                if (trait.button.isPressed)
                {
                    human.traitSet.RemoveTrait(trait.trait, human);
                }
            }
            foreach (TraitSelection trait in availableTraits)
            {
                if (trait.button.isPressed)
                {
                    human.traitSet.AddTrait(trait.trait, human);
                }
            }


            Close();
        }
    }

    /// <summary>
    /// Returns true only when the panel was open and Close actually hid it, so an already hidden
    /// panel does not consume the escape.
    /// </summary>
    public bool Escape()
    {
        bool result = gameObject.activeInHierarchy;
        Close();
        return result && !gameObject.activeInHierarchy;
    }

    public void Close()
    {
        gameObject.SetActive(false);
        ModalManager.SetNotModalElement(this);
    }

    public void OnDisable()
    {
        IngameMainMenuHandler.escapableMenus.Remove(this);
    }
}
