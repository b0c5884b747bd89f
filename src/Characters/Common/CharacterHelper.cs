/*
 * Static helpers that act on characters from outside. They cover a single-highlight tracker kept
 * in a caller-owned reference and a pointer hit test against clickable character colliders. Two
 * DOTween motions complete the set: a drop onto a point, and a launch along a thrown arc that also
 * kills the character. Both motions time themselves from a gravity of 9.8.
 */
using System.Collections.Generic;
using Characters.Controller;
using Commons.Sounds;
using Commons.Tools;
using Core.ToolKits;
using DG.Tweening;
using UnityEngine;

namespace Characters.Common
{
    /// <summary>
    /// 负责提供角色基础操作的辅助类
    /// </summary>
    public static class CharacterHelper
    {
        /// <summary>
        /// 高亮传入的对象，并自动取消其他已经高亮的对象
        /// </summary>
        public static void Highlight<T>(in T target, ref Character cache) where T : Character
        {
            // The cached character loses its glow and the reference is cleared before the new
            // target is lit and stored.
            Unhighlight(ref cache);
            if (cache == target) return; //解决重复点击后遗留问题
            target.effector?.SetHighlight(true);
            cache = target;
        }

        public static void Unhighlight<T>(ref T target) where T : Character
        {
            // Tolerates null on both the character and its effects controller, and the caller's
            // reference is always nulled.
            target?.effector?.SetHighlight(false);
            target = null;
        }
        /// <summary>
        /// 查询是否有某个对象在鼠标点处
        /// </summary>
        /// <param name="mousePosition"></param>
        /// <param name="character"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        private static readonly List<Collider2D> OverlapResults = new List<Collider2D>();

        public static bool IsPointerOver<T>(Vector2 mousePosition, out T character) where T : Character
        {
            // Results go into one shared list that is reused across calls, and only the first hit
            // is examined.
            var count = Physics2D.OverlapPoint(
                PositionConvert2D.ScreenPointToWorldPoint(mousePosition),
                LayerFilter.CharacterClickableFilter,
                OverlapResults);
            if (count > 0)
            {
                var hitCollider = OverlapResults[0];
                character = null;
                // Asking for the base type accepts any character above the hit collider. A
                // subclass is accepted only when the collider's tag equals the class name, so an
                // Enemy needs a collider tagged "Enemy".
                if (typeof(T) == typeof(Character))
                {
                    var otherCharacter = hitCollider.GetComponentInParent<Character>();
                    if (otherCharacter != null)
                    {
                        character = otherCharacter as T;
                        return true;
                    }
                }
                else
                {
                    var tag = typeof(T).Name;
                    if (hitCollider.CompareTag(tag))
                    {
                        character = hitCollider.GetComponentInParent<T>();
                        if (character != null)
                        {
                            return true;
                        }
                    }
                }
            }
            character = null;
            return false;
        }

        public static void FallCharacter(Character character, Vector2 position, Callback onComplete = null)
        {
            var distance = Vector2.Distance(position, character.position2D);
            // Free-fall time is t = sqrt(2d / 9.8), so a 4.9 unit drop takes 1 second.
            var time = Mathf.Sqrt(2 * distance / 9.8f);
            character.transform
                .DOMove(position, time)
                .SetEase(Ease.InCubic)
                .OnComplete(() =>
                {
                    // The caller's callback runs even if the character died during the fall; only
                    // the landing behavior is skipped.
                    onComplete?.Invoke();
                    if (character.isDeath) return; // 在动画播放中被判定死亡时，跳过后续动画。
                    // Drops longer than 0.2 units play the landing sound and the get-up animation,
                    // and every surviving character returns to Move.
                    if (distance > 0.2f)
                    {
                        SoundManager.Instance.PlaySound(SoundName.SFX_fall_ground, MixerType.SFX);
                        character.animator.PlayMixedAnimation("default/get_up", AnimCount.Once, 2);
                    }
                    character.animator.SetAnimState(AnimState.Move);
                });
        }

        public static void LaunchCharacterToFly(Character character, float force, float angle, bool isRotation)
        {
            // The character is unclickable and restrained from the moment of launch.
            character.Selectable = false;
            character.animator.SetAnimState(AnimState.Restrained);
            character.animator.PlayAnimation("default/launch");
            float angleInRadians = angle * Mathf.Deg2Rad; // 将角度转换为弧度
            Vector3 velocity = new Vector3(Mathf.Cos(angleInRadians) * force, Mathf.Sin(angleInRadians) * force, 0);
            // Time until the arc returns to its start height: force 10 at 30 degrees gives vy = 5
            // and about 1.02 seconds.
            float totalTime = (2 * velocity.y) / 9.8f; // 根据抛体运动公式计算飞行时间
            Vector3 startPosition = character.SkeletonTransform.position;
            float currentTime = 0; // 当前时间
            DOTween.To(() => currentTime, t => currentTime = t, totalTime, totalTime)
                .SetEase(Ease.Linear).OnUpdate(() =>
                {
                    Vector3 currentPosition = startPosition + new Vector3(
                        velocity.x * currentTime, // 水平方向位置随时间变化
                        velocity.y * currentTime + 0.5f * -9.8f * currentTime * currentTime, // 垂直方向位置应用重力加速度
                        0
                    );
                    // Only the skeleton moves, so the root, colliders and shadow stay where they
                    // were.
                    character.SkeletonTransform.position = currentPosition;
                });

            // The kill happens at launch, while the arc tween plays on independently of Update.
            character.KillSelf();
        }
    }
}
