// Stand-in for Unity's UnityEngine.UI.Text (not the engine): holds its text and style.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		public string text = "";
		public int fontSize = 14;
	}
}
