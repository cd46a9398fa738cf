// Stand-in for VoxelBusters' VoxelBusters.NativePlugins.UI (not the plugin): native popups have nothing to show here.
namespace VoxelBusters.NativePlugins
{
	public class UI : UnityEngine.MonoBehaviour
	{
		public void SetPopoverPointAtLastTouchPosition()
		{
		}
	}
}
