// Stand-in for DOTween's DG.Tweening.LoopType (not the library): how a looping tween repeats.
namespace DG.Tweening
{
	public enum LoopType
	{
		Restart,
		Yoyo
	}
}
