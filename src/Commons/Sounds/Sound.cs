/*
 * Plays one pooled clip on this object's AudioSource, then returns the object to the pool when the
 * clip ends, on a stop, or at once when there is no clip. Play sets volume, loop, pitch and mixer
 * from the group and the parameters, and may start a realtime timer that calls Finish. At most one
 * coroutine runs at a time in _activeCoroutine, whether it is that timer or a fade, and every
 * entry point stops the old one first. Finish raises OnFinished, recycles the object and updates
 * the manager's count of active clips.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Commons.Sounds
{
    [RequireComponent(typeof(AudioSource))]
    public class Sound : MonoBehaviour
    {
        public AudioSource source;

        public AudioClip clip => source.clip;

        public float originVolume;
        public SoundGroup soundGroup;
        public bool dontInterrupt = false;

        public event System.Action<Sound> OnFinished;

        Coroutine _activeCoroutine;
        Audio _audio;
        /// <summary>
        /// Pause and UnPause each flip both this flag and isPaused, and their guards check both, so
        /// a second Pause or UnPause in a row does nothing.
        /// </summary>
        bool isPlaying { get; set; }
        public bool isPaused { get; private set; }
        public SoundParms soundParms { get; private set; }
        /// <summary>
        /// This is read before any fade starts, so UnPause gets back the full level even after a
        /// fade has reached zero.
        /// </summary>
        float _volumeBeforePause;

        public float Length => source.clip?.length ?? 0f;

        void Awake()
        {
            source = GetComponent<AudioSource>();
        }

        public void Play(Audio audioPlay, SoundGroup group, SoundParms parms)
        {
            // Without a clip the object still finishes, so listeners are told and the pooled
            // object is not left out of the pool.
            if (audioPlay?.clip == null)
            {
                Finish();
                return;
            }

            // A timer or fade left from this object's last use could otherwise finish or mute the
            // new clip.
            if (_activeCoroutine != null)
                StopCoroutine(_activeCoroutine);

            isPaused = false;
            isPlaying = true;
            _audio = audioPlay;
            soundParms = parms;
            originVolume = audioPlay.volume;
            source.clip = audioPlay.clip;
            soundGroup = group;
            // This is cleared on every play, so a caller that wants protection must set it after
            // calling Play.
            dontInterrupt = false;
            // Only the scene types are scaled by the scene volume. For example, a clip volume of
            // 0.8, SceneVolume 0.5 and a factor of 1 give 0.4.
            switch (group.soundType)
            {
                case SoundType.Scene_Voice:
                case SoundType.Scene_SFX:
                case SoundType.Scene_Env:
                    source.volume = originVolume * SoundManager.SceneVolume * parms.volumeFactor;
                    break;
                default:
                    source.volume = originVolume * parms.volumeFactor;
                    break;
            }

            source.loop = parms.loop;
            source.pitch = parms.randomPitch ? Random.Range(0.95f, 1.05f) : 1f;
            source.outputAudioMixerGroup = parms.mixer;
            source.Play();

            // Looping sounds never end by themselves and stay out of the pool until Stop is
            // called.
            if (parms.autoRecycle && !parms.loop)
                _activeCoroutine = StartCoroutine(AutoRecycle(audioPlay.clip.length));
        }

        public void RePlay()
        {
            source.time = 0;
            if (_activeCoroutine != null)
                StopCoroutine(_activeCoroutine);
            // If nothing has been played yet, _audio is null and Play finishes the object at once.
            Play(_audio, soundGroup, soundParms);
        }

        public void Pause(float fadeDuration)
        {
            if (!gameObject.activeSelf || dontInterrupt || !isPlaying || isPaused)
                return;
            isPaused = true;
            isPlaying = false;
            _volumeBeforePause = source.volume;

            // The auto-recycle timer stops with the sound; UnPause starts it again for the rest
            // of the clip.
            if (_activeCoroutine != null)
                StopCoroutine(_activeCoroutine);

            // With a fade, the volume falls to zero and the source is paused only when the fade
            // ends.
            if (fadeDuration > 0f)
                _activeCoroutine = StartCoroutine(PauseFadeOut(fadeDuration));
            else
                source.Pause();
        }

        public void UnPause()
        {
            if (!gameObject.activeSelf || !isPaused || isPlaying)
                return;
            isPaused = false;
            isPlaying = true;
            // A pause fade still running is cancelled, and the volume it took away is given back.
            if (_activeCoroutine != null)
                StopCoroutine(_activeCoroutine);
            source.volume = _volumeBeforePause;
            source.UnPause();
            if (soundParms.autoRecycle && !soundParms.loop)
                _activeCoroutine = StartCoroutine(AutoRecycle(source.clip.length - source.time));
        }

        public void Stop(float fadeDuration = 0f)
        {
            // dontInterrupt blocks Stop and Pause, but it does not stop the auto-recycle timer
            // from calling Finish.
            if (!gameObject.activeSelf || dontInterrupt)
                return;

            if (_activeCoroutine != null)
                StopCoroutine(_activeCoroutine);

            if (fadeDuration > 0f)
                _activeCoroutine = StartCoroutine(StopFadeOut(fadeDuration));
            else
                Finish();
        }

        void Finish()
        {
            dontInterrupt = false;
            if (_activeCoroutine != null)
                StopCoroutine(_activeCoroutine);
            source.Stop();
            // Listeners run before the object goes back to the pool, so they still see this play's
            // state.
            OnFinished?.Invoke(this);
            isPlaying = false;
            SoundManager.Instance.soundPool.Recycle(this);
            // The clip the play was counted for; a queue ends on a later clip.
            SoundManager.UpdateActiveClipCount(_audio?.clip, soundGroup);
        }

        IEnumerator AutoRecycle(float duration)
        {
            // A higher pitch plays the clip faster. A 2 s clip at pitch 1.05 ends after about
            // 1.905 s.
            float adjusted = duration / source.pitch;
            yield return new WaitForSecondsRealtime(adjusted);
            Finish();
        }

        IEnumerator StopFadeOut(float duration)
        {
            float startVol = source.volume;
            // Unscaled time keeps the fade going while the game's time scale is zero.
            for (float t = 0; t < duration; t += Time.unscaledDeltaTime)
            {
                source.volume = Mathf.Lerp(startVol, 0f, t / duration);
                yield return null;
            }

            Finish();
        }

        IEnumerator PauseFadeOut(float duration)
        {
            float startVol = source.volume;
            for (float t = 0; t < duration; t += Time.unscaledDeltaTime)
            {
                source.volume = Mathf.Lerp(startVol, 0f, t / duration);
                yield return null;
            }

            // The volume stays at zero here until UnPause puts back the saved level.
            source.Pause();
        }
    }
}
