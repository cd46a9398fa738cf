// Stand-in for DOTween's DG.Tweening.PathMode (not the library): path orientation mode (no look-at is done here).
namespace DG.Tweening
{
	public enum PathMode
	{
		Ignore,
		Full3D
	}
}
