/*
 * Static conversions between screen pixels, world units and canvas coordinates, reading the main
 * camera and the UI and scene canvases from GameManager.Instance on every call. The Unit methods
 * scale offsets, while the Point methods map positions, and WorldPointToUIPoint picks a route by
 * canvas type.
 */
using System;
using Manager;
using UnityEngine;
using Device = UnityEngine.Device;
using GameManager = Manager.GameManager;

namespace Core.ToolKits
{
    public static class PositionConvert2D
    {
        /// <summary>
        /// Canvas 上的二维向量转三维的世界坐标
        /// vector是一个2D向量,在世界坐标系中不能随便使用
        /// </summary>
        /// <param name="screenDelta"></param>
        /// <returns></returns>
        public static Vector3 ScreenUnitToWorldUnit(Vector2 screenDelta)
        {
            var camera = GameManager.Instance.mainCamera;
            var pixelHeight = camera.pixelHeight;
            var size = camera.orthographicSize;
            // orthographicSize is half the view height in world units, so this is world units per
            // pixel. Size 5 at 1080 pixels gives about 0.00926, turning a 100 pixel delta into
            // about 0.93 units; this holds only for an orthographic camera.
            var scaleFactor = 2f * size / pixelHeight;
            return new Vector3(screenDelta.x * scaleFactor, screenDelta.y * scaleFactor);
        }

        /// <summary>
        /// Canvas 上的二维向量转三维的世界坐标，将向量的坐标基于 UI 属性进行缩放
        /// vector是一个2D向量,在世界坐标系中不能随便使用
        /// </summary>
        /// <param name="screenDelta"></param>
        /// <returns></returns>
        public static Vector3 ScreenUnitToUIScaledWorldUnit(Vector2 screenDelta)
        {
            var uiScale = GameManager.Instance.uiCanvas.transform.localScale;
            return new Vector3(screenDelta.x * uiScale.x, screenDelta.y * uiScale.y);
        }
        
        public static Vector2 WorldUnitToUIUnit(Vector2 offsetWorld)
        {
            var mainCamera = GameManager.Instance.mainCamera;
            var uiCanvas = GameManager.Instance.uiCanvas;
            // Subtracting the projected origin cancels the camera's position and leaves a pixel
            // delta; dividing by scaleFactor gives canvas units, so 200 pixels at scale 2 become
            // 100.
            var screenOffset = mainCamera.WorldToScreenPoint(offsetWorld) - mainCamera.WorldToScreenPoint(Vector3.zero);
            return new Vector2(screenOffset.x / uiCanvas.scaleFactor, screenOffset.y / uiCanvas.scaleFactor);
        }

        public static Vector2 ScreenPointToWorldPoint(Vector2 screenPoint)
        {
            return GameManager.Instance.mainCamera.ScreenToWorldPoint(screenPoint);
        }
        
        public static Vector3 ScreenPointToUIPoint(Vector2 screenPosition)
        {
            var rootCanvas = GameManager.Instance.uiCanvas.GetComponent<RectTransform>();
            // A null camera treats the canvas as screen space overlay; the out point is local to
            // the root canvas rect and measured from its pivot.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rootCanvas, screenPosition, null, out var worldUIPoint))
            {
                Log.Error($"{screenPosition} 坐标转换失败，可能超出Canvas范围");
                return Vector3.zero;
            }
            if (!Mathf.Approximately(GameManager.Instance.uiCanvas.scaleFactor, 1))
            {
                worldUIPoint *= GameManager.Instance.uiCanvas.scaleFactor;
            }
            // Scaling by scaleFactor brings the point back to pixels, the pivot term moves the
            // origin to the rect's center, and adding half the screen moves it to the bottom-left.
            // With a centered pivot and scale 1 on 1920×1080, a click at the center gives local
            // (0,0) and returns (960,540).
            var rootCanvasRectSize = rootCanvas.rect.size;
            var sizeOffset = new Vector2(rootCanvasRectSize.x * (0.5f - rootCanvas.pivot.x),
                rootCanvasRectSize.y * (0.5f - rootCanvas.pivot.y));
            worldUIPoint += sizeOffset;
            worldUIPoint += new Vector2(Device.Screen.width * 0.5f, Device.Screen.height * 0.5f);
            return new Vector3(worldUIPoint.x, worldUIPoint.y, 0);
        }

        public static Vector2 WorldPointToScreenPoint(Vector2 worldPoint)
        {
            return GameManager.Instance.mainCamera.WorldToScreenPoint(worldPoint);
        }

        public static Vector2 WorldPointToUIPoint(Vector2 worldPoint, CanvasType canvasType)
        {
            Vector3 localPoint;
            switch (canvasType)
            {
                case CanvasType.UICanvas:
                    var screenPoint = WorldPointToScreenPoint(worldPoint);
                    localPoint = ScreenPointToUIPoint(screenPoint);
                    break;
                case CanvasType.SceneCanvas:
                    var panelRect = GameManager.Instance.sceneCanvas.GetComponent<RectTransform>();
                    // The scene canvas path maps the world point straight into the canvas's local
                    // space, with no screen step.
                    localPoint = panelRect.InverseTransformPoint(worldPoint);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(canvasType), canvasType, null);
            }
            return localPoint;
        }

        /// <summary>
        /// 获取RectTransform节点以canvas根节点为基准的相对坐标
        /// </summary>
        /// <param name="rectTransform"></param>
        /// <returns></returns>
        public static Vector2 GetLocalPositionRelativeToCanvasRoot(RectTransform rectTransform)
        {
            if (rectTransform is null) return Vector2.zero;
            
            var canvasRootRT = rectTransform.root as RectTransform;
            if (canvasRootRT is not null)
            {
                // root is the topmost transform of the hierarchy; if it isn't a RectTransform the
                // result is zero, otherwise the position is given in the root's local space, with
                // its scale and rotation removed.
                return canvasRootRT.InverseTransformPoint(rectTransform.position);
            }
            return Vector2.zero;
        }
    }
}
