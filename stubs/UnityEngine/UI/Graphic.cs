// Stand-in for Unity's UnityEngine.UI.Graphic (not the engine): a UI element's colour and material; nothing is drawn.
namespace UnityEngine.UI
{
	public abstract class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		Material mat;

		public virtual Material material { get { return mat ?? (mat = new Material((Shader)null)); } set { mat = value; } }
	}
}
