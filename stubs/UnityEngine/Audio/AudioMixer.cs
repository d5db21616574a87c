// Stands in for the UnityEngine.Audio namespace, which src imports but does not use.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
}
