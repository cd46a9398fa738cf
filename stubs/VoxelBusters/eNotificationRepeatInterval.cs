// Stand-in for VoxelBusters' VoxelBusters.NativePlugins.eNotificationRepeatInterval (not the plugin): how often a local notification repeats.
namespace VoxelBusters.NativePlugins
{
	public enum eNotificationRepeatInterval
	{
		NONE
	}
}
