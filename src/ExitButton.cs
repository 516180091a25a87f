/*
 * On click, hides the assigned panel if one is set, then invokes the configured event.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ExitButton : MonoBehaviour {

	void Start () {
		GetComponent<Button>().onClick.AddListener(ClosePanel);
	}

	public GameObject panelToClose;

	public UnityEvent action;

	private void ClosePanel() {
		if (panelToClose != null) {
			panelToClose.SetActive(false);
		}
		if (action != null)
			action.Invoke();
	}
}
