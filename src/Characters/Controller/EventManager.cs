/*
 * Serves as the per-character event hub. Each Notify method raises its matching event and does
 * nothing when no handler is subscribed. RemoveAllEvents drops the subscribers of all nine events
 * at once, which works because field-like events can be set to null from inside the declaring
 * class.
 */
using System;

namespace Characters.Controller
{
    public class EventManager
    {
        // 定义一个事件，类型为Action，参数为Character[]和伤害数值，用于通知攻击开始。
        public event Action<Common.Character[], float> OnAttackStart;

        // 通知攻击开始，参数为被攻击的角色数组和伤害数值。
        public void NotifyOnAttackStart(Common.Character[] targets, float damage)
        {
            // Raised by CombatController.AttackNearestTarget with the damage before defense.
            OnAttackStart?.Invoke(targets, damage);
        }

        // 定义一个事件，类型为Action，参数为Character[]和伤害数值，用于通知攻击结束。
        public event Action<Common.Character[], float> OnAttackEnd;

        // 通知攻击结束，参数为被攻击的角色数组和伤害数值。
        public void NotifyOnAttackEnd(Common.Character[] targets, float damage)
        {
            OnAttackEnd?.Invoke(targets, damage);
        }

        // 定义受到伤害事件，类型为Action，参数为角色和伤害数值。
        public event Action<Common.Character, float> OnReceiveDamage;

        // 通知受到伤害事件。
        public void NotifyOnReceiveDamage(Common.Character attacker,float damage)
        {
            // Raised by CombatController.ReceiveDamage with the damage before defense, and not
            // raised for secondary damage.
            OnReceiveDamage?.Invoke(attacker, damage);
        }

        // 定义对象移动完成时的事件
        public event Action OnMoveComplete;

        // 通知移动完成事件
        public void NotifyOnMoveComplete()
        {
            OnMoveComplete?.Invoke();
        }

        // 定义属性发生变化事件
        public event Action OnStatsChanged;

        // 通知属性发生变化事件
        public void NotifyOnStatsChanged()
        {
            OnStatsChanged?.Invoke();
        }

        // 定义生命值发生变化事件
        public event Action OnHealthChanged;

        // 通知生命值发生变化事件
        public void NotifyOnHealthChanged()
        {
            OnHealthChanged?.Invoke();
        }

        // 定义产出面包事件
        public event Action<int> OnProduceBread;

        // 通知角色产出面包事件
        public void NotifyOnProduceBread(int produceCount)
        {
            OnProduceBread?.Invoke(produceCount);
        }

        public event Action<bool> OnDeath;
        public void NotifyOnDeath(bool isNaturalDeath)
        {
            OnDeath?.Invoke(isNaturalDeath);
        }

        public event Action<AnimState> OnAnimationChanged;
        public void NotifyOnAnimationChanged(AnimState animState)
        {
            OnAnimationChanged?.Invoke(animState);
        }

        /// <summary>
        /// 移除所有事件
        /// </summary>
        public void RemoveAllEvents()
        {
            // Clears handlers from every subscriber alike, so any code that still needs an event
            // must subscribe again afterwards.
            OnAttackStart = null;
            OnAttackEnd = null;
            OnReceiveDamage = null;
            OnMoveComplete = null;
            OnStatsChanged = null;
            OnHealthChanged = null;
            OnProduceBread = null;
            OnDeath = null;
            OnAnimationChanged = null;
        }
    }
}
