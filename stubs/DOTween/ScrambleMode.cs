// Stand-in for DOTween's DG.Tweening.ScrambleMode (not the library): the characters DOText shows for unrevealed text.
namespace DG.Tweening
{
	public enum ScrambleMode
	{
		None,
		Lowercase
	}
}
