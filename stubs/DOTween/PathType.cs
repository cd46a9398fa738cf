// Stand-in for DOTween's DG.Tweening.PathType (not the library): straight or curved paths.
namespace DG.Tweening
{
	public enum PathType
	{
		Linear,
		CatmullRom
	}
}
