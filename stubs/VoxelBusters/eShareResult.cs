// Stand-in for VoxelBusters' VoxelBusters.NativePlugins.eShareResult (not the plugin): how a share sheet ended.
namespace VoxelBusters.NativePlugins
{
	public enum eShareResult
	{
		CLOSED
	}
}
