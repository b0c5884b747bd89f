/*
 * Walking melee enemy that deals its AttackData to the nearest target each time the Spine attack
 * event fires. On each spawn it rolls once to decide whether it may transform. If so, the first
 * damage that leaves its health at or below transformThreshold of its maximum switches it to
 * Shapeshift. That entry step spawns the enemy named by transformCharacterName at the same spot
 * and level, already in Shapeshift, and destroys this one. Reaching the path end kills it and
 * fades it out.
 */
using Characters.Common;
using Characters.Controller;
using Commons.Tools;
using Core.ToolKits;
using UnityEngine;

namespace Characters.Enemies
{
    public class Cheems_E1 : Enemy
    {
        private bool _isAttackEvent;

        [SerializeField] private float transformProbability = 0.25f;
        [SerializeField] private float transformThreshold = 0.1f;
        [SerializeField] private string transformCharacterName;
        private Probability _transformProbability;
        private bool _isTransformEnable;

        protected override void OnAwake()
        {
            base.OnAwake();
            // Built once per instance from the serialized chance. Pooled reuse keeps it and rolls
            // it again in OnSpawn.
            _transformProbability = new Probability(transformProbability);
        }

        protected override void OnSpawn()
        {
            base.OnSpawn();
            animator.SetAnimState(AnimState.Move);
            eventManager.OnMoveComplete += OnMoveComplete;
            eventManager.OnReceiveDamage += OnReceiveDamageAnim;
            animator.SetSpineEvent(Event.attack, OnSpineAttackEvent);
            _isTransformEnable = _transformProbability.IsTrigger();
        }

        protected override string GetDeathAnimationName()
        {
            return "default/death"; // 死亡动画
        }

        protected override void TransitionToShapeshift()
        {
            if (animator.ConsumeStateChange)
            {
                // The replacement gets this enemy's level and starts in Shapeshift with its
                // state-change flag raised.
                var shapeshiftEnemy = SpawnFactory.SpawnEnemyInPosition(position2D, transformCharacterName);
                shapeshiftEnemy.stats.SetLevel(stats.Level);
                shapeshiftEnemy.animator.SetAnimState(AnimState.Shapeshift);
                DestroyCharacter();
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

        /// <summary>
        /// The attack animation uses the default count 0 and loops, so OnAttackAnimComplete runs
        /// after every swing.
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
            // The enemy stays in Action while a target remains in range, and the looping swing
            // keeps raising attack events.
            if (!isEnemyInAttackRange) animator.SetAnimState(AnimState.Move);
        }

        private void OnReceiveDamageAnim(Character attacker, float damage)
        {
            // Remaining health is MaxHealth - LostHealth. With MaxHealth 200 and threshold 0.1,
            // the check passes at 20 or less. Clearing the flag makes the transform happen only
            // once.
            if (_isTransformEnable && stats.MaxHealth - stats.LostHealth <= stats.MaxHealth * transformThreshold)
            {
                _isTransformEnable = false;
                animator.SetAnimState(AnimState.Shapeshift);
            }
        }

        private void OnSpineAttackEvent()
        {
            _isAttackEvent = true;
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
