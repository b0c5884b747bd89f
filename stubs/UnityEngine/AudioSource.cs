// Stand-in for UnityEngine.AudioSource and UnityEngine.AudioClip (Unity engine): nothing is heard; a source keeps
// its settings and a playback clock that advances by unscaled time x pitch and stops at the clip's end unless looping.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        // A placeholder clip is one second long.
        [SerializeField] private float m_Length = 1f;

        public float length => m_Length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        private bool _playing;
        private bool _paused;
        private float _time;

        public bool isPlaying => _playing && !_paused;

        public float time
        {
            get => _time;
            set => _time = clip != null ? Mathf.Clamp(value, 0f, clip.length) : 0f;
        }

        public void Play()
        {
            _time = 0f;
            _playing = clip != null;
            _paused = false;
        }

        public void Stop()
        {
            _playing = _paused = false;
            _time = 0f;
        }

        public void Pause() => _paused = _playing;
        public void UnPause() => _paused = false;

        private void OnEnable()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        private void OnDisable() => Stop();

        private void Update()
        {
            if (!isPlaying)
            {
                return;
            }
            if (clip == null)
            {
                Stop();
                return;
            }
            _time += Time.unscaledDeltaTime * pitch;
            if (_time < clip.length)
            {
                return;
            }
            if (loop && clip.length > 0f)
            {
                _time %= clip.length;
            }
            else
            {
                Stop();
            }
        }
    }
}
