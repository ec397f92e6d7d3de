// Stand-in for Unity's UnityEngine.ParticleSystem (engine not available here): no particles, only
// its settings; it plays on awake in game time (Time.time) and is alive for `duration` after that.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private float m_Duration = 5f;
        private MinMaxGradient m_StartColor;
        private MinMaxGradient m_ColorOverLifetime;
        private float m_StartTime = -1f;

        public MainModule main => new MainModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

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
            if (m_StartTime >= 0f) return;
            m_StartTime = Time.time;
            ForChildren(ps => ps.AutoPlay());
        }

        private bool Running() => m_StartTime >= 0f && Time.time < m_StartTime + m_Duration;

        private void ForChildren(System.Action<ParticleSystem> action)
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
                if (!ReferenceEquals(ps, this)) action(ps);
        }

        public struct MinMaxGradient
        {
            private Gradient m_Gradient;

            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient { m_Gradient = gradient };
        }

        // Like Unity's modules: a handle whose setters change the particle system itself.
        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public float duration { set => m_System.m_Duration = value; }
            public MinMaxGradient startColor { set => m_System.m_StartColor = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal ColorOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public MinMaxGradient color { set => m_System.m_ColorOverLifetime = value; }
        }
    }
}
