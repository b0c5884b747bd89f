/*
 * Plays game audio and limits how much of it overlaps. A single persistent manager is created from
 * a Resources prefab after the first scene loads. A sound is requested by name and mixer type or
 * by SoundGroup, then passes a validity check, a probability roll and a per-type overlap check in
 * CheckActiveClip, which also picks a volume factor. It then plays on a Sound taken from SoundPool
 * and routed to a mixer group. The static counters grow in CheckActiveClip and shrink only through
 * UpdateActiveClipCount, so each play that passes needs a matching release when it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Commons.Tools;
using Core.ToolKits;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Audio;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

namespace Commons.Sounds
{
    public class SoundManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; any later copy destroys itself.
        /// </summary>
        public static SoundManager Instance { get; private set; }
        
        public Sound soundPrefab;
        
        [SerializeField] private AudioMixerGroup masterGroup, musicGroup, envGroup, sfxGroup, voiceGroup;
        
        /// <summary>
        /// The mixer the groups belong to; SceneManager sets its exposed volumes.
        /// </summary>
        public AudioMixer AudioMixer => masterGroup.audioMixer;
        
        [SerializeField] private SoundData sfxDataSO, musicDataSO, voiceDataSO;
        
        /// <summary>
        /// Multiplier for scene voices, scene SFX and environment sounds, ranging from 0.2 to 1;
        /// OnMapZoom recomputes it.
        /// </summary>
        public static float SceneVolume = 1f; //场景音量
        
        public SoundPool soundPool;
        
        private static int _combatVoiceCount; // 当前场景中语音播放数量, 用于计算音量系数
        
        // 声音监听器, 用于避免同一音效被同时播放过多
        // 键: SoundClip 值: 当前播放数量
        private static readonly Dictionary<AudioClip, int> SFXClipCounter = new (64);
        
        // 键: SoundGroup UniqueId 值: 当前播放数量
        private static readonly Dictionary<string, int> SFXSoundGroupCounter = new (128);
        
        /// <summary>
        /// Each environment clip may play only once at a time; being listed here blocks a second
        /// copy.
        /// </summary>
        private static readonly List<AudioClip> EnvActiveClips = new (64); // 环境音效监听器
        
        
        private Sound _sceneVoiceSound, _uiVoiceSound, _musicSound; // _uiVoice和_sceneVoice是两种不同的SoundType, 为了区分便于统一管理分成两个变量. 将UI和Scene的检查分开处理
        
        private AudioSource _musicAudioSource;
        
        /// <summary>
        /// One instance is reused for every roll and reset to the group's probability each time.
        /// </summary>
        private Probability _probability;
        
        
        /// <summary>
        /// Runs once after the first scene loads. If a manager already exists in that scene, it is
        /// kept and no prefab is loaded.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Initialize()
        {
            if (Instance != null) return;
            
            var prefab = Resources.Load<GameObject>("Prefabs/SoundManager");
            if (prefab == null)
            {
                Log.Error("SoundManager预制体未找到！");
                return;
            }
            
            Instantiate(prefab);
        }
        
        private void Awake()
        {
            // The first manager wins and survives scene loads.
            if (!Instance)
            {
                Instance = this;
                name = "[SoundManager]";
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                // A duplicate leaves at once, so the shared static voice count and the data assets
                // stay as the first manager set them.
                Destroy(gameObject); 
                return;
            }
            
            // Only the voice count is reset here; the other static counters keep whatever they
            // hold.
            _combatVoiceCount = 0;
            _probability = new Probability(1f, "");
            // Pooled sounds are parented under this persistent object, so they survive scene
            // changes along with it.
            soundPool = new SoundPool(soundPrefab, transform);
            _musicAudioSource = GetComponent<AudioSource>();
            
            // The data assets build their lookups here, and PlaySound by name depends on them.
            sfxDataSO.Initialize();
            musicDataSO.Initialize();
            voiceDataSO.Initialize();
        }

        private void Start()
        {
            GlobalEvents.OnMapZoom += OnMapZoom;
        }

        private void OnMapZoom(float orthographicSize)
        {
            // Closer zoom gives louder scene sound. A size of 10 or more gives 0.2, a size of 7
            // gives 0.5 + 0.2 = 0.7, and a size of 4 or less hits the 0.8 cap plus 0.2, which is
            // 1.
            SceneVolume = Mathf.Min(Mathf.InverseLerp(10f, 4f, orthographicSize), 0.8f) + 0.2f;
            foreach (var sound in soundPool.activeSounds)
            {
                var soundType = sound.soundGroup.soundType;
                if (soundType is SoundType.Scene_Voice or SoundType.Scene_SFX or SoundType.Scene_Env)
                {
                    // Scaling from originVolume means repeated zooms do not compound.
                    sound.source.volume = sound.originVolume * SceneVolume;
                }
            }
        }

        #region Public

        public Sound PlaySound(SoundName soundName, MixerType type, bool probabilityCheck = true)
        {
            // The lookup result is passed on unchecked; a missing group fails ValidateSoundGroup,
            // and the call returns null.
            var soundGroup = type switch
            {
                MixerType.Music => musicDataSO.GetSoundList(soundName),
                MixerType.SFX => sfxDataSO.GetSoundList(soundName),
                MixerType.Voice => voiceDataSO.GetSoundList(soundName),
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
            
            return PlaySound(soundGroup, probabilityCheck);
        }

        
        [CanBeNull]
        public Sound PlaySound(SoundGroup soundGroup, bool probabilityCheck = true)
        {
           if(!ValidateSoundGroup(soundGroup)) return null;
           
           // With probabilityCheck false, the group's probability is ignored and every request
           // reaches the overlap check.
           if (probabilityCheck && !_probability.ResetProbability(soundGroup.probability).IsTrigger()) return null;
            
            switch (soundGroup.soundType)
            {
                case SoundType.UI_Voice:
                case SoundType.Scene_Voice:
                {
                    // A limit of 3 applies: scene voices count against the shared voice count,
                    // while UI voices fall through to the per-group and per-clip limits.
                    var sound = PlaySoundWithType(soundGroup, 3);
                    if (sound == null) return null;
                    
                    if (soundGroup.soundType is SoundType.Scene_Voice)
                    {
                        // Only the latest scene voice is kept for StopSound; earlier ones keep
                        // playing untracked.
                        _sceneVoiceSound = sound;
                    }
                    else
                    {
                        // Stop(0f) cuts the old UI voice immediately, so dialogue lines never
                        // overlap. An old voice that already ended may have been reused from the
                        // pool, by this sound or another kind of sound, and is left alone.
                        if (_uiVoiceSound != sound && _uiVoiceSound?.soundGroup.soundType == SoundType.UI_Voice)
                            _uiVoiceSound.Stop(0f);
                        _uiVoiceSound = sound;
                    }
                    return sound;
                }
                case SoundType.UI_SFX:
                case SoundType.Scene_SFX:
                    // Both SFX kinds allow three plays at once per group and per clip.
                    return PlaySoundWithType(soundGroup, 3);
                
                case SoundType.Music:
                    // The previous track is stopped with a 1.5s fade duration before the new one
                    // is tracked.
                    _musicSound?.Stop(1.5f);
                    return _musicSound = PlaySoundWithType(soundGroup, 1);
                
                case SoundType.Scene_Env:
                    // The limit passed here has no effect for environment sounds, which are
                    // blocked per clip instead.
                    return PlaySoundWithType(soundGroup, 1);
                
                default:
                    Log.Error($"语音类型错误: {soundGroup.soundType}");
                    break;
            }
            return null;
        }

        
        
        /// <summary>
        /// Only the tracked music or voices are stopped. SFX has nothing tracked, so that case does
        /// nothing.
        /// </summary>
        public void StopSound(MixerType type, float fadeDuration = 1.5f)
        {
            switch (type)
            {
                case MixerType.Music:
                    _musicSound?.Stop(fadeDuration);
                    _musicSound = null;
                    break;
                case MixerType.Voice:
                    _sceneVoiceSound?.Stop(fadeDuration);
                    _uiVoiceSound?.Stop(fadeDuration);
                    _sceneVoiceSound = null;
                    _uiVoiceSound = null;
                    break;
                case MixerType.SFX:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// SFX covers scene effects, UI effects and environment sounds; Voice covers both voice
        /// kinds. UnPauseSound uses the same grouping.
        /// </summary>
        public void PauseSound(MixerType type, float fadeDuration = 1f)
        {
            switch (type)
            {
                case MixerType.Music:
                    soundPool.activeSounds.ForEach(sound =>
                    {
                        if(sound.soundGroup.soundType == SoundType.Music)
                        {
                            sound.Pause(fadeDuration);
                        }
                    });
                    break;
                case MixerType.SFX:
                    soundPool.activeSounds.ForEach(sound =>
                    {
                        var soundType = sound.soundGroup.soundType;
                        if(soundType is SoundType.Scene_SFX or SoundType.UI_SFX or SoundType.Scene_Env)
                        {
                            sound.Pause(fadeDuration);
                        }
                    });
                    break;
                case MixerType.Voice:
                    soundPool.activeSounds.ForEach(sound =>
                    {
                        var soundType = sound.soundGroup.soundType;
                        if(soundType is SoundType.Scene_Voice or SoundType.UI_Voice)
                        {
                            sound.Pause(fadeDuration);
                        }
                    });
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public void UnPauseSound(MixerType type)
        {
            switch (type)
            {
                case MixerType.Music:
                    soundPool.activeSounds.ForEach(sound =>
                    {
                        if(sound.soundGroup.soundType == SoundType.Music)
                        {
                            sound.UnPause();
                        }
                    });
                    break;
                case MixerType.SFX:
                    soundPool.activeSounds.ForEach(sound =>
                    {
                        var soundType = sound.soundGroup.soundType;
                        if(soundType is SoundType.Scene_SFX or SoundType.UI_SFX or SoundType.Scene_Env)
                        {
                            sound.UnPause();
                        }
                    });
                    break;
                case MixerType.Voice:
                    soundPool.activeSounds.ForEach(sound =>
                    {
                        var soundType = sound.soundGroup.soundType;
                        if(soundType is SoundType.Scene_Voice or SoundType.UI_Voice)
                        {
                            sound.UnPause();
                        }
                    });
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Tracked references are cleared first, so later calls do not act on sounds that are being
        /// stopped.
        /// </summary>
        public void StopAllSound(float fadeDuration = 0f)
        {
            _musicSound = null;
            _sceneVoiceSound = null;
            _uiVoiceSound = null;
            
            // The loop walks backward so the index stays valid if Stop removes a sound from
            // activeSounds.
            for (var i = soundPool.activeSounds.Count - 1; i >= 0; i--)
            {
                soundPool.activeSounds[i].Stop(fadeDuration);
            }
        }

        public void PauseAllSound(float fadeDuration = 0f)
        {
            for (var i = soundPool.activeSounds.Count - 1; i >= 0; i--)
            {
                soundPool.activeSounds[i].Pause(fadeDuration);
            }
        }
        
        public void UnPauseAllSound()
        {
            for (var i = soundPool.activeSounds.Count - 1; i >= 0; i--)
            {
                soundPool.activeSounds[i].UnPause();
            }
        }

        #endregion

        [CanBeNull]
        private Sound PlaySoundWithType(SoundGroup soundGroup, int maxCount)
        {
            Sound sound;
            switch (soundGroup.playType)
            {
                case PlayType.RandomOne:
                {
                    // RandomOne picks one clip uniformly from the group.
                    var audio = GetValidAudio(soundGroup.audios);
                    sound = audio == null ? null : Play(soundGroup, audio, soundGroup.soundType, maxCount);
                    break;
                }
                case PlayType.Queue:
                {
                    // Queue mode plays the first clip without auto-recycle. The coroutine then
                    // swaps clips on the same source and stops it at the end.
                    sound = Play(soundGroup, soundGroup.audios[0], soundGroup.soundType, maxCount, false);
                    if (sound == null) return null;
                    // Only the first clip passed the overlap limits; later clips in the queue are
                    // not counted. Run on the sound, the sequence ends when the sound is recycled.
                    sound.StartCoroutine(SequenceCoroutine(sound, soundGroup.audios));
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return sound;
        }
        
        private static IEnumerator SequenceCoroutine(Sound sound, Audio[] audios)
        {
            // A queue with a single clip has nothing to chain.
            if (audios.Length < 2) yield break; 
            // Counts real time divided by pitch, so pausing timeScale does not stall the
            // sequence, but time while the sound is paused does not count; at pitch 2 a 4s clip
            // waits 2s.
            for (var t = 0f; t < audios[0].clip.length / sound.source.pitch; t += sound.isPaused ? 0f : Time.unscaledDeltaTime)
                yield return null; // 等待第一个音效播放完毕
    
            for (var i = 1; i < audios.Length; i++)
            {
                // Swapping the clip on the same source and calling Play keeps that source's pitch
                // and output group for every clip.
                sound.source.clip = audios[i].clip;
                // Each clip keeps the volume factor of the play and, for scene sounds, the scene
                // volume, as the first clip does.
                sound.originVolume = audios[i].volume;
                sound.source.volume = audios[i].volume * sound.soundParms.volumeFactor *
                    (sound.soundGroup.soundType is SoundType.Scene_Voice or SoundType.Scene_SFX or SoundType.Scene_Env ? SceneVolume : 1f);
                sound.source.Play();
                
                for (var t = 0f; t < audios[i].clip.length / sound.source.pitch; t += sound.isPaused ? 0f : Time.unscaledDeltaTime)
                    yield return null;
            }
    
            // The sequence ends with Stop once the last clip's time has passed.
            sound.Stop(0f);
        }
        

        #region Private

        /// <summary>
        /// 内部播放方法（统一处理所有播放模式）
        /// </summary>
        [CanBeNull]
        private Sound Play(SoundGroup soundGroup, Audio audioPlay, SoundType soundType, int maxCount, bool autoRecycle = true)
        {
            // When the overlap check refuses, no Sound is spawned and the call returns null.
            if (!CheckActiveClip(audioPlay, soundGroup, maxCount, out var volumeFactor)) return null;
            
            var sound = soundPool.Spawn();
            // Only UI SFX get a random pitch. Every play carries the volume factor the check
            // chose.
            sound.Play(audioPlay, soundGroup, new SoundParms {
                mixer = GetMixer(soundType),
                loop = soundGroup.loop,
                randomPitch = soundType == SoundType.UI_SFX,
                autoRecycle = autoRecycle,
                volumeFactor = volumeFactor,
            });
            return sound;
        }

        /// <summary>
        /// 获取随机有效音频
        /// </summary>
        [CanBeNull]
        private static Audio GetValidAudio(Audio[] audios)
        {
            if (audios == null || audios.Length == 0) return null;
            // The integer overload of Random.Range excludes its upper bound, so the index always
            // falls between 0 and Length-1.
            return audios[Random.Range(0, audios.Length)];
        }
        
        /// <summary>
        /// 获取音频混合器组
        /// </summary>
        private AudioMixerGroup GetMixer(SoundType soundType)
        {
            // The Null sound type falls back to the SFX group. masterGroup is used only to expose
            // the mixer, not for routing.
            return soundType switch
            {
                SoundType.Music => musicGroup,
                SoundType.UI_Voice => voiceGroup,
                SoundType.Scene_Voice => voiceGroup,
                SoundType.UI_SFX => sfxGroup,
                SoundType.Scene_SFX => sfxGroup,
                SoundType.Null => sfxGroup,
                SoundType.Scene_Env => envGroup,
                _ => throw new ArgumentOutOfRangeException(nameof(soundType), soundType, null)
            };
        }

        
        private static bool  ValidateSoundGroup(SoundGroup group)
        {
            // A null group, null array or empty array fails silently; only a null clip logs a
            // warning.
            if (group?.audios == null || group.audios.Length <= 0) return false;
            
            foreach (var audio in group.audios)
            {
                if (audio.clip == null)
                {
                    Log.Warning($"音频组 {group.UniqueId} 有效音频为空");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Lerps the music source's volume to 0 over duration in unscaled time, stops the source,
        /// then restores the starting volume.
        /// </summary>
        private IEnumerator FadeOutMusic(float duration = 1f)
        {
            var startVolume = _musicAudioSource.volume;
            var elapsedTime = 0f;
            while (elapsedTime < duration)
            {
                _musicAudioSource.volume = Mathf.Lerp(startVolume, 0f, elapsedTime / duration);
                elapsedTime += Time.unscaledDeltaTime;
                yield return null;
            }
            _musicAudioSource.Stop();
            _musicAudioSource.volume = startVolume; // 恢复初始音量，以便下次播放时使用
        }

        
        /// <summary>
        /// Decides whether a play may start and at what volume. When it returns true, the matching
        /// counter has already been raised, so the caller is expected to play the sound and later
        /// release it through UpdateActiveClipCount.
        /// </summary>
        private bool CheckActiveClip(Audio audioPlay, SoundGroup soundGroup, int maxCount, out float volumeFactor)
        {
            volumeFactor = 1f;
            switch (soundGroup.soundType)
            {
                case SoundType.Scene_Voice:
                {
                    var limit = maxCount > 0 ? maxCount : 1;
                    // All scene voices are counted together, not per group; with maxCount 3, a
                    // fourth voice is refused.
                    if (_combatVoiceCount >= limit) return false;
                    _combatVoiceCount++;
                    // The factor depends on how many voices are now playing: the first plays at 1,
                    // the second at 0.8, the third at 0.6.
                    volumeFactor = _combatVoiceCount switch
                    {
                        1 => 1f,
                        2 => 0.8f,
                        3 => 0.6f,
                        _ => 0.5f
                    };
                    
                    break;
                }
                case SoundType.Scene_Env:
                {
                    var clip = audioPlay.clip;
                    // A clip already playing as an environment sound is refused, whatever its
                    // group.
                    if(EnvActiveClips.Contains(clip)) return false;
                    EnvActiveClips.Add(clip);
                    break;
                }
                case SoundType.Music:
                {
                    // Music is never limited here; PlaySound stops the previous track instead.
                    break;
                }
                // Every other type lands here, UI voices included. It is limited twice: first by
                // plays of the same group, then by plays of the same clip.
                default:
                {
                    // 使用ID查询而不是引用比较
                    if (SFXSoundGroupCounter.TryGetValue(soundGroup.UniqueId, out var soundCount))
                    {
                        var limit = maxCount > 0 ? maxCount : 1;
                        soundCount++;
                        
                        // With a limit of 3, a group's first play keeps 1, the second gets 0.8 and
                        // the third 0.6. A fourth is refused before its clip is counted.
                        volumeFactor = soundCount == 2 ? 0.8f : 0.6f;
                     
                        if (soundCount > limit) return false;
                        SFXSoundGroupCounter[soundGroup.UniqueId] = soundCount;
                    }
                    else
                    {
                        SFXSoundGroupCounter.Add(soundGroup.UniqueId, 1);
                    }

                    // 检查原声效并添加
                    var clip = audioPlay.clip;
                    if (SFXClipCounter.TryGetValue(clip, out var clipCount))
                    {
                        var limit = maxCount > 0 ? maxCount : 1;
                        clipCount++;
                        
                        // The clip factor replaces the group factor. A group's second play that
                        // reuses an already playing clip ends at 0.7, not 0.8, and a third copy of
                        // the clip gets 0.4.
                        volumeFactor = clipCount == 2 ? 0.7f : 0.4f;
                        if (clipCount > limit)
                        {
                            // The group was counted above for a play that does not happen.
                            if (--SFXSoundGroupCounter[soundGroup.UniqueId] == 0) SFXSoundGroupCounter.Remove(soundGroup.UniqueId);
                            // Instead of adding another copy, the first active sound with this
                            // clip, if any, is asked to replay.
                            var soundIstance = soundPool.activeSounds.Find(x => x.clip == clip);
                            soundIstance?.RePlay();
                            return false;
                        }
                 
                        SFXClipCounter[clip] = clipCount;
                    }
                    else
                    {
                        SFXClipCounter.Add(clip, 1);
                    }
                    break;
                }
            }
           
            return true;
        }

        /// <summary>
        /// Releases the counts CheckActiveClip took for one finished play of this clip and group. A
        /// null clip is ignored.
        /// </summary>
        public static void UpdateActiveClipCount(AudioClip clip, SoundGroup soundGroup)
        {
            if(clip is null) return;
            
            switch (soundGroup.soundType)
            {
                case SoundType.Scene_Voice:
                {
                    _combatVoiceCount--;
                    break;
                }
                case SoundType.Scene_Env:
                {
                    EnvActiveClips.Remove(clip);
                    break;
                }
                case SoundType.Music:
                {
                    break;
                }
                default:
                {
                    // If the clip was never counted, the group count is left untouched as well.
                    if(!SFXClipCounter.TryGetValue(clip, out var soundCount)) return;
                    soundCount--;
                    if (soundCount == 0)
                    {
                        SFXClipCounter.Remove(clip);
                    }
                    else
                    {
                        SFXClipCounter[clip] = soundCount;
                    }
                    
                    if (!SFXSoundGroupCounter.TryGetValue(soundGroup.UniqueId, out var groupCount)) return;
                    groupCount--;
                    if (groupCount == 0)
                    {
                        SFXSoundGroupCounter.Remove(soundGroup.UniqueId);
                    }
                    else
                    {
                        SFXSoundGroupCounter[soundGroup.UniqueId] = groupCount;
                    }
                    
                    break;
                }
            }
        }

        #endregion
    }

    public class SoundPool
    {
        private readonly Transform _parent;
        private readonly Sound _soundPrefab;
        /// <summary>
        /// Holds inactive sounds waiting for reuse; activeSounds holds every spawned sound until
        /// Recycle is called.
        /// </summary>
        public readonly Queue<Sound> recycledSounds = new (256);
        public readonly List<Sound> activeSounds = new (256);
        
        public SoundPool(Sound soundPrefab, Transform parent)
        {
            _soundPrefab = soundPrefab;
            _parent = parent;
        }

        public Sound Spawn()
        {
            Sound sound;
            if (recycledSounds.Count > 0)
            {
                // A pooled sound is reactivated instead of a new one being instantiated.
                sound = recycledSounds.Dequeue();
                sound.gameObject.SetActive(true);
            }
            else
            {
                sound = Object.Instantiate(_soundPrefab, _parent);
            }
            
            activeSounds.Add(sound);
            return sound;
        }

        public void Recycle(Sound sound)
        {
            sound.gameObject.SetActive(false);
            // Removal from the list is a linear search through the active sounds.
            activeSounds.Remove(sound);
            recycledSounds.Enqueue(sound);
        }
    }
}
