/*
 * Abstract base for panels that are shown and hidden through their CanvasGroup. Each direction is
 * animated with DOTween, either by flying the anchored position between posHidden and posDisplay
 * or by fading alpha. PopupShow and PopupHide check the shown state, raise the start event, run a
 * coroutine that waits one frame before tweening, and play a sound; the complete events fire from
 * the tween callbacks. The shown state is read from alpha alone.
 */
using System;
using System.Collections;
using Commons;
using Commons.Sounds;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using Core.ToolKits;
using Log = Core.ToolKits.Log;

namespace Core.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public abstract class DynamicUI : MonoBehaviour
    {
        public event Action OnShowComplete, OnHideComplete;
        public event Action OnShowStart, OnHideStart;

        [SerializeField] protected Vector2 posDisplay = Vector2.zero;
        [SerializeField] protected Ease easeIn = Ease.OutBack;
        [SerializeField] protected float displayDuration = 0.3f;

        [SerializeField] protected Vector2 posHidden = Vector2.zero;
        [SerializeField] protected Ease easeOut = Ease.InBack;
        [SerializeField] protected float hideDuration = 0.3f;

        [SerializeField] private DynamicUIType displayMode;
        [SerializeField] private DynamicUIType hideMode;

        [SerializeField] private SoundGroup showStartSound;
        [SerializeField] private SoundGroup hideSound;

        protected CanvasGroup root;
        private RectTransform _rootRT;

        /// <summary>
        /// Alpha alone decides this, so a panel mid fade-out still counts as shown, and a panel
        /// whose CanvasGroup starts at alpha 1 ignores PopupShow until it is hidden.
        /// </summary>
        public bool isShowing => root != null && root.alpha > 0;

        protected virtual void Awake()
        {
            root = GetComponent<CanvasGroup>();
            _rootRT = GetComponent<RectTransform>();

            // Panels that fly in are placed at posHidden in Awake, before any show.
            if (displayMode == DynamicUIType.Fly)
            {
                _rootRT.anchoredPosition = posHidden;
            }
        }

        public virtual void PopupShow(float duration = 0f)
        {
            if (isShowing) { return; }
            if (gameObject.activeSelf is false) { gameObject.SetActive(true); }
            OnShowStart?.Invoke();
            // A zero or negative duration falls back to the serialized default, 0.3 s unless
            // changed.
            duration = duration > 0 ? duration : displayDuration;

            switch (displayMode)
            {
                case DynamicUIType.Fly:
                    StartCoroutine(DelayedFlyIn(duration));
                    break;
                case DynamicUIType.Fade:
                    StartCoroutine(DelayedFadeIn(duration));
                    break;
                default:
                    // Only Fly and Fade are handled; any other mode throws before the sound plays.
                    throw new ArgumentOutOfRangeException();
            }

            SoundManager.Instance.PlaySound(showStartSound, true);
        }

        private IEnumerator DelayedFlyIn(float duration)
        {
            yield return null;
            // Each fly-in restarts from posHidden and turns the group fully on before moving, so
            // the panel is visible and clickable during the flight.
            _rootRT.anchoredPosition = posHidden;
            root.SetCanvasActive(true);
            _rootRT
                .DOAnchorPos(posDisplay, duration)
                .SetEase(easeIn)
                .OnComplete(OnDisplayAnimationComplete);
        }

        private IEnumerator DelayedFadeIn(float duration)
        {
            yield return null;
            // Takes clicks at once, but starts from transparent so the panel fades in; the fade runs
            // on unscaled time, as popups that pause the game show while timeScale is 0.
            root.SetCanvasActive(true);
            root.alpha = 0f;
            root.DOFade(1, duration)
                .SetUpdate(true)
                .OnComplete(OnDisplayAnimationComplete);
        }

        private void OnDisplayAnimationComplete()
        {
            OnShowComplete?.Invoke();
        }

        public virtual void PopupHide(float duration = 0f)
        {
            if (isShowing is false) { return; }
            if (gameObject.activeSelf is false) { gameObject.SetActive(true); }
            OnHideStart?.Invoke();
            duration = duration > 0 ? duration : hideDuration;

            switch (hideMode)
            {
                case DynamicUIType.Fly:
                    StartCoroutine(DelayedFlyOut(duration));
                    break;
                case DynamicUIType.Fade:
                    StartCoroutine(DelayedFadeOut(duration));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            SoundManager.Instance.PlaySound(hideSound, true);
        }

        private IEnumerator DelayedFlyOut(float duration)
        {
            yield return null;
            // Fly tweens run on scaled time, so at Time.timeScale 0 they don't advance and the
            // complete event waits.
            _rootRT
                .DOAnchorPos(posHidden, duration)
                .SetEase(easeOut)
                .OnComplete(() => OnHideAnimationComplete(posHidden));
        }

        private IEnumerator DelayedFadeOut(float duration)
        {
            yield return null;
            // Unlike the fade-in, this tween runs on scaled time, and the group stays clickable
            // until the fade ends.
            root.DOFade(0, duration)
                .OnComplete(() => OnHideAnimationComplete());
        }

        private void OnHideAnimationComplete(Vector2 endPosition = default)
        {
            // Turning the group off sets alpha to 0, which is what lets the next PopupShow pass
            // its guard; the GameObject stays active.
            root.SetCanvasActive(false);
            // The default Vector2 is (0,0), so a posHidden of zero skips this snap; in that case
            // the tween has already left the panel there.
            if (endPosition != default)
            {
                _rootRT.anchoredPosition = endPosition;
            }
            OnHideComplete?.Invoke();
        }

        private bool IsDisplayFlyInMode() => displayMode == DynamicUIType.Fly;
        private bool IsHideFlyInMode() => hideMode == DynamicUIType.Fly;
    }
}
