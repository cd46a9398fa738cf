// Stand-in for VoxelBusters' VoxelBusters.NativePlugins.NotificationType (not the plugin): the kinds of notification asked for.
using System;

namespace VoxelBusters.NativePlugins
{
	[Flags]
	public enum NotificationType
	{
		None = 0,
		Badge = 1,
		Sound = 2,
		Alert = 4
	}
}
