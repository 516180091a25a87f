/*
 * Draws a profession level as three stars, where level n fills the first n. Level 2 shows full,
 * full, empty; level 3 or more fills all three, and 0 or less leaves all empty. NoJob hides the
 * stars.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SkillLevelDisplay : MonoBehaviour
{
	public Sprite starFull;
	public Sprite starEmpty;
	public Image image1;
	public Image image2;
	public Image image3;

	private void Start()
	{
	}

	/// <summary>
	/// Reads the colonist's level for the given profession and passes it to the overload below.
	/// </summary>
	public void UpdateUI(HumanAI human, ProfessionType type)
	{
		UpdateUI(type, human.profession.GetProfessionLevel(type));
	}

	public void UpdateUI(ProfessionType type, int level)
	{
		if (type == ProfessionType.NoJob)
		{
			image1.gameObject.SetActive(false);
			image2.gameObject.SetActive(false);
			image3.gameObject.SetActive(false);
			return;
		}

		image1.gameObject.SetActive(true);
		image2.gameObject.SetActive(true);
		image3.gameObject.SetActive(true);
		image1.sprite = (level > 0) ? starFull : starEmpty;
		image2.sprite = (level > 1) ? starFull : starEmpty;
		image3.sprite = (level > 2) ? starFull : starEmpty;
	}
}
