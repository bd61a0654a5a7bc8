// Stand-ins that give the Unity engine's UnityEngine.UI and UnityEngine.Audio namespaces a type each, so that "using" them resolves; the scripts call nothing in them.
namespace UnityEngine.UI
{
	public class CanvasScaler : Behaviour { }
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object { }
}
