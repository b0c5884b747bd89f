/*
 * Drives a character's visual states frame by frame: a fade-out that ends by recycling the
 * character to the pool, a half-second white flash on hit, and a breathing glow while highlighted.
 * The flash and the glow write a white fill alpha through SetFillPhase, which passes it to the
 * mesh renderer and refreshes HighlightEffect. Update runs the states in a fixed order, so
 * breathing's value wins on frames where it overlaps a flash. Highlighting also moves the
 * character and its health bar onto the UI layer, and Return restores the layer captured at
 * construction.
 */
using Commons.Tools;
using HighlightPlus;
using UnityEngine;
using UnityEngine.Rendering;

namespace Characters.Controller
{
    public class EffectsController: Common.ICharacterController
    {
        /// <summary>
        /// 角色箭头高亮
        /// </summary>
        public bool isHighlight { get; private set; }

        private readonly Common.Character _character;
        private readonly HighlightEffect _highlightEffect;
        private Coroutine _shimmerCoroutine;
        private readonly int _charLayer;
        /// <summary>
        /// Static and reassigned by every constructor, with the same result each time since it is
        /// looked up by name.
        /// </summary>
        private static int _uiLayer;

        private bool _isFadingOut;
        private bool _isFlashingWhite;
        private float _fadeOutLerpT;
        private float _flashWhiteLerpT;

        private bool _isBreathing;
        private float _breathingTime;

        public EffectsController(in Common.Character character)
        {
            _character = character;
            _highlightEffect = _character.GetComponentInChildren<HighlightEffect>(true);
            _character.meshRenderer.realtimeLightmapIndex = 0;
            // Captured once so that RestoreLayer can undo SetLayer(_uiLayer).
            _charLayer = _character.gameObject.layer;
            _uiLayer = LayerMask.NameToLayer("UI");
        }

        public void Start() { }

        public void Spawn()
        {
            SetFillPhase(0);
            EnableOutline(false);
        }

        public void StatsInitialized() { }

        public void Return()
        {
            // Ends a highlight still on, so its breathing and flag do not outlive the spawn.
            SetHighlight(false);
            EnableOutline(false);
            RestoreLayer();
        }

        public void Update()
        {
            // 按帧同步实现功能
            if (_isFadingOut)
            {
                HandleFadeOut();
            }
            if (_isFlashingWhite)
            {
                HandleFlashWhite();
            }
            if (_isBreathing)
            {
                HandleBreathing();
            }
        }

        public void SetHighlight(bool isEnable)
        {
            // A repeated call with the same state does nothing, so breathing is not restarted.
            if (isHighlight == isEnable)
            {
                return;
            }
            isHighlight = isEnable;

            if (isEnable)
            {
                SetLayer(_uiLayer);
                StartBreathingEffect();
                EnableOutline(true);
            }
            else
            {
                RestoreLayer();
                StopBreathingEffect();
                SetFillPhase(0);
                _highlightEffect.highlighted = false;
            }
        }

        private void HandleFadeOut()
        {
            // The value starts at duration and is clamped to 0–1, so with a duration of 2 the
            // character stays opaque for the first second and fades over the last.
            _fadeOutLerpT -= Time.deltaTime;
            _fadeOutLerpT = Mathf.Clamp01(_fadeOutLerpT);

            _character.animator.spineSkeleton.A = _fadeOutLerpT;
            _character.healthBar.SetAlpha(_fadeOutLerpT);
            _character.shadow.SetAlpha(_fadeOutLerpT);

            // The fade ends once alpha is at or below 0.01, and the character then goes to
            // PoolManager.Recycle.
            if (_fadeOutLerpT > 0.01f)
            {
                return;
            }
            _isFadingOut = false;
            PoolManager.Instance.Recycle(_character);
        }

        private void HandleFlashWhite()
        {
            // Dividing by 0.5 makes the flash fall from 1 to 0 in half a second.
            _flashWhiteLerpT = Mathf.Clamp01(_flashWhiteLerpT - (Time.deltaTime / 0.5f));
            SetFillPhase(_flashWhiteLerpT);

            if (_flashWhiteLerpT <= 0)
            {
                _isFlashingWhite = false;
            }
        }

        private void HandleBreathing()
        {
            if (!_isBreathing)
            {
                return;
            }
            _breathingTime += Time.deltaTime;
            // Oscillates between 0.16 and 0.64, since sin 1 gives 0.24 + 0.4 and sin -1 gives
            // -0.24 + 0.4, with a period of about 2.1 seconds.
            var alpha = 0.6f * Mathf.Sin(3f * _breathingTime) * 0.4f + 0.4f;
            SetFillPhase(alpha);
        }

        public void FadeOut(float duration = 1f)
        {
            // An inactive character ignores the request, so no fade starts and the fade path does
            // not recycle it.
            if(!_character.gameObject.activeSelf)
            {
                return;
            }
            _isFadingOut = true;
            _fadeOutLerpT = duration;
        }

        public void FlashWhite()
        {
            // A hit during a running flash does not restart it; the flash keeps falling from its
            // current value.
            if (!_character.gameObject.activeSelf || _isFlashingWhite)
            {
                return;
            }
            _isFlashingWhite = true;
            _flashWhiteLerpT = 1f;
            SetFillPhase(1);
        }

        private void StartBreathingEffect()
        {
            _isBreathing = true;
            _breathingTime = 0;
        }

        private void StopBreathingEffect()
        {
            _isBreathing = false;
        }

        private void EnableOutline(bool enable)
        {
            _highlightEffect.highlighted = enable;
        }

        /// <summary>
        /// 外描边效果
        /// </summary>
        /// <param name="a">外描边亮度，0为全透明</param>
        public void SetFillPhase(float a)
        {
            // White with alpha a is packed into the renderer's realtime lightmap scale-offset
            // vector, with index 0, and then HighlightEffect refreshes its material properties.
            var fillColor = new Color(1f, 1f, 1f, a);
            _character.meshRenderer.realtimeLightmapScaleOffset = new Vector4(fillColor.r, fillColor.g, fillColor.b, fillColor.a);
            _character.meshRenderer.realtimeLightmapIndex = 0;

            _highlightEffect.UpdateMaterialProperties();
        }

        /// <summary>
        /// 角色描边效果的图层设置为特效图层 强制外描边绘制在最前方
        /// </summary>
        /// <param name="targetLayer">设定的图层</param>
        private void SetLayer(int targetLayer)
        {
            _character.gameObject.layer = targetLayer;
            _character.healthBar.SetLayer(targetLayer);
        }

        /// <summary>
        /// 恢复角色的默认图层
        /// </summary>
        private void RestoreLayer()
        {
            SetLayer(_charLayer);
        }
    }
}
