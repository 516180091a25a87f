/*
 * Keeps a screen-space highlight over a tracked world object every frame and scales it by how
 * large the object appears on screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectTrackingHighlightable : Highlightable
{
	private ITransformObject trackObject;

	public void SetTrackObject(ITransformObject trackObject)
	{
		this.trackObject = trackObject;
	}

	public override void CustomUpdate()
	{
		if (this.trackObject == null || !this.trackObject.IsValid())
		{
			return;
		}
		Vector3 pos1 = Camera.main.WorldToScreenPoint(this.trackObject.GetPosition() + Vector3.up * 0.7f);
		Vector3 pos2 = Camera.main.WorldToScreenPoint(this.trackObject.GetPosition() + Vector3.up);
		this.transform.position = pos1;
		// The scale is 2% of the screen distance spanned by 0.3 world units, capped at 2. For
		// example, 40 pixels gives 0.8.
		this.hightlightGameObject.transform.localScale = Vector3.one * Mathf.Min(2f, (pos1 - pos2).magnitude * 0.02f);
	}
}
