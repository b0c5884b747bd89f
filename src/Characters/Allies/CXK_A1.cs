/*
 * Runs a support ally that walks to its cell and then, in Action, adds frame time toward the
 * "Buff刷新时间" stat. Each time it reaches that threshold, it buffs every ally standing in the cells
 * within its buff range. Move and Idle pick the next state from isEnemyInBlockedRange and
 * animator.isReached, and each state's entry work runs once, when animator.ConsumeStateChange is
 * true. _soundBGM keeps the sound started on entering Action, so entering Move or Idle can stop
 * it.
 */
using Characters.Common;
using Commons.Particles;
using UI;
using UI.Counter;
using UnityEngine;


namespace Characters.Allies
{
    /// <summary> 献血球 </summary>
    public class CXK_A1 : Ally
    {
        [SerializeField] private Particle buffParticle;
        [SerializeField] private Particle buffDiffuseParticle;

        private static class Anim
        {
            public const string guitar_run     = "guitar/run";
            public const string guitar_idle    = "guitar/idle";
            public const string guitar_work    = "guitar/work";
            public const string guitar_death   = "guitar/death";
        }

        /// <summary>
        /// Fixed buff key: a repeat release on an ally that already carries it refreshes the buff's
        /// time instead of adding a second copy.
        /// </summary>
        private const string BuffName = "CXK_1A_BUFF";
        
        private bool _isAttackEvent;

        private float _buffRefreshTime;

        protected override void OnStart()
        {
            base.OnStart();
            // Setting the timer to the full threshold would make the first Action frame release a
            // buff at once, unless OnStatsInitialized later overwrites it.
            _buffRefreshTime = stats.GetValue("Buff刷新时间");
        }
        
        private Commons.Sounds.Sound _soundBGM;
        protected override void OnSpawn()
        {
            base.OnSpawn();
            _soundBGM = null; //清空音乐引用
            animator.SetAnimState(Controller.AnimState.Move);
        }

        protected override void OnStatsInitialized()
        {
            base.OnStatsInitialized();
            // Preloads the timer to 80% of the threshold, so the first release comes after the
            // remaining 20% in Action: with a stat of 10, the timer starts at 8 and the first buff
            // fires 2 seconds in.
            _buffRefreshTime = stats.GetValue("Buff刷新时间") * 0.8f;
        }

        protected override string GetDeathAnimationName()
        {
            return Anim.guitar_death;
        }
        
        //================================================================================
        // State Transition
        //================================================================================

        protected override void TransitionToMove()
        {
            if(animator.ConsumeStateChange)
            {
                animator.MovePlay();
                animator.PlayAnimation(Anim.guitar_run);
                _soundBGM?.Stop();
            }   

            // A blocking enemy takes priority: the ally stops, snaps to its cell center if it has
            // not reached it, and waits in Idle instead of buffing.
            if(isEnemyInBlockedRange)
            {
                animator.MoveStop();
                if(!animator.isReached) EnterCellCenter();
                animator.SetAnimState(Controller.AnimState.Idle);
            }
            else if(animator.isReached)
            {
                animator.SetAnimState(Controller.AnimState.Action);
            }
        }

        protected override void TransitionToIdle()
        {
            if(animator.ConsumeStateChange)
            {
                animator.PlayAnimation(Anim.guitar_idle);
                _soundBGM?.Stop();
            }

            if (!isEnemyInBlockedRange && !animator.isReached)
            {
                LeaveCellCenter();
                animator.SetAnimState(Controller.AnimState.Move);
            }
            else if (!isEnemyInBlockedRange)
            {
                // Unblocked at its cell: back to buffing, as Move does on reaching it.
                animator.SetAnimState(Controller.AnimState.Action);
            }
        }

        protected override void TransitionToAction()
        {
            if(animator.ConsumeStateChange)
            {
                animator.PlayAnimation(Anim.guitar_work);
                _soundBGM = voice.PlayAttackSound();
            }

            // Time builds only while in Action, and the threshold is read again every frame, so a
            // stat change applies at the next comparison.
            _buffRefreshTime += Time.deltaTime;
            
            if(_buffRefreshTime >= stats.GetValue("Buff刷新时间"))
            {
                // Resetting to 0 rather than subtracting the threshold drops any overshoot, so
                // each interval lasts at least the full stat.
                _buffRefreshTime = 0f;
                BuffReleaseHandle();
            }
        }

        private void BuffReleaseHandle()
        {
            EffectsManager.Instance.PlayEffect(EffectName.Skill_CxkGuitarDiffuse, transform.position, "Shadow");
            
            var buffRange = stats.GetValue("Buff范围");
            
            // The range stat is truncated to an int, so 1.9 gives a range of 1.
            var cells = currentCell.GetAdjacentCells((int)buffRange);
            foreach (var cell in cells)
            {
                var ally = cell.allyOwner;
                if (ally is null)
                    continue;
                
                var allyTransform = ally.transform;

                EffectsManager.Instance.PlayEffect(EffectName.Skill_CxkGuitarBuff, allyTransform.position, new EffectParams{ followTarget = allyTransform, sortingLayerName = "Character" });
                
                // Allies already carrying the buff get their time refreshed; only those without it
                // get a new buff built from this ally's allyData.buffModifiers.
                if (!ally.buff.TryRefreshBuffTime(BuffName))
                {
                    ally.buff.AddBuff(BuffName,allyData.buffModifiers);
                }
            }
            
        }
    }
}
