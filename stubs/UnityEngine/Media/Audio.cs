// Stand-in for Unity's UnityEngine.AudioClip and UnityEngine.AudioSource (engine not available here):
// no sound; a source is "playing" for its clip's length of game time (for ever while looping).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip() { }

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        private float m_StartTime = -1f;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        public bool isPlaying =>
            m_StartTime >= 0f && clip != null && (loop || Time.time < m_StartTime + clip.length);

        public void Play() { m_StartTime = Time.time; }
        public void Stop() { m_StartTime = -1f; }

        // A one-shot does not change what the source itself is playing.
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }
}
