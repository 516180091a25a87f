/*
 * Lists game languages; settings dropdowns map their indexes to these values by declaration order.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public enum Language
{
	English,
	German,
	French,
	Spanish,
	Italian,
	Portuguese,
	Chinese,
	Korean,
	Russian,
	Custom
}
