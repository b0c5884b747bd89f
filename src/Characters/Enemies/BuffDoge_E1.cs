/*
 * Enemy behaviour driven by per-tick state handlers. It walks its path, switches to Action when a
 * target is in attack range, and plays an attack-then-idle queue before walking again. The Spine
 * attack event only sets a flag. The next Action tick turns that flag into one real, critical hit
 * for AttackOrigin on the nearest target, which is then launched; if nothing is hit, the enemy
 * returns to Move. Reaching the end of its path kills it and fades it out.
 */
using Characters.Common;
using Characters.Controller;
using Commons.Sounds;
using Commons.Tools;
using UnityEngine;

namespace Characters.Enemies
{
    public class BuffDoge_E1 : Enemy
    {
        [SerializeField] private SoundGroup shapeshiftSound;
        [SerializeField] private SoundGroup attackSound;

        private bool _isAttackEvent;

        protected override void OnSpawn()
        {
            base.OnSpawn();

            eventManager.OnMoveComplete += OnMoveComplete;
            eventManager.OnReceiveDamage += OnReceiveDamageAnim;
            animator.SetSpineEvent(Event.attack, OnSpineAttackEvent);
            animator.SetAnimState(AnimState.Move);
        }

        protected override string GetDeathAnimationName()
        {
            return "default/death"; // 死亡动画
        }

        /// <summary>
        /// Played in order on track 0. OnAttackAnimComplete waits for the idle, so the enemy pauses
        /// after each strike before walking on.
        /// </summary>
        private static readonly string[] AttackAnimQueue = new[]
        {
            AnimName.default_attack,
            "default/idle"
        };

        protected override void TransitionToShapeshift()
        {
            // Runs its entry step once: the shapeshift animation plays a single time, and its
            // completion switches the state to Move.
            if (animator.ConsumeStateChange)
            {
                SoundManager.Instance.PlaySound(shapeshiftSound);
                animator.PlayAnimation(AnimName.shapeshift, AnimCount.Once, () => { animator.SetAnimState(AnimState.Move); });
            }
        }

        protected override void TransitionToMove()
        {
            // 进入时初始化
            if (animator.ConsumeStateChange)
            {
                animator.MovePlay();
                animator.PlayAnimation("default/walk");
            }

            // 退出时检查条件
            if (isEnemyInAttackRange)
            {
                animator.MoveStop();
                animator.SetAnimState(AnimState.Action);
            }
        }

        protected override void TransitionToAction()
        {
            // Starts the attack queue only on entering Action; later ticks just watch for the hit
            // flag.
            if (animator.ConsumeStateChange) animator.PlayAnimations(AttackAnimQueue, false, OnAttackAnimComplete);

            // 在动画关键帧触发攻击伤害
            if (_isAttackEvent)
            {
                _isAttackEvent = false;
                SoundManager.Instance.PlaySound(attackSound);
                var attackInfo = new AttackInfo
                {
                    Damage = stats.AttackOrigin,
                    IsRealDamage = true,
                    IsCrit = true
                };
                // With no target hit, the state goes back to Move at once, before the queue
                // finishes.
                var character = combat.AttackNearestTarget(attackInfo);
                if (character != null)
                {
                    CharacterHelper.LaunchCharacterToFly(character, 20, 115, false);
                }
                else
                {
                    animator.SetAnimState(AnimState.Move);
                }
            }
        }

        private void OnAttackAnimComplete()
        {
            animator.SetAnimState(AnimState.Move);
        }

        private void OnReceiveDamageAnim(Character attacker, float damage)
        {
        }

        private void OnSpineAttackEvent()
        {
            _isAttackEvent = true;
        }

        /// <summary>
        /// Arrival at the path end ends this enemy: it dies and fades out rather than waiting
        /// there.
        /// </summary>
        private void OnMoveComplete()
        {
            HandleDeath();
            effector.FadeOut();
        }

        #region 动画、事件名称定义

        private static class AnimName
        {
            public const string default_attack = "default/attack";

            public const string shapeshift = "cheems/shapeshift";
        }

        private static class Event
        {
            public const string attack = "attack";
        }


        #endregion
    }
}
