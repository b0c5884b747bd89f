/*
 * Pairs a curve name with a Unity AnimationCurve so curves can be set in the inspector and found
 * by name.
 */
using System;
using UnityEngine;

namespace Commons
{
    public enum CurveName
    {
        Step18Growth20,
        Step18Growth3,
        Step18Growth2,
        Step18Growth05,
    }
    
    [Serializable]
    public struct Curve
    {
        public CurveName name;
        public AnimationCurve curve;
    }
}
