// Stand-in for DOTween's DG.Tweening.Ease (not the library): the ease curves the game uses.
namespace DG.Tweening
{
	public enum Ease
	{
		Linear,
		InSine,
		OutSine,
		InOutSine,
		OutQuad,
		InOutQuad,
		InCubic,
		OutCubic,
		InOutCubic,
		InQuint,
		OutExpo,
		OutElastic,
		InBack,
		OutBack
	}
}
