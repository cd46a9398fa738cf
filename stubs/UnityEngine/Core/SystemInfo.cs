// Stand-in for Unity's UnityEngine.SystemInfo (not the engine): a stable device id.
namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return "0123456789abcdef0123456789abcdef"; } }
	}
}
