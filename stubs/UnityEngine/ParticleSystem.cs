// Stand-in for UnityEngine.ParticleSystem and ParticleSystemStopAction (Unity engine): no particles, only the
// playback clock. It plays from each enable for main.duration (scaled time), loops or stops, then runs its stop action
// (Callback sends OnParticleSystemStopped to the GameObject's components). Unity's defaults: 5 s, looping, play on awake.
using System;
using System.Reflection;

namespace UnityEngine
{
    public enum ParticleSystemStopAction
    {
        None,
        Disable,
        Destroy,
        Callback
    }

    public class ParticleSystem : Component
    {
        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_Loop = true;
        [SerializeField] private ParticleSystemStopAction m_StopAction;
        private bool _playing;
        private float _time;

        /// <summary>Unity's module view: a struct whose properties write through to the system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem _ps;

            internal MainModule(ParticleSystem ps)
            {
                _ps = ps;
            }

            public float duration
            {
                get => _ps.m_Duration;
                set => _ps.m_Duration = value;
            }

            public bool loop
            {
                get => _ps.m_Loop;
                set => _ps.m_Loop = value;
            }

            public ParticleSystemStopAction stopAction
            {
                get => _ps.m_StopAction;
                set => _ps.m_StopAction = value;
            }
        }

        public MainModule main => new(this);

        public float time
        {
            get => _time;
            set => _time = Math.Clamp(value, 0f, m_Duration);
        }

        // Play on awake: each enable starts from 0.
        private void OnEnable()
        {
            _time = 0f;
            _playing = true;
        }

        private void OnDisable() => _playing = false;

        private void Update()
        {
            if (!_playing)
            {
                return;
            }
            Send("OnParticleUpdateJobScheduled");
            _time += Time.deltaTime;
            if (_time < m_Duration)
            {
                return;
            }
            if (m_Loop && m_Duration > 0f)
            {
                _time %= m_Duration;
            }
            else if (_playing) // unless the message above disabled it
            {
                _playing = false;
                _time = 0f;
                OnStopped();
            }
        }

        private void OnStopped()
        {
            switch (m_StopAction)
            {
                case ParticleSystemStopAction.Disable:
                    gameObject.SetActive(false);
                    break;
                case ParticleSystemStopAction.Destroy:
                    Destroy(gameObject);
                    break;
                case ParticleSystemStopAction.Callback:
                    Send("OnParticleSystemStopped");
                    break;
            }
        }

        /// <summary>Calls a parameterless message (any visibility, declared on the type or a base) on each component.</summary>
        private void Send(string message)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var c in gameObject.GetComponents<Component>())
            {
                for (var t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                {
                    var m = t.GetMethod(message, flags, null, Type.EmptyTypes, null);
                    if (m != null)
                    {
                        m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
                        break;
                    }
                }
            }
        }
    }
}
