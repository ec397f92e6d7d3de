// Stand-in for Unity's UnityEngine.ParticleSystem (engine not available here): no particles, only
// its settings and its play state in game time (Time.time); it is alive for `duration` after Play
// (for ever while looping, until Stop).
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private float m_Duration = 5f;
        private bool m_Looping;
        private bool m_PlayOnAwake = true;
        private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        private MinMaxGradient m_ColorOverLifetime = new MinMaxGradient(Color.white);
        private float m_StartTime = -1f;
        private bool m_Stopped;

        public MainModule main => new MainModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public bool isPlaying { get { AutoPlay(); return Running(); } }

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            m_StartTime = Time.time;
            m_Stopped = false;
            if (withChildren) ForChildren(ps => ps.Play(false));
        }

        public void Stop() => Stop(true);
        public void Stop(bool withChildren)
        {
            m_Stopped = true;
            if (withChildren) ForChildren(ps => ps.Stop(false));
        }

        public new bool IsAlive() => IsAlive(true);
        public new bool IsAlive(bool withChildren)
        {
            AutoPlay();
            if (Running()) return true;
            if (!withChildren) return false;
            bool alive = false;
            ForChildren(ps => alive |= ps.IsAlive(false));
            return alive;
        }

        // Components get no OnEnable here, so "play on awake" starts (with the children) at the first question asked.
        private void AutoPlay()
        {
            if (m_StartTime >= 0f || m_Stopped || !m_PlayOnAwake) return;
            m_StartTime = Time.time;
            ForChildren(ps => ps.AutoPlay());
        }

        private bool Running() =>
            m_StartTime >= 0f && !m_Stopped && (m_Looping || Time.time < m_StartTime + m_Duration);

        private void ForChildren(System.Action<ParticleSystem> action)
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
                if (!ReferenceEquals(ps, this)) action(ps);
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public Gradient gradient { get; set; }

            public MinMaxGradient(Color color) { this.color = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        // Like Unity's modules: a handle whose setters change the particle system itself.
        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public bool loop { get => m_System.m_Looping; set => m_System.m_Looping = value; }
            public bool playOnAwake { get => m_System.m_PlayOnAwake; set => m_System.m_PlayOnAwake = value; }
            public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal ColorOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public MinMaxGradient color { get => m_System.m_ColorOverLifetime; set => m_System.m_ColorOverLifetime = value; }
        }
    }
}
