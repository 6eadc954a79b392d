// Stand-in for the VoxelBusters native plugins' notification service and utility (a device service,
// not the plugin): registrations, local notifications and the badge number are recorded.
using System;
using System.Collections.Generic;

namespace VoxelBusters.NativePlugins
{
	[Flags]
	public enum NotificationType { None = 0, Badge = 1, Sound = 2, Alert = 4 }

	public enum eNotificationRepeatInterval { NONE, MINUTE, HOUR, DAY, WEEK, MONTH, YEAR }

	public class CrossPlatformNotification
	{
		public class AndroidSpecificProperties
		{
			public string ContentTitle { get; set; }
			public string LargeIcon { get; set; }
		}

		public string AlertBody { get; set; }
		public DateTime FireDate { get; set; }
		public eNotificationRepeatInterval RepeatInterval { get; set; }
		public string SoundName { get; set; }
		public AndroidSpecificProperties AndroidProperties { get; set; }
	}

	public class NotificationService
	{
		public NotificationType RegisteredTypes { get; private set; }
		public bool RegisteredForRemote { get; private set; }
		public readonly List<CrossPlatformNotification> Scheduled = new List<CrossPlatformNotification>();

		public void RegisterNotificationTypes(NotificationType types) { RegisteredTypes = types; }
		public void RegisterForRemoteNotifications() { RegisteredForRemote = true; }

		/// <summary>
		/// Nothing is scheduled on a device here: the notification is only appended to Scheduled,
		/// and its 1-based position in that list comes back as the identifier.
		/// </summary>
		public string ScheduleLocalNotification(CrossPlatformNotification notification)
		{
			Scheduled.Add(notification);
			return Scheduled.Count.ToString();
		}
	}

	public class Utility
	{
		public int BadgeNumber { get; private set; } = -1;

		public void SetApplicationIconBadgeNumber(int number) { BadgeNumber = number; }
	}

	public static class NPBinding
	{
		public static NotificationService NotificationService { get; private set; } = new NotificationService();
		public static Utility Utility { get; private set; } = new Utility();

		internal static void Reset()
		{
			NotificationService = new NotificationService();
			Utility = new Utility();
		}
	}
}
