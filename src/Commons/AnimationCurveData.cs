using UnityEngine;

namespace Commons
{
    [CreateAssetMenu(fileName = "AnimationCure", menuName = "AnimationCure")]
    public class AnimationCurveData : ScriptableObject
    {
        public Curve[] curves;

        /// <summary>
        /// Linear search by name returns the first match and null when none.
        /// </summary>
        private AnimationCurve GetCurve(CureName cureName)
        {
            for (int i = 0; i < curves.Length; i++)
            {
                if (curves[i].name == cureName)
                {
                    return curves[i].curve;
                }
            }        
            return null;
        }

        public float Evaluate(CureName cureName,float value)
        {
            // An unknown name gives null from GetCurve and throws here.
            return GetCurve(cureName).Evaluate(value);
        }
    }
}
