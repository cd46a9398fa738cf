// Stand-in for VoxelBusters' VoxelBusters.NativePlugins.ShareSheet (not the plugin): what a share sheet offers.
namespace VoxelBusters.NativePlugins
{
	public class ShareSheet
	{
		public string Text;
		public bool ScreenShotAttached;

		public void AttachScreenShot()
		{
			ScreenShotAttached = true;
		}
	}
}
