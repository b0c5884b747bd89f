// Stand-in for UnityEngine.Canvas, CanvasGroup, RenderMode and RectTransformUtility (Unity engine, UI module).
// Convention: a root Canvas that is not WorldSpace is a screen canvas: it places its RectTransform over the
// screen (centre at Screen.width/2, height/2, scale = scaleFactor, size = screen / scaleFactor), so positions
// under it are screen pixels. A WorldSpace canvas keeps the transform it is given; positions are world units.
using System;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        WorldSpace
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        [SerializeField] private float m_ScaleFactor = 1f;

        public float scaleFactor
        {
            get => m_ScaleFactor;
            set
            {
                m_ScaleFactor = value;
                Fit();
            }
        }

        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    if (t.TryGetComponent(out Canvas c) && c.enabled)
                    {
                        root = c;
                    }
                }
                return root;
            }
        }

        public bool isRootCanvas => rootCanvas == this;

        internal bool isScreenSpace => rootCanvas.renderMode != RenderMode.WorldSpace;

        /// <summary>Whether t is laid out in screen pixels (under a screen canvas).</summary>
        internal static bool InScreenSpace(Transform t)
        {
            var c = t.GetComponentInParent<Canvas>();
            return c != null && c.isScreenSpace;
        }

        /// <summary>Rebuilds the meshes of graphics marked dirty (each Canvas also does it in its LateUpdate).</summary>
        public static void ForceUpdateCanvases() => Graphic.RebuildDirty();

        private void OnEnable() => Fit();

        private void LateUpdate() => Graphic.RebuildDirty();

        private void Fit()
        {
            if (!isRootCanvas || renderMode == RenderMode.WorldSpace)
            {
                return;
            }
            var t = transform;
            t.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            t.localScale = new Vector3(m_ScaleFactor, m_ScaleFactor, m_ScaleFactor);
            if (t is RectTransform rt)
            {
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.sizeDelta = new Vector2(Screen.width / m_ScaleFactor, Screen.height / m_ScaleFactor);
            }
        }
    }

    /// <summary>Alpha is for the renderer (the Player's "look"); interactable gates Selectables below it;
    /// blocksRaycasts=false lets the pointer pass through the graphics below it.</summary>
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;

        /// <summary>Whether every enabled group on t and its parents, up to one with ignoreParentGroups, passes test.</summary>
        internal static bool AllAbove(Transform t, Func<CanvasGroup, bool> test)
        {
            for (; t != null; t = t.parent)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled)
                    {
                        continue;
                    }
                    if (!test(g))
                    {
                        return false;
                    }
                    if (g.ignoreParentGroups)
                    {
                        return true;
                    }
                }
            }
            return true;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Where the ray through a screen point meets the rect's plane, in the rect's local space.
        /// cam is null for screen canvases (the screen point is the world point there).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 origin = screenPoint;
            var dir = Vector3.forward;
            if (cam != null)
            {
                origin = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
                dir = cam.transform.rotation * Vector3.forward;
            }
            var normal = rect.rotation * Vector3.back;
            var facing = Vector3.Dot(dir, normal);
            if (Mathf.Abs(facing) < 1e-6f)
            {
                return false;
            }
            var world = origin + dir * (Vector3.Dot(rect.position - origin, normal) / facing);
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        /// <summary>A rect scaled to nothing contains no point.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            rect.lossyScale.x != 0f && rect.lossyScale.y != 0f &&
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
    }
}
