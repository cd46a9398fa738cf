// Stand-in for Unity's UnityEngine.UI.MaskableGraphic (not the engine).
namespace UnityEngine.UI
{
	public abstract class MaskableGraphic : Graphic
	{
	}
}
