// Stand-in for UnityEngine.ParticleSystem and ParticleSystemStopAction (Unity engine): no particles, only the
// playback clock. It plays for main.duration (scaled time), loops or stops, then runs its stop action
// (Callback sends OnParticleSystemStopped to the GameObject's components). Unity's defaults: 5 s, looping, play on awake.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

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
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_SimulationSpeed = 1f;
        [SerializeField] private ParticleSystemStopAction m_StopAction;
        private bool _playing;
        private bool _paused;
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

            public bool playOnAwake
            {
                get => _ps.m_PlayOnAwake;
                set => _ps.m_PlayOnAwake = value;
            }

            public float simulationSpeed
            {
                get => _ps.m_SimulationSpeed;
                set => _ps.m_SimulationSpeed = value;
            }

            public ParticleSystemStopAction stopAction
            {
                get => _ps.m_StopAction;
                set => _ps.m_StopAction = value;
            }
        }

        public MainModule main => new(this);
        public bool isPlaying => _playing && !_paused;
        public bool isPaused => _paused;
        public bool isStopped => !_playing;

        public float time
        {
            get => _time;
            set => _time = Math.Clamp(value, 0f, m_Duration);
        }

        public void Play()
        {
            if (!_playing)
            {
                _time = 0f;
            }
            _playing = true;
            _paused = false;
        }

        public void Pause() => _paused = _playing;

        public void Stop()
        {
            if (_playing)
            {
                _playing = _paused = false;
                _time = 0f;
                OnStopped();
            }
        }

        private void OnEnable()
        {
            if (m_PlayOnAwake)
            {
                Play();
            }
        }

        private void OnDisable() => _playing = _paused = false;

        private void Update()
        {
            if (!isPlaying)
            {
                return;
            }
            Send("OnParticleUpdateJobScheduled");
            _time += Time.deltaTime * m_SimulationSpeed;
            if (_time < m_Duration)
            {
                return;
            }
            if (m_Loop && m_Duration > 0f)
            {
                _time %= m_Duration;
            }
            else
            {
                Stop();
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
                    if (m == null)
                    {
                        continue;
                    }
                    try
                    {
                        m.Invoke(c, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    break;
                }
            }
        }
    }
}
