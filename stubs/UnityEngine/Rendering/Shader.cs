// Stand-in for Unity's UnityEngine.Shader (not the engine): a placeholder a material refers to.
namespace UnityEngine
{
	public class Shader : Object
	{
	}
}
