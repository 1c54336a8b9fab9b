// Stand-in for the Unity engine: audio clips (blank, with a length) and sources that record what they play.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; } = 1f;

        /// <summary>A blank clip of lengthSamples / frequency seconds.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        [System.NonSerialized] float m_startTime = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        public bool isPlaying
        {
            get { return clip != null && (loop ? m_startTime > float.NegativeInfinity : Time.unscaledTime < m_startTime + clip.length); }
        }

        public void Play() { m_startTime = Time.unscaledTime; }

        public void Stop() { m_startTime = float.NegativeInfinity; }
    }
}
