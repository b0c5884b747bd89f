/*
 * Drives a ranged ally through Move, Prepare, Idle and Action. It walks until it is blocked or at
 * its cell, plays a one-shot prepare clip whose completion switches it to Idle, then moves between
 * Idle and Action by whether an enemy is in attack range. Shots follow the animation: the
 * "melon_shoot" spine event only sets _isAttackEvent, and the next Action update consumes the flag
 * and notifies the attack start. Sound groups are bound to other spine events, so they play in
 * step with the clips.
 */
using Characters.Common;
using Commons.Particles;
using Commons.Sounds;
using Commons.Tools;
using Core.ToolKits;
using Items.Projectiles;
using Items.SkillEffects;
using UI;
using UnityEngine;

namespace Characters.Allies
{
    /// <summary> 瓜兰巴 </summary>
    public class GLB_A1 : Ally
    {
        [SerializeField] private ProjectileSO melonProjectile;
        [SerializeField] private SoundGroup characterFallSound;
        [SerializeField] private SoundGroup melonFallGroundSound;
        [SerializeField] private SoundGroup melonShootSound;

        private static class Anim
        {
            public const string melonpult_ready_attack = "melonpult/ready/attack";
            public const string melonpult_ready_death  = "melonpult/ready/death";
            public const string melonpult_ready_idle   = "melonpult/ready/idle";
            public const string melonpult_stand_prepare = "melonpult/stand/prepare";
            public const string melonpult_stand_run = "melonpult/stand/run";
            public const string melonpult_stand_death  = "melonpult/stand/death";
        }

        /// <summary>
        /// Set by the shot spine event and cleared when Action consumes it, so any number of events
        /// between two Action updates yield one attack notification.
        /// </summary>
        private bool _isAttackEvent;
        
        protected override void OnSpawn()
        {
            base.OnSpawn();
            _isAttackEvent = false;
            
            // Applies a clone of each effect listed on melonProjectile to this character, rather
            // than the listed instance itself.
            foreach (var effect in melonProjectile.effects)
            {
                var cloneEffect = effect.Clone();
                cloneEffect.ApplyEffect(this);
            }

            eventManager.OnReceiveDamage += OnReceiveDamageAnim;
            animator.SetSpineEvent("melon_shoot", () => _isAttackEvent = true);
            
            //设置瓜炮音效
            animator.SetSpineEvent("audio_melon_fall_ground", () => SoundManager.Instance.PlaySound(melonFallGroundSound));
            animator.SetSpineEvent("audio_melon_shoot", () => SoundManager.Instance.PlaySound(melonShootSound));
            animator.SetSpineEvent("audio_character_fall", () => SoundManager.Instance.PlaySound(characterFallSound));
            
            animator.SetAnimState(Controller.AnimState.Move);
        }
        
        protected override string GetDeathAnimationName()
        {
            // Picks the ready or stand death clip by whether the ally reached its cell, matching
            // the pose it is in.
            return animator.isReached ? Anim.melonpult_ready_death : Anim.melonpult_stand_death;
        }
        //================================================================================
        // State Transition
        //================================================================================

        protected override void TransitionToMove()
        {
            if(animator.ConsumeStateChange)
            {
                animator.MovePlay();
                animator.PlayAnimation(Anim.melonpult_stand_run);
            }

            // Reaching the cell also ends the walk, and both cases pass through Prepare before any
            // attack.
            if(isEnemyInBlockedRange || animator.isReached)
            {
                animator.MoveStop();  
                if(!animator.isReached) EnterCellCenter(); 
                animator.SetAnimState(Controller.AnimState.Prepare);
            }
        }

        protected override void TransitionToAction()
        {
            if(animator.ConsumeStateChange)
            {
                animator.PlayAnimation(Anim.melonpult_ready_attack);
            }
            // The shot flag is checked before the exit conditions, so a shot whose event already
            // fired is still delivered even if the ally is about to leave.
            if(_isAttackEvent)
            {
                _isAttackEvent = false;
                // The single nearest target in attack range is wrapped in a one-element array for
                // the attack notification.
                var target = combat.GetNearestTargetInAttackRange();
                eventManager.NotifyOnAttackStart(new []{target}, stats.AttackFloating);
            }
            else if (!isEnemyInBlockedRange && !animator.isReached)
            {
                LeaveCellCenter();
                animator.SetAnimState(Controller.AnimState.Move);
            }
            else if(!isEnemyInAttackRange && animator.isReached)
            {
                animator.MoveStop();
                animator.SetAnimState(Controller.AnimState.Idle);
            }
        }

        protected override void TransitionToPrepare()
        {
            if(animator.ConsumeStateChange)
            {
                animator.PlayAnimation(Anim.melonpult_stand_prepare, Controller.AnimCount.Once, OnPrepareAnimComplete);
            }
        }

        protected override void TransitionToIdle()
        {
            if(animator.ConsumeStateChange)
            {
                animator.PlayAnimation(Anim.melonpult_ready_idle);
                voice.TriggerIdleSoundCheck();
            }

            // Attack range is checked before the walk-away condition.
            if(isEnemyInAttackRange) animator.SetAnimState(Controller.AnimState.Action);
            else if (!isEnemyInBlockedRange && !animator.isReached)
            {
                LeaveCellCenter();
                animator.SetAnimState(Controller.AnimState.Move);
            }
        }

        /// <summary>
        /// TransitionToPrepare has no exit check of its own, so this callback is what moves the
        /// ally on to Idle.
        /// </summary>
        private void OnPrepareAnimComplete() => animator.SetAnimState(Controller.AnimState.Idle);
        private void OnReceiveDamageAnim(Characters.Common.Character attacker, float damage)
        {
            animator.PlayMixedAnimation("default/mixed_hit", Controller.AnimCount.Once, 1, true);
        }
    }
}
