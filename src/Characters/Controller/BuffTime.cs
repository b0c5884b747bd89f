/*
 * Holds a buff's length and its end moment, which is Time.time at construction plus that length.
 */
using UnityEngine;

namespace Characters.Controller
{
    public struct BuffTime
    {
        public readonly float originalTime;
        public float time;

        public BuffTime(float duration)
        {
            originalTime = duration;
            time = Time.time + duration;
        }
    }
}
