/*
 * Shows the current season's icon next to the following season's icon, with a bar for progress
 * through the season. Icons are swapped only when the season changes, and a tooltip describing
 * seasons is set up at Start.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(TooltipHoverable))]
public class SeasonDisplay : MonoBehaviour
{
	public Sprite spring;
	public Sprite summer;
	public Sprite autumn;
	public Sprite winter;

	public Image icon1;
	public Image icon2;
	public GameObject barPanel;

	private Season oldSeason;

	void Start()
	{
		// Passing true forces the icons to be set once, because oldSeason starts at the enum's
		// default and could already equal the current season.
		UpdateUI(true);

		GetComponent<TooltipHoverable>().Init(Localization.GetText("seasons"), Localization.GetText("seasonsDescription"));
	}

	private void Update()
	{
		UpdateUI(false);
	}

	private void UpdateUI(bool firstCalled)
	{
		barPanel.transform.localScale = new Vector3(SeasonManager.GetSeasonProgress(), 1, 1);

		Season season = SeasonManager.GetCurrentSeason();
		
		if ((oldSeason != season) || firstCalled)
		{
			oldSeason = season;

			// The second icon is the next season in the cycle; a value outside these four cases
			// leaves both icons unchanged.
			switch (season)
			{
			case Season.Spring:
				icon1.sprite = spring;
				icon2.sprite = summer;
				break;
			case Season.Summer:
				icon1.sprite = summer;
				icon2.sprite = autumn;
				break;
			case Season.Fall:
				icon1.sprite = autumn;
				icon2.sprite = winter;
				break;
			case Season.Winter:
				icon1.sprite = winter;
				icon2.sprite = spring;
				break;
			}
		}
	}
}
