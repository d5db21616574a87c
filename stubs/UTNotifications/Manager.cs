// Stands in for UTNotifications (local notifications): scheduled notifications are kept in a list and logged;
// cancelling clears the list. None is ever delivered back.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
	/// <summary>
	/// Keeps each scheduled notification as a ReceivedNotification in the shared Instance's
	/// scheduled list until CancelAllNotifications empties it.
	/// </summary>
	public class ReceivedNotification
	{
		public int id;
		public string title;
		public string text;
		public int triggerInSeconds;
	}

	public class Manager
	{
		public static readonly Manager Instance = new Manager();

		public readonly List<ReceivedNotification> scheduled = new List<ReceivedNotification>();

#pragma warning disable 0067
		public event Action<IList<ReceivedNotification>> OnNotificationsReceived;
#pragma warning restore 0067

		public bool Initialize(bool willHandleReceivedNotifications, int startId)
		{
			return true;
		}

		public bool NotificationsEnabled()
		{
			return true;
		}

		public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData, string notificationProfile)
		{
			Debug.Log("Notification " + id + " in " + triggerInSeconds + " s: " + title + " / " + text);
			scheduled.Add(new ReceivedNotification { id = id, title = title, text = text, triggerInSeconds = triggerInSeconds });
		}

		public void CancelAllNotifications()
		{
			Debug.Log("Notifications: cancel all " + scheduled.Count);
			scheduled.Clear();
		}
	}
}
