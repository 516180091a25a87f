/*
 * Plays one UI sound when a pointer goes down on this object and another when it comes up, but
 * only while the attached control can be pressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonSoundEvent : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

	public UISound buttonDown;
	public UISound buttonUp;

	public void OnPointerDown (PointerEventData eventData) {
		if (IsPressable())
			UIAudioSource.PlayAudioClip(buttonDown);
	}

	public void OnPointerUp(PointerEventData eventData) {
		if (IsPressable())
			UIAudioSource.PlayAudioClip(buttonUp);
	}

	/// <summary>
	/// A ToggleButton on the same object takes precedence over a Button. With neither component
	/// present, the sounds always play.
	/// </summary>
	public bool IsPressable() {
		if (GetComponent<ToggleButton>() != null)
			return GetComponent<ToggleButton>().isPressable;
		if (GetComponent<Button>() != null)
			return GetComponent<Button>().IsInteractable();

		return true;
	}
}
