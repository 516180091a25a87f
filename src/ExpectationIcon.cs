/*
 * An icon for one colonist expectation. Its background colour shows how well the expectation is
 * satisfied, and it is greyed out with a neutral grey when the expectation does not apply to the
 * human.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[RequireComponent(typeof(GreyablePanel))]
[RequireComponent(typeof(TooltipHoverable))]
public class ExpectationIcon : MonoBehaviour
{
    /// <summary>
    /// Good and Awesome share the same green. A satisfaction level missing from this table would
    /// throw on lookup.
    /// </summary>
    static readonly Dictionary<Expectation.SatisfactionLevel, Color> backgroundColors = new Dictionary<Expectation.SatisfactionLevel, Color>() {
            { Expectation.SatisfactionLevel.Bad, new Color(0.713f, 0.227f, 0.249f) }, // red
            { Expectation.SatisfactionLevel.Insufficient, new Color(0.721f, 0.631f, 0.356f) }, // yellow
            { Expectation.SatisfactionLevel.Good, new Color(0.272f, 0.448f, 0.266f) }, // green
            { Expectation.SatisfactionLevel.Awesome, new Color(0.272f, 0.448f, 0.266f) }, // green
        };

    public Type expectationType { get; private set; }

    public void SetExpectationActive(bool active)
    {
        GetComponent<GreyablePanel>().SetGreyedOut(!active);
    }

    /// <summary>
    /// IsActive is called twice, once for greying out and once to choose between the satisfaction
    /// colour and the fixed grey.
    /// </summary>
    public void UpdateExpectation(Expectation expectation, HumanAI human)
    {
        expectationType = expectation.GetType();
        SetExpectationActive(expectation.IsActive(human));

        GetComponent<TooltipHoverable>().Init(expectation.GetDisplayTitle(), expectation.GetFullfillmentDescription());

        if (expectation.IsActive(human))
        {
            GetComponent<Image>().color = backgroundColors[expectation.GetSatisfactionLevel()];
        }
        else
        {
            GetComponent<Image>().color = new Color(0.3f, 0.3f, 0.3f);
        }

    }
}
