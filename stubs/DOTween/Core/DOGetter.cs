// Stand-in for DOTween's DG.Tweening.Core.DOGetter (not the library): reads the tweened value.
namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
}
