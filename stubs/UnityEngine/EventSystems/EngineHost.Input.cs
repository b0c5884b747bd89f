// Host-facing input delivery (not Unity API): the Player and the tests move and press the mouse through Input's
// state and run a frame per change, so the current EventSystem (which the scene must contain) and the game's
// own Input readers see it like a real mouse. Screen points are pixels; world points go through Camera.main.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>Press and release on go (down, up and click go to it or its nearest handling parent, whatever is
        /// on top), with the mouse at its centre: two frames.</summary>
        public static void Click(GameObject go)
        {
            Press(go);
            Release(go);
        }

        public static void Press(GameObject go)
        {
            Aim(go);
            SetButton(true);
        }

        public static void Release(GameObject go)
        {
            Aim(go);
            SetButton(false);
            EventSystem.forcedTarget = null;
        }

        /// <summary>A click at a world point: the pointer raycasts there (screen canvases, world canvases, colliders).</summary>
        public static void ClickAt(Vector2 worldPoint)
        {
            MoveTo(ToScreen(worldPoint));
            SetButton(true);
            SetButton(false);
        }

        /// <summary>Press at from, move to to in 10 steps (one frame each), release: 12 frames.</summary>
        public static void Drag(Vector2 fromWorld, Vector2 toWorld)
        {
            const int steps = 10;
            Vector2 a = ToScreen(fromWorld), b = ToScreen(toWorld);
            MoveTo(a);
            SetButton(true);
            for (var i = 1; i <= steps; i++)
            {
                MoveTo(Vector2.Lerp(a, b, (float)i / steps));
                Step();
            }
            SetButton(false);
        }

        /// <summary>The mouse wheel (the "Mouse ScrollWheel" axis and scroll events) for one frame.</summary>
        public static void Scroll(float amount)
        {
            Input.scroll = amount;
            Step();
        }

        /// <summary>Where go is on screen, in pixels: its rect's centre (screen canvases are in pixels already), else
        /// its 2D collider's centre or its position through Camera.main.</summary>
        public static Vector2 ScreenPointOf(GameObject go)
        {
            var t = go.transform;
            Vector3 p = t is RectTransform rt ? rt.TransformPoint(rt.rect.center) : go.TryGetComponent(out Collider2D c) ? c.bounds.center : t.position;
            return Canvas.InScreenSpace(t) ? (Vector2)p : ToScreen(p);
        }

        private static Vector2 ToScreen(Vector2 world)
        {
            var cam = Camera.main;
            return cam != null ? cam.WorldToScreenPoint(world) : world;
        }

        private static void Aim(GameObject go)
        {
            Input.mousePositionValue = ScreenPointOf(go);
            EventSystem.forcedTarget = go;
        }

        private static void MoveTo(Vector2 screen)
        {
            Input.mousePositionValue = screen;
            EventSystem.forcedTarget = null;
        }

        private static void SetButton(bool down)
        {
            Input.buttonHeld[0] = down;
            (down ? Input.buttonDown : Input.buttonUp)[0] = true;
            Step();
        }
    }
}
