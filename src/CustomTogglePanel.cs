/*
 * Builds a list of labelled toggles from a hidden template and forwards user changes to a callback
 * with the toggle's index and new state. SetValues pushes states into the existing toggles in
 * order and ignores any extra values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CustomTogglePanel : MonoBehaviour {

	public Toggle templateToggle;

	private List<string> entries = new List<string>();
	private List<GameObject> toggles = new List<GameObject>();
	private Action<int, bool> onClickAction;
	private int uiChangeFrame = -1;

	private void Start() {
		UpdateUI();
	}

	public void SetEntries(List<string> entries, Action<int, bool> onClickAction) {
		this.entries = entries;
		this.onClickAction = onClickAction;
		UpdateUI();
	}

	public void SetValues(List<bool> values) {
		int i = 0;
		foreach (var value in values) {
			if (i >= toggles.Count)
				return;
			toggles[i].GetComponent<Toggle>().isOn = value;
			i++;
		}
	}

	private void UpdateUI() {
		foreach (var toggle in toggles) {
			Destroy(toggle);
		}
		toggles.Clear();
		templateToggle.gameObject.SetActive(false);
		// Changes that fire within three frames of a rebuild are not passed to the callback, so
		// setup of the new toggles' initial state stays silent.
		uiChangeFrame = Time.frameCount;
		
		int i = 0;
		foreach (var entry in entries) {
			GameObject toggle = Instantiate(templateToggle.gameObject);
			toggle.transform.Find("Label").gameObject.GetComponent<Text>().text = entry;
			toggle.transform.SetParent(transform, false);
			toggle.SetActive(true);
			toggles.Add(toggle);
			
			int localI = i;
			toggle.GetComponent<Toggle>().onValueChanged.AddListener(a => {
				if (Time.frameCount - uiChangeFrame > 3)
					onClickAction(localI, toggle.GetComponent<Toggle>().isOn);
			});
			i++;
		}
	}
}
