/*
 * Creates one row for each listed resource under this object at Start, then copies each resource's
 * count from GameState into its row every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ResourcesPanel : MonoBehaviour
{
	public ResourcesPanelEntry template;

	private List<ResourcesPanelEntry> resourceEntries = new List<ResourcesPanelEntry>();

	private void Start()
	{
		template.gameObject.SetActive(false);

		// This list sets both which resources appear and their order.
		List<Resource> resources = new List<Resource>()
		{
			Resource.FoodRaw,
			Resource.FoodCooked,
			Resource.Wood,
			Resource.Stone,
			Resource.IronOre,
			Resource.HealingPlant,
			Resource.Medicine,
			Resource.HealingPotion,
			Resource.Cotton,
			Resource.Crystal,
			Resource.Scroll,
			Resource.Coins,
			Resource.Beer,
		};

		foreach (Resource res in resources)
		{
			GameObject entryObject = Instantiate(template.gameObject);
			entryObject.SetActive(true);
			entryObject.transform.SetParent(gameObject.transform, false);
			entryObject.GetComponent<ResourcesPanelEntry>().resource = res;

			// Icons are looked up by name as Sprites/<Resource>Icon.
			entryObject.GetComponent<ResourcesPanelEntry>().icon.sprite = Resources.Load<Sprite>("Sprites/" + res.ToString() + "Icon");

			resourceEntries.Add(entryObject.GetComponent<ResourcesPanelEntry>());
		}
	}

	private void Update()
	{
		resourceEntries.ForEach(x => x.countText.text = GameState.Instance.GetResource(x.resource).ToString());
	}
}
