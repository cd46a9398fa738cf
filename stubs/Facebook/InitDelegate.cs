// Stand-in for the Facebook SDK's Facebook.Unity.InitDelegate (not the SDK): the callback of FB.Init.
namespace Facebook.Unity
{
	public delegate void InitDelegate();
}
