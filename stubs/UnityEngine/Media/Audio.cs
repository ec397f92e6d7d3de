// Stand-in for Unity's UnityEngine.AudioClip and UnityEngine.AudioSource (engine not available here):
// no sound; a clip is only its name.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name };
    }

    public class AudioSource : Behaviour
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }
}
