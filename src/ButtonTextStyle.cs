/*
 * Dims a text label to half alpha whenever its parent's Button is not interactable. It polls each
 * frame but recolors only when that state changes.
 */
using UnityEngine;
using UnityEngine.UI;
 
[RequireComponent(typeof(Text))]
public class ButtonTextStyle : MonoBehaviour {
	
	bool wasInteractable = false;

	void Start() {
		UpdateColor();
	}

	void Update() {
		if (wasInteractable != IsInteractable()) {
			UpdateColor();
		}
	}

	public void UpdateColor() {
		Color c = GetComponent<Text>().color;
		c.a = IsInteractable() ? 1f : 0.5f;
		GetComponent<Text>().color = c;
		wasInteractable = IsInteractable();
	}

	bool IsInteractable() {
		// Requires the parent object to carry a Button.
		return transform.parent.gameObject.GetComponent<Button>().IsInteractable();
	}
}
