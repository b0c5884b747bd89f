/*
 * Settings panel that pauses the game while open and resumes it on close. Each control writes its
 * value to SceneManager's settings, applies it and saves it to PlayerPrefs under a matching key.
 * The restart and home buttons call GameManager and then close the panel. Start attaches the
 * listeners first and then loads the saved values into the controls, and the UI scale slider is
 * throttled and snapped to steps of 0.05.
 */
using Commons.Tools;
using Core.ToolKits;
using Manager;
using UI.Components;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popups
{
    public class SettingPopup : Core.UI.DynamicUI
    {
        #region 配置信息
        
        [SerializeField] private Image screenDimImage;
        [SerializeField] private ToggleGroup fpsToggleGroup;
        [SerializeField] private ToggleSwitch displayDamageNumberToggle;
        [SerializeField] private ToggleSwitch displayHealthBarToggle;
        [SerializeField] private Slider uiScaleSlider;
        [SerializeField] private TMPro.TextMeshProUGUI uiScaleText;
        [SerializeField] private Button restartButton;
        [SerializeField] private Button homeButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private Slider musicVolumeSlider;
        [SerializeField] private Slider sfxVolumeSlider;
        
        #endregion

        #region 生命周期

        private void Start()
        {
            if (isShowing) root.SetCanvasActive(false);

            AddButtonListeners();
            AddSettingListeners();
            // Runs after the listeners are attached, so setting a Unity Slider or Toggle to a
            // different value here fires its listener, which reapplies and resaves it.
            LoadConfig();
        }

        public override void PopupShow(float duration = 0)
        {
            base.PopupShow(duration);
            // The game pauses after the panel opens, and PopupHide resumes it before hiding.
            GameManager.PauseGame();
        }

        public override void PopupHide(float duration = 0)
        {
            GameManager.ResumeGame();
            base.PopupHide(duration);
        }
        
        #endregion

        #region 设置加载与保存

        /// <summary>
        /// 加载面板保存的数据
        /// </summary>
        private void LoadConfig()
        {
            // FPSLevel is used as an index into the child toggles, so their order must match the
            // levels 0, 1 and 2 that the listeners save.
            fpsToggleGroup.GetComponentsInChildren<Toggle>()[SceneManager.FPSLevel].isOn = true;
            uiScaleSlider.value = SceneManager.UIScale;
            displayHealthBarToggle.isOn = SceneManager.HealthBarVisible;
            displayDamageNumberToggle.isOn = SceneManager.DamageNumberVisible;
            musicVolumeSlider.value = SceneManager.MusicVolume;
            sfxVolumeSlider.value = SceneManager.SFXVolume;
        }
        
        /// <summary>
        /// 设置面板相关按钮回调
        /// </summary>
        private void AddButtonListeners()
        {
            closeButton.onClick.AddListener(() => PopupHide());
            
            restartButton.onClick.AddListener(() =>
            {
                // Restart and home both close the panel afterwards, which also resumes the game.
                GameManager.RestartGame();
                PopupHide();
            });
            
            homeButton.onClick.AddListener(() =>
            {
                GameManager.ReturnToHome();
                PopupHide();
            });
        }
        
        /// <summary>
        /// 设置面板相关设置变化回调事件
        /// </summary>
        private void AddSettingListeners()
        {
            // FPS
            var toggles = fpsToggleGroup.GetComponentsInChildren<Toggle>();
            foreach (var toggle in toggles)
            {
                toggle.onValueChanged.AddListener((isOn) =>
                {
                    // A toggle group also fires for the toggle being switched off; only the one
                    // turned on acts.
                    if (!isOn) return;
                    // Toggles are matched by GameObject name: low, high and max set 30, 60 and 144
                    // frames per second and save levels 0, 1 and 2; any other name does nothing.
                    switch (toggle.transform.name)
                    {
                        case "Toggle_FPS_low":
                            Application.targetFrameRate = 30;
                            SceneManager.FPSLevel = 0;
                            PlayerPrefs.SetInt("FPSLevel", 0);
                            break;
                        case "Toggle_FPS_high":
                            Application.targetFrameRate = 60;
                            SceneManager.FPSLevel = 1;
                            PlayerPrefs.SetInt("FPSLevel", 1);
                            break;
                        case "Toggle_FPS_max":
                            Application.targetFrameRate = 144;
                            SceneManager.FPSLevel = 2;
                            PlayerPrefs.SetInt("FPSLevel", 2);
                            break;
                    }
                });
            }

            uiScaleSlider.onValueChanged.AddListener(value =>
            {
                // 减少UI缩放微调带来的UI刷新
                if (Mathf.Abs(value - _lastProcessedValue) < SliderChangeThreshold)
                    return;

                // Changes smaller than SliderChangeThreshold (0.025) from the last handled value
                // are ignored; _lastProcessedValue starts at 0, so a loaded scale of 1 is handled.
                _lastProcessedValue = value;
                // Snaps to steps of 0.05: 1.13 becomes round(22.6) / 20 = 23 / 20 = 1.15.
                float newValue = Mathf.Round(value * 20f) / 20f;
                SceneManager.UIScale = newValue;
                GameManager.Instance.UIScale(newValue);
                PlayerPrefs.SetFloat("UIScale", newValue);

                // The label shows two decimals, e.g. 1.15.
                uiScaleText.text = $"{newValue:0.00} 倍";
            });
            
            displayHealthBarToggle.onValueChanged.AddListener(isOn =>
            {
                SceneManager.HealthBarVisible = isOn;
                // Health bar visibility is also broadcast through GlobalEvents; the damage-number
                // setting below is only stored and saved.
                GlobalEvents.NotifyOnHealthBarVisibilityChanged(isOn);
                PlayerPrefs.SetInt("HealthBarVisible", isOn ? 1 : 0);
            });

            displayDamageNumberToggle.onValueChanged.AddListener(isOn =>
            {
                SceneManager.DamageNumberVisible = isOn;
                PlayerPrefs.SetInt("DamageNumberVisible", isOn ? 1 : 0);
            });

            musicVolumeSlider.onValueChanged.AddListener(value =>
            {
                // Volumes go to SceneManager.Instance unchanged and are saved under MusicVolume
                // and SFXVolume.
                SceneManager.Instance.SetMusicVolume(value);
                PlayerPrefs.SetFloat("MusicVolume", value);
            });
            
            sfxVolumeSlider.onValueChanged.AddListener(value =>
            {
                SceneManager.Instance.SetSFXVolume(value);
                PlayerPrefs.SetFloat("SFXVolume", value);
            });
        }

        /// <summary>
        /// Minimum slider movement, in scale units, before the UI scale is reapplied.
        /// </summary>
        private const float SliderChangeThreshold = 0.025f;
        /// <summary>
        /// Last UI scale slider value that passed the threshold; it keeps the raw value, not the
        /// snapped one.
        /// </summary>
        private float _lastProcessedValue;
        #endregion
    }
}
