// Stand-in for Unity's UnityEngine.AssetBundleRequest (not the engine): an asset load from a bundle, done at once.
namespace UnityEngine
{
	public class AssetBundleRequest : AsyncOperation
	{
		internal AssetBundleRequest(Object asset)
		{
			this.asset = asset;
		}

		public Object asset { get; private set; }
	}
}
