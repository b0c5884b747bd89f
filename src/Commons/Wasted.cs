/*
 * Plays a one-shot defeat sequence. Play ignores repeat calls, raises the game-state event, locks
 * map drag and zoom, then runs three phases, each started by the previous tween's completion.
 * Phase1 slows time, hides hideCanvasGroup, and zooms and pans the camera. Phase2 spikes
 * post-processing values and eases them back, then Phase3 freezes time, turns the screen grayscale
 * and shows showCanvasGroup. The dim-screen button becomes clickable two seconds into Phase3;
 * clicking it hides that group, unlocks the map and returns home.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Commons.Sounds;
using Commons.Tools;
using Manager;
using UI;

namespace Commons {
    public class Wasted : MonoBehaviour {
        /// <summary>
        /// Set to the most recently awakened instance.
        /// </summary>
        public static Wasted Instance;

        [SerializeField] private Button screenDimButton;
        [SerializeField] private Camera moveCamera;
        [SerializeField] private Volume volume;
        [SerializeField] private CanvasGroup[] showCanvasGroup;
        [SerializeField] private CanvasGroup[] hideCanvasGroup;
        private ChromaticAberration _chromaticAberration;
        private ColorAdjustments _colorAdjustments;
        private WhiteBalance _whiteBalance;
        private Vignette _vignette;
        private Bloom _bloom;
        private DepthOfField _depthOfField;

        private static readonly Color DimColorFilter = new(0.8f, 0.8f, 0.8f);
        private bool _isPlaying;

        private void Awake() {
            Instance = this;
        }

        private void Start() {
            _isPlaying = false;
            // TryGet leaves a field null when the profile has no such override, and the phases
            // dereference all six, so the profile must contain each of them.
            volume.profile.TryGet(out _chromaticAberration);
            volume.profile.TryGet(out _colorAdjustments);
            volume.profile.TryGet(out _whiteBalance);
            volume.profile.TryGet(out _vignette);
            volume.profile.TryGet(out _bloom);
            volume.profile.TryGet(out _depthOfField);

            // The button stays unclickable until Phase3 enables it, so the sequence can't be left
            // early.
            screenDimButton.interactable = false;
            screenDimButton.onClick.AddListener(() => {
                // Clearing _isPlaying lets Play run again later.
                _isPlaying = false;
                SoundManager.Instance.PlaySound(SoundName.Voice_RoomJiGeAWeiDialogue_1, MixerType.Voice).dontInterrupt = true;
                foreach (CanvasGroup o in showCanvasGroup) {
                    o.DOFade(0f, 0.5f).SetUpdate(true);
                }
                MapDragger.IsDisableDragAndZoom = false;
                GameManager.ReturnToHome();
            });
        }
        
        public void Play() {
            if (_isPlaying) { return; }
            _isPlaying = true;
            GlobalEvents.NotifyOnGameStateChanged(false);
            MapDragger.IsDisableDragAndZoom = true;
            Phase1();
        }

        private void Phase1() {
            // Gameplay runs at quarter speed, while every tween here uses SetUpdate(true), meaning
            // unscaled time, so they run at full speed and still run once Phase3 sets timeScale to
            // 0.
            Time.timeScale = 0.25f;
            SoundManager.Instance.StopAllSound(0f);
            foreach (CanvasGroup o in hideCanvasGroup) {
                o.DOFade(0f, 0.3f).SetUpdate(true);
            }
            // Zooms to an orthographic size of 5 over 0.5 s, then pans to x = -20 (as clamped by
            // MapDragger) over 2 s, then starts Phase2.
            DOTween.To(() => moveCamera.orthographicSize, x => moveCamera.orthographicSize = x, 5f, 0.5f)
                .SetUpdate(true)
                .OnComplete(() => {
                    Vector3 pos = MapDragger.ClampCameraPosition(new Vector3(-20f, 0));
                    DOTween.To(() => moveCamera.transform.position, x => moveCamera.transform.position = x, pos, 2f)
                        .SetUpdate(true)
                        .OnComplete(Phase2);
                });
        }
        
        private void Phase2() {
            SoundManager.Instance.PlaySound(SoundName.Music_gta_death, MixerType.Music);
            // These values are set at once, and the sequence below eases most of them back over
            // 1.9 s; saturation stays at -20 until Phase3.
            _chromaticAberration.intensity.value = 1f;
            _colorAdjustments.contrast.value = 70f;
            _colorAdjustments.saturation.value = -20f;
            _colorAdjustments.colorFilter.value = Color.white;
            _whiteBalance.temperature.value = -50f;
            _bloom.threshold.overrideState = true;
            _bloom.intensity.value = 5f;
            _bloom.scatter.value = 0.5f;
            _depthOfField.mode.value = DepthOfFieldMode.Bokeh;
            _depthOfField.focusDistance.value = 1f;
            _depthOfField.focalLength.value = 150f;
            
            // The vignette runs on its own for 2 s, so it is still finishing when Phase3 starts at
            // 1.9 s.
            DOTween.To(() => _vignette.intensity.value, x => _vignette.intensity.value = x, 0.5f, 2f)
                .SetUpdate(true);

            DOTween.Sequence()
                .Append(DOTween.To(() => _chromaticAberration.intensity.value, x => _chromaticAberration.intensity.value = x, 0f, 1.9f))
                .Join(DOTween.To(() => _colorAdjustments.contrast.value, x => _colorAdjustments.contrast.value = x, 40f, 1.9f))
                .Join(DOTween.To(()=> _colorAdjustments.colorFilter.value, x => _colorAdjustments.colorFilter.value = x, DimColorFilter, 1.9f))
                .Join(DOTween.To(() => _whiteBalance.temperature.value, x => _whiteBalance.temperature.value = x, 20f, 1.9f))
                .Join(DOTween.To(() => _bloom.intensity.value, x => _bloom.intensity.value = x, 1f, 1.9f))
                .Join(DOTween.To(() => _depthOfField.focalLength.value, x => _depthOfField.focalLength.value = x, 0f, 1.9f))
                .SetUpdate(true)
                .OnComplete(Phase3);
        }

        private void Phase3() {
            Time.timeScale = 0f;
            _colorAdjustments.saturation.value = -100f;
            foreach (CanvasGroup o in showCanvasGroup) {
                // Inactive groups are activated first so their fade-in can be seen.
                if (!o.gameObject.activeSelf) {
                    o.gameObject.SetActive(true);
                }
                o.DOFade(1f, 0.2f).SetUpdate(true);
            }
            DOTween.Sequence()
                .Append(DOTween.To(() => _depthOfField.focalLength.value, x => _depthOfField.focalLength.value = x, 250f, 1f))
                .InsertCallback(2, () => {
                    screenDimButton.interactable = true;
                })
                .SetUpdate(true);
        }
    }
}
