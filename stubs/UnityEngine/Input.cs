// Stand-in for UnityEngine.Input, Touch and TouchPhase (Unity engine legacy input): a mouse and touches whose state
// the host sets (EngineHost input helpers); the per-frame down/up flags and wheel are cleared by EndFrame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static Vector3 mousePositionValue;
        internal static bool[] buttonHeld = new bool[3];
        internal static bool[] buttonDown = new bool[3];
        internal static bool[] buttonUp = new bool[3];
        internal static float scroll;
        internal static List<Touch> touches = new();

        public static Vector3 mousePosition => mousePositionValue;
        public static bool touchSupported => false;
        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetMouseButton(int button) => buttonHeld[button];
        public static bool GetMouseButtonDown(int button) => buttonDown[button];
        public static bool GetMouseButtonUp(int button) => buttonUp[button];

        /// <summary>Only the "Mouse ScrollWheel" axis exists here; other axes read 0.</summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scroll : 0f;

        internal static void EndFrame()
        {
            System.Array.Clear(buttonDown);
            System.Array.Clear(buttonUp);
            scroll = 0f;
        }
    }
}
