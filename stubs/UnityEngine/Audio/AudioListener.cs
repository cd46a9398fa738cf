// Stand-in for Unity's UnityEngine.AudioListener (not the engine): the ears of the scene; nothing is heard.
namespace UnityEngine
{
	public class AudioListener : Behaviour
	{
	}
}
