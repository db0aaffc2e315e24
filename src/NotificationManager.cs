using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Schedules the game's local notifications while the app is paused and cancels them when it comes
/// back. The game side supplies the notifications and keeps the scheduled IDs through the three
/// registered delegates, so IDs survive a restart.
/// </summary>
public class NotificationManager : Singleton<NotificationManager>
{
	public delegate void AddNotifications(ref List<LocalNotificationData> NotificationList);
	public delegate void AddNotificationIDs(ref List<int> NotificationIDList);
	public delegate void SaveNotificationIDs(List<int> NotificationIDList);

	private class ScheduledNotification
	{
		public int id;
		public DateTime fireTime;
		public LocalNotificationData data;
	}

	private AddNotifications m_addNotifications;
	private AddNotificationIDs m_addNotificationIDs;
	private SaveNotificationIDs m_saveNotificationIDs;
	private List<ScheduledNotification> m_scheduled = new List<ScheduledNotification>();
	private int m_nextID = 1;

	public void RegisterAddNotificationsDelegate(AddNotifications callback)
	{
		m_addNotifications = callback;
	}

	public void RegisterAddNotificationIDsDelegate(AddNotificationIDs callback)
	{
		m_addNotificationIDs = callback;
	}

	public void RegisterSaveNotificationIDsDelegate(SaveNotificationIDs callback)
	{
		m_saveNotificationIDs = callback;
	}

	/// <summary>
	/// Cancels every notification whose ID the game saved, then saves an empty ID list. Nothing is
	/// saved when there was nothing to cancel.
	/// </summary>
	public void CancellAllNotifications()
	{
		List<int> ids = new List<int>();
		if (m_addNotificationIDs != null)
		{
			m_addNotificationIDs(ref ids);
		}
		if (ids.Count == 0)
		{
			return;
		}
		m_scheduled.RemoveAll(n => ids.Contains(n.id));
		if (m_saveNotificationIDs != null)
		{
			m_saveNotificationIDs(new List<int>());
		}
	}

	public void ScheduleAllNotifications()
	{
		List<LocalNotificationData> notifications = new List<LocalNotificationData>();
		if (m_addNotifications != null)
		{
			m_addNotifications(ref notifications);
		}

		List<int> ids = new List<int>();
		foreach (LocalNotificationData data in notifications)
		{
			ScheduledNotification scheduled = new ScheduledNotification();
			scheduled.id = m_nextID++;
			scheduled.fireTime = DateTime.Now.AddSeconds(data.secondsFromNow);
			scheduled.data = data;
			m_scheduled.Add(scheduled);
			ids.Add(scheduled.id);
			Debug.Log("[NotificationManager] Scheduled " + scheduled.id + " '" + data.subtitle + "' at " + scheduled.fireTime);
		}

		if (ids.Count > 0 && m_saveNotificationIDs != null)
		{
			m_saveNotificationIDs(ids);
		}
	}

	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			ScheduleAllNotifications();
		}
		else
		{
			CancellAllNotifications();
		}
	}
}
