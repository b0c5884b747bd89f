using Commons.Sounds;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Manager
{
    /// <summary>
    /// Lives across scene loads: loads scenes behind a black fade, and keeps the settings that
    /// SettingPopup saves to PlayerPrefs (same keys) in static fields.
    /// </summary>
    public class SceneManager : MonoBehaviour
    {
        private static SceneManager _instance;

        /// <summary>
        /// Made on first use; Awake builds the fade screen and keeps it with DontDestroyOnLoad.
        /// </summary>
        public static SceneManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new GameObject("[SceneManager]").AddComponent<SceneManager>();
                return _instance;
            }
        }

        /// <summary>
        /// 0, 1, 2: 30, 60, 144 FPS.
        /// </summary>
        public static int FPSLevel = 1;
        public static float UIScale = 1f;
        public static bool HealthBarVisible = true;
        public static bool DamageNumberVisible = true;
        public static float MusicVolume = 1f;
        public static float SFXVolume = 1f;

        private const float FadeDuration = 0.5f;
        private CanvasGroup _fadeGroup;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);

            // A full-screen black image over every other canvas, transparent until a load.
            gameObject.AddComponent<Canvas>().sortingOrder = 1000;
            _fadeGroup = gameObject.AddComponent<CanvasGroup>();
            _fadeGroup.alpha = 0f;
            _fadeGroup.blocksRaycasts = false;
            var image = new GameObject("Fade", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            image.color = Color.black;
            var rect = image.rectTransform;
            rect.SetParent(transform, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
        }

        /// <summary>
        /// Fades to black, loads the scene at normal time scale, then fades back in. Unscaled time,
        /// so it also runs while the game is paused; the fade blocks clicks while it runs.
        /// </summary>
        public void LoadSceneWithFade(string sceneName)
        {
            _fadeGroup.blocksRaycasts = true;
            _fadeGroup.DOFade(1f, FadeDuration).SetUpdate(true).OnComplete(() =>
            {
                Time.timeScale = 1f;
                UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
                _fadeGroup.DOFade(0f, FadeDuration).SetUpdate(true).OnComplete(() => _fadeGroup.blocksRaycasts = false);
            });
        }

        /// <summary>
        /// Reads the saved settings (defaults when never saved) and applies frame rate and volumes.
        /// </summary>
        public void LoadHomeSceneInitialPrefs()
        {
            FPSLevel = PlayerPrefs.GetInt("FPSLevel", 1);
            UIScale = PlayerPrefs.GetFloat("UIScale", 1f);
            HealthBarVisible = PlayerPrefs.GetInt("HealthBarVisible", 1) == 1;
            DamageNumberVisible = PlayerPrefs.GetInt("DamageNumberVisible", 1) == 1;
            MusicVolume = PlayerPrefs.GetFloat("MusicVolume", 1f);
            SFXVolume = PlayerPrefs.GetFloat("SFXVolume", 1f);

            Application.targetFrameRate = FPSLevel switch
            {
                0 => 30,
                2 => 144,
                _ => 60
            };
            SetMusicVolume(MusicVolume);
            SetSFXVolume(SFXVolume);
        }

        /// <summary>
        /// As for the home scene, plus the UI scale of the game scene's canvas.
        /// </summary>
        public void LoadGameSceneInitialPrefs()
        {
            LoadHomeSceneInitialPrefs();
            GameManager.Instance.UIScale(UIScale);
        }

        public void SetMusicVolume(float volume)
        {
            MusicVolume = volume;
            SoundManager.Instance.AudioMixer.SetFloat("MusicVolume", ToDecibel(volume));
        }

        public void SetSFXVolume(float volume)
        {
            SFXVolume = volume;
            SoundManager.Instance.AudioMixer.SetFloat("SFXVolume", ToDecibel(volume));
        }

        /// <summary>
        /// Slider value 0..1 to mixer decibels: 1 gives 0 dB, 0 gives -80 dB (silent).
        /// </summary>
        private static float ToDecibel(float volume)
        {
            return Mathf.Log10(Mathf.Max(volume, 0.0001f)) * 20f;
        }
    }
}
