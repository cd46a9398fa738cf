// Stand-in for DOTween's DG.Tweening.RotateMode (not the library): how rotation tweens read their end value.
namespace DG.Tweening
{
	public enum RotateMode
	{
		// Shortest way per axis, never beyond 360 degrees.
		Fast,
		// The end value is added to the start rotation about the local axes.
		LocalAxisAdd
	}
}
