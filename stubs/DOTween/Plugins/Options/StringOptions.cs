// Stand-in for DOTween's DG.Tweening.Plugins.Options.StringOptions (not the library): how DOText reveals text.
namespace DG.Tweening.Plugins.Options
{
	public struct StringOptions
	{
		public bool richTextEnabled;
		public ScrambleMode scrambleMode;
	}
}
