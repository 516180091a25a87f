/*
 * Creates notification entries by cloning a hidden template through a static entry point, and
 * tracks them in a list. A request is dropped when an entry with the same message is still listed,
 * or when that message was shown less than 120 seconds ago and ignoreTimeLimit is false. Otherwise
 * the clone is parented under this panel, initialised, activated, and a sound chosen by message is
 * played. Entries destroy themselves, and the list drops them on the next request.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Assertions;

public class NotificationPanel : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so ShowNotification returns null and GetShownItems an empty list until a panel
	/// has woken.
	/// </summary>
	private static NotificationPanel instance;

	public NotificationItem template;

	private List<NotificationItem> notificationItems = new List<NotificationItem>();
	private Dictionary<NotificationMessage, float> lastNotificationTime = new Dictionary<NotificationMessage, float>();

	private void Awake()
	{
		NotificationPanel.instance = this;

		// The template stays inactive and only serves as the source for clones.
		template.gameObject.SetActive(false);
	}

	public static NotificationItem ShowNotification(NotificationMessage message, ITransformObject subject = null, bool ignoreTimeLimit = false)
	{
		if (instance != null) {
			return instance.ShowNotificationOnInstance(message, subject, ignoreTimeLimit);
		}

		return null;
	}

	private NotificationItem ShowNotificationOnInstance(NotificationMessage message, ITransformObject subject, bool ignoreTimeLimit)
	{
		// Entries destroy themselves, and Unity's null comparison on destroyed objects lets this
		// remove them before the duplicate check.
		notificationItems = notificationItems.Where(x => x != null).ToList();

		// same message already here?
		if (notificationItems.Any(x => x.message == message)) {
			return null;
		}

		// Example: shown at time 100, a repeat at 200 is rejected (100 < 120), while one at 221 is
		// allowed.
		if (lastNotificationTime.ContainsKey(message) && (Time.time - lastNotificationTime[message]) < 120.0f && !ignoreTimeLimit) {
			// we've reported this not too long ago, ignore
			return null;
		}

		var newNotificationItem = Instantiate(template.gameObject);
		
		newNotificationItem.transform.SetParent(gameObject.transform, false);
		newNotificationItem.GetComponent<NotificationItem>().Init(message, subject);
		newNotificationItem.SetActive(true);
		
		notificationItems.Add(newNotificationItem.GetComponent<NotificationItem>());
		// The time is recorded only when an entry is actually created, so rejected requests do not
		// extend the wait.
		lastNotificationTime[message] = Time.time;

		switch (message) {
			case NotificationMessage.Fight:
				UIAudioSource.PlayAudioClip(UISound.Fighting);
				break;
			case NotificationMessage.Death:
				UIAudioSource.PlayAudioClip(UISound.Death);
				break;

			case NotificationMessage.LegHurt:
			case NotificationMessage.ArmHurt:
			case NotificationMessage.LegBroken:
			case NotificationMessage.ArmBroken:
			case NotificationMessage.LostConsciousness:
			case NotificationMessage.NoFood:
			case NotificationMessage.HungryNoFoodContainer:
			case NotificationMessage.AllergicReaction:
			case NotificationMessage.ColonistBadMood:
			case NotificationMessage.ColonistTerribleMood:
				UIAudioSource.PlayAudioClip(UISound.NotificationNegative);
				break;

			default:
				UIAudioSource.PlayAudioClip(UISound.NotificationGeneric);
				break;
		}

		return newNotificationItem.GetComponent<NotificationItem>();
	}

	public static List<NotificationItem> GetShownItems()
	{
		if (NotificationPanel.instance == null) {
			return new List<NotificationItem>();
		}

		// Returns the live list, which can still hold destroyed entries until the next
		// ShowNotification prunes it.
		return instance.notificationItems;
	}
}
