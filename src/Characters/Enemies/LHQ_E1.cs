/*
 * Walking melee enemy. In attack range it loops its attack animation and deals AttackData to the
 * nearest target on each Spine attack event. It returns to Move after a swing that ends with no
 * target in range. A second Spine event, audio_sword_swing, plays the swing sound. Taking damage
 * layers a one-time hit animation, and reaching the path end kills it and fades it out.
 */
using Characters.Common;
using Characters.Controller;
using Commons.Particles;
using Commons.Sounds;
using Commons.Tools;
using UnityEngine;

namespace Characters.Enemies
{
    public class LHQ_E1 : Enemy
    {
        [SerializeField] private SoundGroup swordSwingSound;
        [SerializeField] private EffectName swordHitEffectName;
        [SerializeField] private Vector2 swordHitEffectOffset;

        private bool _isAttackEvent;

        protected override void OnSpawn()
        {
            base.OnSpawn();

            eventManager.OnMoveComplete += OnMoveComplete;
            eventManager.OnReceiveDamage += OnReceiveDamageAnim;
            animator.SetSpineEvent(Event.attack, OnSpineAttackEvent);
            animator.SetAnimState(AnimState.Move);
            animator.SetSpineEvent("audio_sword_swing", () => { SoundManager.Instance.PlaySound(swordSwingSound); });
        }

        protected override string GetDeathAnimationName()
        {
            return "default/death"; // 死亡动画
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

        /// <summary>
        /// PlayAnimation's default count 0 loops the swing, so the range check in
        /// OnAttackAnimComplete runs after every swing.
        /// </summary>
        protected override void TransitionToAction()
        {
            if (animator.ConsumeStateChange)
                animator.PlayAnimation(AnimName.default_attack, completeCallback: OnAttackAnimComplete);

            // 在动画关键帧触发攻击伤害
            if (_isAttackEvent)
            {
                _isAttackEvent = false;
                combat.AttackNearestTarget(stats.AttackData);
            }
        }

        private void OnAttackAnimComplete()
        {
            if (!isEnemyInAttackRange) animator.SetAnimState(AnimState.Move);
        }

        private void OnReceiveDamageAnim(Character attacker, float damage)
        {
            // Played on track 1 over the walk or attack. With a count of one, the track fades to
            // empty over 0.2 s after it ends.
            animator.PlayMixedAnimation("default/mixed_hit", AnimCount.Once);
        }

        private void OnSpineAttackEvent()
        {
            // The damage flag is set before the target check, so the hit is still attempted on the
            // next Action tick even when no effect plays.
            _isAttackEvent = true;
            // The effect follows the nearest target in range; with none left the swing hits nothing.
            var target = combat.GetNearestTargetInAttackRange();
            if (!target) return;
            // Placed at this enemy's position plus swordHitEffectOffset; the effect follows the
            // target and faces the skeleton's direction.
            EffectsManager.Instance.PlayEffect(swordHitEffectName,
                transform.position + new Vector3(swordHitEffectOffset.x, swordHitEffectOffset.y),
                new EffectParams
                {
                    followTarget = target.transform,
                    direction = animator.SkeletonDirection,
                });
        }

        private void OnMoveComplete()
        {
            HandleDeath();
            effector.FadeOut();
        }

        #region 动画、事件名称定义

        private static class AnimName
        {
            public const string default_attack = "default/attack";
        }

        private static class Event
        {
            public const string attack = "attack";
        }


        #endregion
    }
}
