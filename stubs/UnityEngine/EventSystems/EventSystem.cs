// Stand-in for UnityEngine.EventSystems (Unity UI package): EventSystem with a mouse input module, event data,
// raycast results, raycasters (GraphicRaycaster in UI/, Physics2DRaycaster here), the handler interfaces and
// ExecuteEvents-like dispatch. The current EventSystem reads Input's mouse each frame in its Update, raycasts at
// the pointer and sends enter/exit, down/up/click, begin-drag/drag/end-drag and scroll like Unity's
// StandaloneInputModule; a handler is found on the hit object or its nearest parent that has one.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Only OnEnable and OnDisable are virtual here. Unity's UIBehaviour also declares Awake,
        /// Start, OnDestroy and other messages as protected virtual, so subclasses can override
        /// them.
        /// </summary>
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Only the left button exists here; Unity's InputButton also has Right and Middle.
        /// </summary>
        public enum InputButton { Left }

        /// <summary>
        /// The EventSystem argument is ignored. Unity's constructor passes it to BaseEventData,
        /// which uses it for currentInputModule and selectedObject.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }

        public Vector2 position;
        public Vector2 delta;
        public Vector2 pressPosition;
        public Vector2 scrollDelta;
        public InputButton button;
        public bool eligibleForClick;
        public bool dragging;
        public GameObject pointerPress;
        public GameObject pointerDrag;
        public RaycastResult pointerCurrentRaycast;
        public RaycastResult pointerPressRaycast;
        public List<GameObject> hovered = new();

        public Camera pressEventCamera => pointerPressRaycast.module != null ? pointerPressRaycast.module.eventCamera : null;
        public bool IsPointerMoving() => delta.sqrMagnitude > 0f;
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingOrder;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> All = new();

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;

        protected override void OnEnable() => All.Add(this);
        protected override void OnDisable() => All.Remove(this);
    }

    /// <summary>Hits enabled 2D colliders on active objects under the pointer, through its camera (the one it sits on,
    /// else Camera.main). Put one on the main camera for clicks on colliders, as in Unity.</summary>
    public class Physics2DRaycaster : BaseRaycaster
    {
        public override Camera eventCamera => TryGetComponent(out Camera cam) ? cam : Camera.main;

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var cam = eventCamera;
            if (cam == null)
            {
                return;
            }
            var world = cam.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y, 0f));
            // Every collider at the point is hit. Unity's Physics2DRaycaster also filters by its
            // eventMask and the camera's culling mask, and records a sorting layer, which this
            // result has no field for.
            foreach (var col in Physics2D.OverlapPointAll(world))
            {
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = col.gameObject,
                    module = this,
                    distance = col.transform.position.z - cam.transform.position.z,
                    sortingOrder = col.TryGetComponent(out Renderer r) ? r.sortingOrder : 0
                });
            }
        }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> Systems = new();

        // Set by EngineHost.Click/Press/Release: the pointer then "hits" this object instead of raycasting.
        internal static GameObject forcedTarget;

        public int pixelDragThreshold = 10;
        private PointerEventData _pointer;

        public static EventSystem current
        {
            get
            {
                Systems.RemoveAll(s => s == null);
                return Systems.Count > 0 ? Systems[0] : null;
            }
        }

        protected override void OnEnable() => Systems.Add(this);
        protected override void OnDisable() => Systems.Remove(this);

        /// <summary>Every enabled raycaster's hits, topmost first: screen-space canvases by sortingOrder, then world
        /// canvases and colliders by sortingOrder, then (same raycaster) later in hierarchy, then nearer the camera.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var r in BaseRaycaster.All.ToArray())
            {
                if (r != null && r.IsActive())
                {
                    r.Raycast(eventData, raycastResults);
                }
            }
            for (var i = 0; i < raycastResults.Count; i++)
            {
                var hit = raycastResults[i];
                hit.index = i;
                raycastResults[i] = hit;
            }
            raycastResults.Sort(Compare);
        }

        private static int Compare(RaycastResult a, RaycastResult b)
        {
            // Between different raycasters, Unity first compares their cameras' depth and, after
            // sortOrderPriority, their renderOrderPriority. It then compares sorting layers before
            // sortingOrder. This comparer checks none of those.
            if (a.module != b.module && a.module.sortOrderPriority != b.module.sortOrderPriority)
            {
                return b.module.sortOrderPriority.CompareTo(a.module.sortOrderPriority);
            }
            if (a.sortingOrder != b.sortingOrder)
            {
                return b.sortingOrder.CompareTo(a.sortingOrder);
            }
            if (a.module == b.module && a.depth != b.depth)
            {
                return b.depth.CompareTo(a.depth);
            }
            return a.distance != b.distance ? a.distance.CompareTo(b.distance) : a.index.CompareTo(b.index);
        }

        private void Update()
        {
            if (current == this)
            {
                ProcessMouse();
            }
        }

        // One frame of the left mouse button, in Unity's order: press/release, enter/exit, drag, scroll.
        private void ProcessMouse()
        {
            var p = _pointer ??= new PointerEventData(this) { position = Input.mousePosition };
            Vector2 pos = Input.mousePosition;
            p.delta = pos - p.position;
            p.position = pos;
            p.scrollDelta = new Vector2(0f, Input.scroll);
            p.pointerCurrentRaycast = RaycastPointer(p);
            var over = p.pointerCurrentRaycast.gameObject;

            // On press, Unity's module also sends initialize-potential-drag to the drag handler,
            // counts clicks and changes the selected object; none of that happens here.
            if (Input.GetMouseButtonDown(0))
            {
                p.eligibleForClick = true;
                p.delta = Vector2.zero;
                p.dragging = false;
                p.pressPosition = p.position;
                p.pointerPressRaycast = p.pointerCurrentRaycast;
                var pressed = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(over, h => h.OnPointerDown(p));
                p.pointerPress = pressed != null ? pressed : ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                p.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            }
            if (Input.GetMouseButtonUp(0))
            {
                ExecuteEvents.Execute<IPointerUpHandler>(p.pointerPress, h => h.OnPointerUp(p));
                var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (p.pointerPress != null && p.pointerPress == clickHandler && p.eligibleForClick)
                {
                    ExecuteEvents.Execute<IPointerClickHandler>(p.pointerPress, h => h.OnPointerClick(p));
                }
                // No drop event is sent here. Unity sends OnDrop (IDropHandler) to the handler
                // under the pointer before OnEndDrag.
                if (p.pointerDrag != null && p.dragging)
                {
                    ExecuteEvents.Execute<IEndDragHandler>(p.pointerDrag, h => h.OnEndDrag(p));
                }
                p.eligibleForClick = p.dragging = false;
                p.pointerPress = p.pointerDrag = null;
            }
            Hover(p, over);
            if (p.pointerDrag != null && Input.GetMouseButton(0) && p.IsPointerMoving())
            {
                if (!p.dragging && (p.pressPosition - p.position).sqrMagnitude >= pixelDragThreshold * pixelDragThreshold)
                {
                    ExecuteEvents.Execute<IBeginDragHandler>(p.pointerDrag, h => h.OnBeginDrag(p));
                    p.dragging = true;
                }
                if (p.dragging)
                {
                    // Dragging cancels the press (and its click) on another object than the dragged one.
                    if (p.pointerPress != p.pointerDrag)
                    {
                        ExecuteEvents.Execute<IPointerUpHandler>(p.pointerPress, h => h.OnPointerUp(p));
                        p.eligibleForClick = false;
                        p.pointerPress = null;
                    }
                    ExecuteEvents.Execute<IDragHandler>(p.pointerDrag, h => h.OnDrag(p));
                }
            }
            if (p.scrollDelta.sqrMagnitude > 0f)
            {
                ExecuteEvents.ExecuteHierarchy<IScrollHandler>(over, h => h.OnScroll(p));
            }
        }

        private RaycastResult RaycastPointer(PointerEventData p)
        {
            var target = forcedTarget;
            if (target == null)
            {
                var hits = new List<RaycastResult>();
                RaycastAll(p, hits);
                return hits.Count > 0 ? hits[0] : default;
            }
            var canvas = target.GetComponentInParent<Canvas>();
            BaseRaycaster module = canvas != null ? canvas.rootCanvas.GetComponent<GraphicRaycaster>() : null;
            module ??= BaseRaycaster.All.Find(r => r is Physics2DRaycaster);
            return new RaycastResult { gameObject = target, module = module };
        }

        // Enter goes to the new target and each of its parents not hovered yet; exit to hovered ones no longer above it.
        private static void Hover(PointerEventData p, GameObject target)
        {
            var chain = new List<GameObject>();
            for (var t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                chain.Add(t.gameObject);
            }
            foreach (var go in p.hovered.ToArray())
            {
                if (!chain.Contains(go))
                {
                    ExecuteEvents.Execute<IPointerExitHandler>(go, h => h.OnPointerExit(p));
                }
            }
            foreach (var go in chain)
            {
                if (!p.hovered.Contains(go))
                {
                    ExecuteEvents.Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(p));
                }
            }
            p.hovered = chain;
        }
    }

    /// <summary>Sends an event to the components of one object, like Unity's ExecuteEvents: only to enabled behaviours,
    /// and a handler's exception is reported (EngineHost.Exceptions, logged) without stopping the others.</summary>
    internal static class ExecuteEvents
    {
        private static List<T> Handlers<T>(GameObject go)
        {
            var list = new List<T>();
            // Components that are not Behaviours still get events here even when their GameObject
            // is inactive. Unity's ExecuteEvents sends nothing to an object that is not active in
            // the hierarchy.
            if (go != null)
            {
                foreach (var c in go.GetComponents<Component>())
                {
                    if (c is T h && (c is not Behaviour b || b.isActiveAndEnabled))
                    {
                        list.Add(h);
                    }
                }
            }
            return list;
        }

        public static void Execute<T>(GameObject target, Action<T> call)
        {
            foreach (var h in Handlers<T>(target))
            {
                try
                {
                    call(h);
                }
                catch (Exception e)
                {
                    EngineHost.Report(e);
                }
            }
        }

        public static GameObject GetEventHandler<T>(GameObject root)
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Count > 0)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, Action<T> call)
        {
            var target = GetEventHandler<T>(root);
            Execute(target, call);
            return target;
        }
    }
}
