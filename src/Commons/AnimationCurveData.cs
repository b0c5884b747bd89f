/*
 * Asset holding named animation curves; Evaluate linearly searches curves, takes the first entry
 * whose name matches and samples its AnimationCurve at the value, so the name must be present in
 * curves.
 */
using UnityEngine;

namespace Commons
{
    [CreateAssetMenu(fileName = "AnimationCure", menuName = "AnimationCure")]
    public class AnimationCurveData : ScriptableObject
    {
        public Curve[] curves;

        private AnimationCurve GetCurve(CurveName curveName)
        {
            for (int i = 0; i < curves.Length; i++)
            {
                if (curves[i].name == curveName)
                {
                    return curves[i].curve;
                }
            }        
            return null;
        }

        public float Evaluate(CurveName curveName,float value)
        {
            return GetCurve(curveName).Evaluate(value);
        }
    }
}
