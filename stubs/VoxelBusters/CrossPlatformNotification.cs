// Stand-in for VoxelBusters' VoxelBusters.NativePlugins.CrossPlatformNotification (not the plugin): the fields of a local notification.
using System;

namespace VoxelBusters.NativePlugins
{
	public class CrossPlatformNotification
	{
		public class iOSSpecificProperties
		{
			public bool HasAction;
			public string AlertAction;
		}

		public class AndroidSpecificProperties
		{
			public string ContentTitle;
		}

		public string AlertBody;
		public DateTime FireDate;
		public eNotificationRepeatInterval RepeatInterval;
		public iOSSpecificProperties iOSProperties;
		public AndroidSpecificProperties AndroidProperties;
	}
}
