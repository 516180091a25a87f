/*
 * Shows text about the selected room every frame and drops the room once it reports itself
 * invalid.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class RoomInfoPanel : MonoBehaviour
{
	public Text infoText;

	private Room room;

	public void SetRoom(Room room)
	{
		this.room = room;
	}

	private void Update()
	{
		// Once cleared, the panel keeps showing "No room selected" until SetRoom is called again.
		if (room != null && !room.isValid)
		{
			room = null;
		}
		if (room == null)
		{
			infoText.text = "No room selected";
		}
		else
		{
			string text = "Beauty: " + room.GetBeauty() + "\n";
			text += "Furniture count: " + room.furnitures.Count + "\n";
			text += "Connected rooms in house: " + room.GetConnectedRooms().Count() + "\n";
			text += "Has floor: " + room.hasFloor.ToString();
			infoText.text = text;
		}
	}
}
