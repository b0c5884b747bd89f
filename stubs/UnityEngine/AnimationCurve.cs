// Stand-in for UnityEngine.AnimationCurve and UnityEngine.Keyframe (Unity engine): keys with tangents, evaluated
// with cubic Hermite interpolation, clamped outside the keys. An infinite tangent makes a step (holds the left value).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
    }

    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// Here keys is a public field, so writing keys[i] edits the curve; Unity's keys property
        /// returns a copy that must be assigned back.
        /// </summary>
        public Keyframe[] keys = Array.Empty<Keyframe>();

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (var i = 1; i < keys.Length; i++)
            {
                var k1 = keys[i];
                if (time > k1.time)
                {
                    continue;
                }
                var k0 = keys[i - 1];
                var dt = k1.time - k0.time;
                if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent) || dt <= 0f)
                {
                    return time < k1.time ? k0.value : k1.value;
                }
                var s = (time - k0.time) / dt;
                var s2 = s * s;
                var s3 = s2 * s;
                return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
                       + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }
}
