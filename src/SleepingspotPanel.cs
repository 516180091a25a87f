/*
 * Shows a sleeping spot's details every frame: whether it stands in a room, that room's beauty,
 * the summed beauty of its connected rooms, and its owner. A button switches control to the owner
 * while the owner is valid and alive. Init must be called with the spot's ownership module before
 * any text is updated.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;
using System.Collections.Generic;

public class SleepingspotPanel : MonoBehaviour
{
	public Text isInRoomText;
	public Text bedroomBeautyText;
	public Text houseBeautyText;
	public Text ownerText;
	public Button goToOwnerButton;
	public ConstructionManager constructionManager;
	public HumanManager humanManager;

	private List<string> dropdownNameList = new List<string>();
	private OwnershipModule ownershipModule;

	public void Start()
	{
		goToOwnerButton.onClick.AddListener(new UnityAction(this.GoToOwner));
	}

	public void Init(OwnershipModule ownershipModule)
	{
		this.ownershipModule = ownershipModule;
	}

	private void Update()
	{
		this.UpdateUI();
	}

	private void UpdateUI()
	{
		// Until Init runs, or while the spot's object is invalid, the texts keep their last
		// values.
		if (ownershipModule == null || !ownershipModule.parent.IsValid())
		{
			return;
		}

		var isInRoom = constructionManager.IsInRoom(ownershipModule.parent.GetPosition());
		this.isInRoomText.text = Localization.GetText("isInRoom") + ": " + (isInRoom ? Localization.GetText("yes") : Localization.GetText("no"));

		// Outside a room, both beauty values show "-".
		string beauty = "-";
		string houseBeauty = "-";

		if (isInRoom)
		{
			var room = constructionManager.GetRoomOfPoint(new GridPoint(ownershipModule.parent.GetPosition(), true));
			beauty = room.GetBeauty().ToString();
			// House beauty adds GetBeauty over GetConnectedRooms. For example, rooms of beauty 5,
			// 3 and 2 give 10.
			houseBeauty = room.GetConnectedRooms().Sum<Room>(x => x.GetBeauty()).ToString();
		}

		if(ownershipModule.owner == null)
		{
			ownerText.text = Localization.GetText("nobody");
		}
		else
		{
			ownerText.text = ownershipModule.owner.GetFullName();
		}

		this.bedroomBeautyText.text = Localization.GetText("bedroomBeauty") + ": " + beauty;
		this.houseBeautyText.text = Localization.GetText("houseBeauty") + ": " + houseBeauty;
		// Visibility is refreshed every frame, so the button hides as soon as the owner dies or
		// becomes invalid.
		goToOwnerButton.gameObject.SetActive(ownershipModule.IsOwnerValidAndAlive());
	}

	private void GoToOwner()
	{
		// The owner is checked again on click instead of relying only on the button's visibility.
		if (ownershipModule.IsOwnerValidAndAlive())
		{
			humanManager.SwitchActiveHuman(ownershipModule.owner, true);
		}
	}

	private void OwnerChanged(int value)
	{
		var selectedName = dropdownNameList[value];
		var owner = humanManager.colonyFaction.GetHumans().FirstOrDefault<HumanAI>(x => x.GetFullName() == selectedName);
		ownershipModule.SetOwner(owner, true);
	}
}
