/*
 * Builds a list of toggle buttons from pairs: each pair's second value is the label, and its first
 * value is the code GetSelectedCode returns. Init may run only once; a second call throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GodModePlaceableSelect : MonoBehaviour
{
    public ToggleButtonGroup toggleButtonGroup;
    public ToggleButton toggleButtonTemplate;

    private List<Pair<string, string>> selectables;

    public void Start()
    {
        // The template stays hidden; clones made in Init are activated one by one.
        toggleButtonTemplate.gameObject.SetActive(false);
    }

    public void Init(List<Pair<string, string>> selectables)
    {
        if (this.selectables != null)
        {
            throw new Exception("reinitialization impossible");
        }

        this.selectables = selectables;
        foreach (var selectable in selectables)
        {
            var button = Instantiate(toggleButtonTemplate.gameObject, toggleButtonGroup.transform);
            button.transform.GetChild(0).gameObject.GetComponent<Text>().text = selectable.second;
            button.SetActive(true);
        }
        toggleButtonGroup.ResetButtons();
    }

    public string GetSelectedCode()
    {
        // Button numbers 0 and 1 both map to the first pair, and any n above that maps to pair n -
        // 1.
        return selectables[Mathf.Max(0, toggleButtonGroup.selectedButton - 1)].first;
    }
}
