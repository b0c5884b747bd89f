/*
 * Frame throttle over a counter the caller owns: starting at 0 with interval 10, ten calls return
 * false and the eleventh returns true and resets the counter.
 */
using UnityEngine;

namespace Core.ToolKits
{
    public static class Timer
    {
        public static bool IsActionFrame(ref int frameCount, int frameInterval = 10)
        {
            if (frameCount < frameInterval)
            {
                frameCount += 1;
                return false;
            }
            frameCount = 0;
            return true;
        }
    }
}
