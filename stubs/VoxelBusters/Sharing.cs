// Stand-in for VoxelBusters' VoxelBusters.NativePlugins.Sharing (not the plugin): records each share sheet shown and answers that it was closed.
using System.Collections.Generic;

namespace VoxelBusters.NativePlugins
{
	public class Sharing : UnityEngine.MonoBehaviour
	{
		public delegate void SharingCompletion(eShareResult _result);

		public readonly List<ShareSheet> SharedSheets = new List<ShareSheet>();

		public void ShowView(ShareSheet _shareSheet, SharingCompletion _onCompletion)
		{
			SharedSheets.Add(_shareSheet);
			if (_onCompletion != null)
			{
				_onCompletion(eShareResult.CLOSED);
			}
		}
	}
}
