// Stand-in for DOTween's Ease and LoopType enums (DG.Tweening) and the easing equations behind them.
using System;

namespace DG.Tweening
{
    // The families the game uses, with DOTween's numbers (the same in serialized data).
    public enum Ease
    {
        Linear = 1,
        InSine,
        OutQuad = 6, InOutQuad,
        InCubic, InOutCubic = 10,
        InBack = 26, OutBack
    }

    public enum LoopType
    {
        Restart, Yoyo
    }

    internal static class EaseMath
    {
        const float BackOvershoot = 1.70158f;

        // Eased progress for a raw progress t in [0,1]. Out and InOut are derived from the In curve:
        // Out(t) = 1 - In(1-t), InOut = In on the first half, Out on the second (Penner's equations).
        public static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.Linear) return t;
            if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
            int family = ((int)ease - 2) / 3, kind = ((int)ease - 2) % 3;
            if (kind == 0) return In(family, t);
            if (kind == 1) return 1f - In(family, 1f - t);
            return t < 0.5f ? In(family, 2f * t) * 0.5f : 1f - In(family, 2f - 2f * t) * 0.5f;
        }

        // Families 0-2: Sine, Quad, Cubic; otherwise Back (family 8).
        static float In(int family, float t)
        {
            switch (family)
            {
                case 0: return 1f - MathF.Cos(t * MathF.PI / 2f);
                case 1: return t * t;
                case 2: return t * t * t;
                default: return t * t * ((BackOvershoot + 1f) * t - BackOvershoot);
            }
        }
    }
}
