// Stand-in for UnityEngine's ParticleSystem: no particles; a system "plays" from Play until Stop, or for
// main.duration game seconds when not looping. IsAlive = playing (self, and children when asked).
// A Behaviour here (a Component in Unity) so that it gets OnEnable/OnDisable: play on awake, stop when deactivated.
namespace UnityEngine
{
    public sealed class ParticleSystem : Behaviour
    {
        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_Loop = true;
        [SerializeField] private bool m_PlayOnAwake = true;

        private bool m_Playing;
        private float m_Start;

        /// <summary>Main module: forwards to this system, as in Unity (`var m = ps.main; m.loop = false;`).</summary>
        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public float duration { get => s.m_Duration; set => s.m_Duration = value; }
            public bool loop { get => s.m_Loop; set => s.m_Loop = value; }
            public bool playOnAwake { get => s.m_PlayOnAwake; set => s.m_PlayOnAwake = value; }
        }

        public bool isPlaying => m_Playing && gameObject.activeInHierarchy && (m_Loop || Time.time - m_Start < m_Duration);

        private ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Play(bool withChildren = true) { foreach (var s in Systems(withChildren)) { s.m_Playing = true; s.m_Start = Time.time; } }
        public void Stop(bool withChildren = true) { foreach (var s in Systems(withChildren)) s.m_Playing = false; }
        public void Clear(bool withChildren = true) { }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (var s in Systems(withChildren)) if (s.isPlaying) return true;
            return false;
        }

        private void OnEnable() { if (m_PlayOnAwake) Play(false); }
        private void OnDisable() => m_Playing = false;
    }
}
