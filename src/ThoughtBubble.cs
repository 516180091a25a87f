/*
 * Keeps a screen-space thought bubble over a tracked object and scales it by its distance from the
 * camera. It reveals three small bubbles and then the thought images in timed steps that repeat.
 * Init sets the sprites and the target and restarts the sequence. Once the target is destroyed,
 * the bubble destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThoughtBubble : MonoBehaviour {
	
	// Store the GameObject being tracked
	private GameObject goToTrack;
	private float displayTime = 0f;

	public float minScale = 0.5f;
	public float maxScale = 1.5f;
	public float nominalDistance = 20f;
	public float scaleSpeed = 1f;

	public Image thoughtImage1;
	public Image thoughtImage2;
	public Image bubbleImage1;
	public Image bubbleImage2;
	public Image bubbleImage3;
	public Vector3 objectSpaceOffset;
	public Vector3 screenSpaceOffset;

	public void Init(Sprite thoughtSprite1, Sprite thoughtSprite2, GameObject goToTrack) {
		thoughtImage1.gameObject.SetActive(thoughtSprite1 != null);
		thoughtImage1.sprite = thoughtSprite1;
		thoughtImage2.gameObject.SetActive(thoughtSprite2 != null);
		thoughtImage2.sprite = thoughtSprite2;
		this.goToTrack = goToTrack;
		bubbleImage1.enabled = false;
		bubbleImage2.enabled = false;
		bubbleImage3.enabled = false;
		displayTime = 0f;
	}

	// Update is called once per frame
	void Update() {
		if (goToTrack == null) {
			Destroy(gameObject);
			return;
		}

		var pos = goToTrack.transform.position + goToTrack.transform.rotation * objectSpaceOffset;

		// Scale with distance
		float distance = Vector3.Distance(pos, Camera.main.transform.position);
		distance = nominalDistance - distance;
		// Example: nominalDistance 20, an object 30 units away and scaleSpeed 1 give 1 +
		// (-10)(0.01) = 0.9, then clamped between minScale and maxScale.
		var scale = Mathf.Clamp((1f + distance * scaleSpeed * 0.01f), minScale, maxScale);
		transform.localScale = Vector3.one * scale;
		
		// Always points to creature, so we get a nice 2D flat look
		transform.position = Camera.main.WorldToScreenPoint(pos) + screenSpaceOffset * scale;

		// Time advances only while the game is not paused, and it uses unscaled time. The small
		// bubbles appear after 0.4, 0.7 and 1 second, and the cycle restarts after 3 seconds.
		if (Time.timeScale > 0) {
			displayTime += Time.unscaledDeltaTime;
			bubbleImage1.enabled = displayTime > 0.4f;
			bubbleImage2.enabled = displayTime > 0.7f;
			bubbleImage3.enabled = displayTime > 1f;
			thoughtImage1.gameObject.SetActive(bubbleImage3.enabled && thoughtImage1.sprite != null);
			thoughtImage2.gameObject.SetActive(bubbleImage3.enabled && thoughtImage2.sprite != null);
		}
		if (displayTime > 3f) {
			displayTime = 0f;
		}
	}
}
