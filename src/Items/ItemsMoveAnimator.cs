/*
 * Flies a UI element or a pooled sprite image to the bread or inventory icon on the top UI canvas.
 * Both Register overloads reparent the element to that canvas and apply the optional pop. They
 * then start the MoveToTarget coroutine toward the canvas-local position that GetPosition resolves
 * for the target. On arrival the element goes back to the PoolManager unless the caller asked to
 * keep it, and then the caller's callback runs.
 */
using System.Collections;
using System.Collections.Generic;
using Commons.Tools;
using Core.ToolKits;
using DG.Tweening;
using Manager;
using UnityEngine;
using UnityEngine.UI;

namespace Items
{
    /// <summary>
    /// 計算兩個 UI 的位置，以進行移動動畫
    /// </summary>
    public class ItemsMoveAnimator : MonoBehaviour
    {
        [SerializeField] private Image movementAssetPrefab;
        [SerializeField] private RectTransform inventoryButton;
        [SerializeField] private RectTransform breadIconButton;
        /// <summary>
        /// Set in Awake to the most recently awakened instance, so callers reach the animator
        /// without holding a reference.
        /// </summary>
        public static ItemsMoveAnimator Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// 移動 UI 元件的方法
        /// </summary>
        /// <param name="component">需移動的 UI 元件</param>
        /// <param name="targetType">目標 UI 類型</param>
        /// <param name="startUIPosition">當前的 UI 位置</param>
        /// <param name="parms">動畫設定</param>
        public void Register<T>
            (T component, TargetType targetType, Vector2 startUIPosition, ItemsMoveParms parms) where T : Component
        {
            // Reparenting puts the element on the top UI canvas, so its localPosition shares a
            // space with the canvas-local targets from GetPosition.
            component.transform.SetParent(GameManager.Instance.topUICanvas.transform);
            component.transform.position = startUIPosition;
            // Zero or negative values fall back to 1, so MoveToTarget never divides by zero; a
            // duration of 0 gives a one-second move.
            var moveScale = parms.scale <= 0 ? 1f : parms.scale;
            var moveDuration = parms.duration <= 0 ? 1f : parms.duration;
            var doNotRecycle = parms.doNotRecycle;
            
            switch (parms.animateType)
            {
                // Pops the element from nothing to 1.5 times its scale in half the duration, then
                // shrinks it back while it flies. With scale 2 and duration 1, it grows to 3 over
                // 0.5 s, then eases to 2 while moving for 1 s.
                case ItemsMoveAnimateType.ZoomInOut:
                    component.transform.localScale = Vector3.zero;
                    component.transform.DOScale(moveScale * 1.5f, moveDuration * 0.5f).SetEase(Ease.OutQuad).OnComplete(() =>
                    {
                        component.transform.DOScale(moveScale, moveDuration).SetEase(Ease.OutQuad);
                        var targetPosition = GetPosition(targetType);
                        StartCoroutine(MoveToTarget(component, targetPosition, moveDuration, doNotRecycle, parms.onComplete));
                    });
                    break;
                case ItemsMoveAnimateType.None:
                    if (moveScale > 0)
                    {
                        component.transform.localScale = new Vector2(moveScale, moveScale);
                    }
                    var target = GetPosition(targetType);
                    StartCoroutine(MoveToTarget(component, target, moveDuration, doNotRecycle, parms.onComplete));
                    break;
            }
        }

        /// <summary>
        /// Spawns a pooled image keyed by the sprite's name and sizes it to the sprite's rect in
        /// pixels. It then hands the image to the generic overload.
        /// </summary>
        public void Register(Sprite sprite, 
            TargetType targetType, Vector2 startUIPosition, ItemsMoveParms parms)
        {
            var movementComponent = 
                PoolManager.Instance.Spawn(movementAssetPrefab, PoolType.TopUICanvas, 
                    "MovementAsset_" + sprite.name, "MovementAsset");
            movementComponent.GetComponent<RectTransform>().sizeDelta = sprite.rect.size;
            movementComponent.sprite = sprite;
            Register(movementComponent, targetType, startUIPosition, parms);
        }

        /// <summary>
        /// 將「當前 UI 位置」與「目標 UI 位置」進行插值並移動當前 UI
        /// </summary>
        /// <param name="item">當前 UI 元件</param>
        /// <param name="targetPosition">目標 UI 位置</param>
        /// <param name="duration">移動時間</param>
        /// <param name="doNotRecycle">是否不回收(在移動完畢時)</param>
        /// <param name="onComplete">當移動動畫完成觸發的事件</param>
        private IEnumerator MoveToTarget<T>
            (T item, Vector2 targetPosition, float duration, bool doNotRecycle, System.Action onComplete) where T : Component
        {
            // SmoothStep clamps its input, so the last frame lands exactly on the target even when
            // elapsed time overshoots. With duration 1 and 0.3 s frames, the fractions are 0.3,
            // 0.6, 0.9 and then 1.
            var startPosition = item.transform.localPosition;
            var timeElapsed = 0f;
            
            while (timeElapsed < duration)
            {
                timeElapsed += Time.deltaTime;
                var t = Mathf.SmoothStep(0f, 1f, timeElapsed / duration);
                item.transform.localPosition = Vector2.Lerp(startPosition, targetPosition, t);
                yield return null;
            }
            
            // The element goes back to the pool before onComplete runs; pass doNotRecycle when the
            // caller keeps using it afterwards.
            if(doNotRecycle == false) PoolManager.Instance.Recycle(item);
            onComplete?.Invoke();
        }

        /// <summary>
        /// 返回目標 UI 元件在 Canvas 中的本機端座標
        /// </summary>
        public Vector2 GetPosition(TargetType targetType)
        {
            // Any value other than Bread or Inventory throws ArgumentOutOfRangeException, so a new
            // target type needs its own case here.
            return targetType switch
            {
                TargetType.Bread => PositionConvert2D.GetLocalPositionRelativeToCanvasRoot(breadIconButton),
                TargetType.Inventory => PositionConvert2D.GetLocalPositionRelativeToCanvasRoot(inventoryButton),
                _ => throw new System.ArgumentOutOfRangeException(nameof(targetType), targetType, null)
            };
        }
    }
}
