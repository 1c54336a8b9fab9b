// Stand-in for the Unity engine: a particle system plays for its duration (nothing is drawn).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        /// <summary>How long one play lasts, in seconds.</summary>
        public float duration = 1f;
        [System.NonSerialized] float m_playedAt = float.NegativeInfinity;

        public bool isPlaying { get { return Time.time < m_playedAt + duration; } }

        public void Play() { m_playedAt = Time.time; }

        public void Play(bool withChildren) { Play(); }
    }
}
