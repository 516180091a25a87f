/*
 * Links a Unity GameObject to its Furniture. Init must set the furniture before Unity calls Start,
 * because Start, OnDestroy and interactable lookups are all forwarded to it.
 */
using UnityEngine;

public class FurnitureMonoBehaviour : MonoBehaviour, InteractableHolder
{
	public Furniture furniture { get; private set; }

	public void Init(Furniture furniture)
	{
		this.furniture = furniture;
	}

	private void Start()
	{
		furniture.Start();
	}

	private void OnDestroy()
	{
		furniture.OnDestroy();
	}

	public Interactable GetInteractable()
	{
		return furniture.GetInteractable();
	}
}
