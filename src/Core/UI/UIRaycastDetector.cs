/*
 * Raycasts the current EventSystem at the pointer's position, reusing one static PointerEventData
 * and one static result list across calls. The generic check reports the first hit whose object or
 * a parent has T. The plain check is true for any hit from a GraphicRaycaster, or, unless
 * ignoreTagCheck is set, from an object tagged UI.
 */
using System.Collections.Generic;
using Manager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameManager = Manager.GameManager;

namespace Core.UI
{
    public class UIRaycastDetector : MonoBehaviour
    {
        private static readonly List<RaycastResult> RaycastResults = new();
        private static PointerEventData _eventData;

        // 检查指针是否在 UI 元素之上
        public static bool IsPointerOverUI<T>(out T component) where T : Component
        {
            InitialEventData();
            RaycastResults.Clear();
            EventSystem.current.RaycastAll(_eventData, RaycastResults);

            // RaycastAll sorts hits from front to back, so this returns the frontmost match.
            foreach (var result in RaycastResults)
            {
                component = result.gameObject.GetComponentInParent<T>();
                if (component != null)
                {
                    return true;
                }
            }
            component = null;
            return false;
        }
        
        public static bool IsPointerOverUI(bool ignoreTagCheck = false)
        {
            InitialEventData();
            RaycastResults.Clear();
            EventSystem.current.RaycastAll(_eventData, RaycastResults);
            
            foreach (var result in RaycastResults)
            {
                if (result.module is GraphicRaycaster || (!ignoreTagCheck &&result.gameObject.CompareTag("UI")))
                {
                    return true;
                }
            }
            return false;
        }

        private static void InitialEventData()
        {
            // Created once, with the EventSystem that is current at that time, and reused
            // afterwards.
            _eventData ??= new PointerEventData(EventSystem.current);
            if (GameManager.TouchSupported)
            {
                var touchCount = Input.touchCount;
                // With several touches the last one wins; with no touches the previous position
                // stays.
                for (var i = 0; i < touchCount; i++)
                {
                    _eventData.position = Input.GetTouch(i).position;
                }
            }
            else
            {
                _eventData.position = Input.mousePosition;
            }
        }
    }
}
