/*
 * Reports whether a tap or left click finished this frame and where, so callers can treat touch
 * and mouse input as one click. On Android and iPhone players it scans the current touches; on
 * every other platform, editors included, it checks whether the left mouse button was released.
 */
using UnityEngine;

namespace Core
{
    public static class Interaction
    {
        public static bool IsClick(out Vector2 mousePosition)
        {
            if (IsMobilePlatform)
            {
                // Touches are checked in index order and the first Ended one wins; for example,
                // with touch 0 still Moved and touch 1 Ended, touch 1's position is returned.
                for (int i = 0; i < Input.touchCount; i++)
                {
                    var touch = Input.GetTouch(i);
                    if (touch.phase == TouchPhase.Ended)
                    {
                        mousePosition = touch.position;
                        return true;
                    }
                }
            }
            else if(Input.GetMouseButtonUp(0))
            {
                mousePosition = Input.mousePosition;
                return true;
            }
            
            // No click finished this frame, but the out parameter still has to be assigned, so it
            // gets zero.
            mousePosition = Vector2.zero;
            return false;
        }

        private static bool IsDesktopPlatform
        {            
            get
            {
                return Application.platform == RuntimePlatform.WindowsPlayer ||
                       Application.platform == RuntimePlatform.OSXPlayer ||
                       Application.platform == RuntimePlatform.LinuxPlayer ||
                       Application.platform == RuntimePlatform.WindowsEditor ||
                       Application.platform == RuntimePlatform.OSXEditor ||
                       Application.platform == RuntimePlatform.LinuxEditor;
            }
        }
        private static bool IsMobilePlatform => Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
    }
}
