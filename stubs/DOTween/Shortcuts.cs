// Stand-in for DOTween's shortcut extensions (DG.Tweening): ShortcutExtensions (Transform), DOTweenModuleUI
// (CanvasGroup, Graphic and so TMP_Text, RectTransform) and DOTweenModuleSprite (SpriteRenderer).
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration)
            => Make.V3(target, () => target.position, v => target.position = v, endValue, duration);

        // Single-axis moves change only that axis, so other tweens may drive the other axes.
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration)
            => Make.V3(target, () => target.position, v =>
            {
                var p = target.position;
                p.x = v.x;
                target.position = p;
            }, new Vector3(endValue, 0f, 0f), duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration)
            => Make.V3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration)
            => Make.V3(target, () => target.localPosition, v =>
            {
                var p = target.localPosition;
                p.y = v.y;
                target.localPosition = p;
            }, new Vector3(0f, endValue, 0f), duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
            => Make.V3(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        // Euler angles interpolated, each axis the short way round (DOTween's RotateMode.Fast).
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration)
            => new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target, duration, endValue, () => target.eulerAngles,
                v => target.rotation = Quaternion.Euler(v),
                (a, b, t) => a + new Vector3(Turn(a.x, b.x), Turn(a.y, b.y), Turn(a.z, b.z)) * t, (a, b) => a + b);

        static float Turn(float from, float to)
        {
            float d = (to - from) % 360f;
            return d > 180f ? d - 360f : (d <= -180f ? d + 360f : d);
        }

        // Scale swings around its start by punch, with fading swings, and comes back to the start.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration)
        {
            // The swing count here comes only from the duration (10 per second, at least 2), and
            // the swings fade linearly to zero. DOTween's DOPunchScale also takes optional vibrato
            // and elasticity arguments, which this stub does not accept.
            int swings = Math.Max(2, (int)(10 * duration));
            return new TweenerCore<Vector3, Vector3, VectorOptions>(target, duration, punch, () => target.localScale,
                v => target.localScale = v, (start, p, t) => start + p * (MathF.Sin(MathF.PI * swings * t) * (1f - t)), (a, b) => b);
        }
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
            => Make.Float(target, () => target.alpha, v => target.alpha = v, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
            => Make.Col(target, () => target.color, c => target.color = c, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
            => Make.Alpha(target, () => target.color, c => target.color = c, endValue, duration);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
            => Make.V2(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
            => Make.V2(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);
    }

    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
            => Make.Alpha(target, () => target.color, c => target.color = c, endValue, duration);
    }
}
