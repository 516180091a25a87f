/*
 * Pops a happy or sad face above a colonist's head. TriggerHappy and TriggerSad show it only for
 * living colony members; Update then follows the head for three seconds and hides it once that
 * time has passed or the colonist dies. The position is moved through MyGizmo.SetWorldPos.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(MyGizmo))]
public class Smiley : MonoBehaviour
{
	public Sprite smileyGood;
	public Sprite smileyBad;
	public Image image;

	private Vector3 currentPos;
	private Vector3 currentVelocity;
	private float animationStartTime;

	public HumanAI targetHuman;
	
	private void Start()
	{
		image.gameObject.SetActive(false);
	}

	private void Update()
	{
		if (!targetHuman.alive)
		{
			image.gameObject.SetActive(false);
			return;
		}

		// The face hides once more than 3 seconds have passed since the trigger. One triggered at
		// time 10 disappears after time 13.
		if (Time.time - animationStartTime > 3)
		{
			image.gameObject.SetActive(false);
			return;
		}

		// SmoothDamp with 0.15 s smoothing makes the face trail the moving head instead of jumping
		// with it.
		currentPos = Vector3.SmoothDamp(currentPos, GetTargetPos(), ref currentVelocity, 0.15f);
		GetComponent<MyGizmo>().SetWorldPos(currentPos);
	}

	private Vector3 GetTargetPos()
	{
		// Sits 0.6 units above the ragdoll's head.
		return targetHuman.GetRagdoll().GetHeadPosition() + new Vector3(0, 0.6f, 0);
	}

	public void TriggerHappy()
	{
		if (targetHuman.faction.GetFactionType() != FactionType.Colony || !targetHuman.alive)
		{
			return;
		}
		image.gameObject.SetActive(true);
		image.GetComponent<Animator>().Play("PopIn");
		image.sprite = smileyGood;
		// Snapping to the head on trigger keeps the face from gliding over from where it last was.
		currentPos = GetTargetPos();
		animationStartTime = Time.time;
	}

	public void TriggerSad()
	{
		if (targetHuman.faction.GetFactionType() != FactionType.Colony || !targetHuman.alive)
		{
			return;
		}
		image.gameObject.SetActive(true);
		image.GetComponent<Animator>().Play("PopIn");
		image.sprite = smileyBad;
		currentPos = GetTargetPos();
		animationStartTime = Time.time;
	}
}
