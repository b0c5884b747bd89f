// Stand-in for DOTween's Ease and LoopType enums (DG.Tweening) and the easing equations behind them.
using System;

namespace DG.Tweening
{
    // Same order (and so the same numbers in serialized data) as DOTween's Ease.
    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    public enum LoopType
    {
        Restart, Yoyo, Incremental
    }

    internal static class EaseMath
    {
        const float BackOvershoot = 1.70158f;

        // Eased progress for a raw progress t in [0,1]. Out and InOut are derived from the In curve:
        // Out(t) = 1 - In(1-t), InOut = In on the first half, Out on the second (Penner's equations).
        public static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.Unset) ease = Ease.OutQuad;
            if (ease == Ease.Linear) return t;
            if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
            int family = ((int)ease - 2) / 3, kind = ((int)ease - 2) % 3;
            bool inOut = kind == 2;
            if (kind == 0) return In(family, t, false);
            if (kind == 1) return 1f - In(family, 1f - t, false);
            return t < 0.5f ? In(family, 2f * t, inOut) * 0.5f : 1f - In(family, 2f - 2f * t, inOut) * 0.5f;
        }

        static float In(int family, float t, bool inOut)
        {
            switch (family)
            {
                case 0: return 1f - MathF.Cos(t * MathF.PI / 2f);
                case 1: return t * t;
                case 2: return t * t * t;
                case 3: return t * t * t * t;
                case 4: return t * t * t * t * t;
                case 5: return t <= 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
                case 6: return 1f - MathF.Sqrt(1f - t * t);
                case 7:
                {
                    float p = inOut ? 0.45f : 0.3f, s = p / 4f;
                    return -MathF.Pow(2f, 10f * (t - 1f)) * MathF.Sin((t - 1f - s) * 2f * MathF.PI / p);
                }
                case 8:
                {
                    float s = inOut ? BackOvershoot * 1.525f : BackOvershoot;
                    return t * t * ((s + 1f) * t - s);
                }
                default: return 1f - OutBounce(1f - t);
            }
        }

        static float OutBounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
