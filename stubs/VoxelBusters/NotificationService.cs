// Stand-in for VoxelBusters' VoxelBusters.NativePlugins.NotificationService (not the plugin): records registrations and scheduled notifications; no notification ever arrives.
using System.Collections.Generic;

namespace VoxelBusters.NativePlugins
{
	public class NotificationService : UnityEngine.MonoBehaviour
	{
		public delegate void ReceivedNotificationResponse(CrossPlatformNotification _notification);

		public static event ReceivedNotificationResponse DidLaunchWithLocalNotificationEvent;
		public static event ReceivedNotificationResponse DidLaunchWithRemoteNotificationEvent;
		public static event ReceivedNotificationResponse DidReceiveLocalNotificationEvent;
		public static event ReceivedNotificationResponse DidReceiveRemoteNotificationEvent;

		public NotificationType RegisteredTypes;
		public bool RegisteredForRemoteNotifications;
		public readonly List<CrossPlatformNotification> ScheduledNotifications = new List<CrossPlatformNotification>();

		/// <summary>
		/// This stub only records the types. The plugin itself asks the operating system for
		/// permission to show them.
		/// </summary>
		public void RegisterNotificationTypes(NotificationType _notificationTypes)
		{
			RegisteredTypes = _notificationTypes;
		}

		public void RegisterForRemoteNotifications()
		{
			RegisteredForRemoteNotifications = true;
		}

		public string ScheduleLocalNotification(CrossPlatformNotification _notification)
		{
			ScheduledNotifications.Add(_notification);
			return (ScheduledNotifications.Count - 1).ToString();
		}
	}
}
