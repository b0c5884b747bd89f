/*
 * Tracks a character's stat buffs by key, merging each buff's modifiers into StatsController when
 * it is added and splitting them out again when it is removed. Each key maps to the list of
 * modifiers added under it. When a positive duration was given, the key also has one removal
 * timer. Update sweeps expired timers and removes their buffs. Buffs added under Buff.DefaultID
 * are keyed by their modifier's hash code, while a shared id gathers modifiers under one timer.
 * Global buff-card modifiers and skill effects are applied and cleared separately through
 * GlobalBuffManager.
 */
using System.Collections.Generic;
using Characters.Common;
using Items.SkillEffects;
using Manager;
using UnityEngine;

namespace Characters.Controller
{
    /// <summary>
    /// 单位Buff管理器
    /// </summary>
    public class BuffController : ICharacterController
    {
        private readonly Character _character;
        private readonly StatsController _stats;

        /// <summary>
        /// Buff全局ID与Buff Modifier映射
        /// </summary>
        private readonly Dictionary<string, List<StatsModifier>> _buffModifiersMaps = new();
        /// <summary>
        /// Buff全局ID与自动移除计时器映射
        /// </summary>
        private readonly Dictionary<string, BuffTime> _buffRemoveTimes = new();
        /// <summary>
        /// 全局拥有的技能效果实例
        /// </summary>
        private readonly List<ProjectileEffect> _skillEffects = new();

        public BuffController(in Character character)
        {
            _character = character;
            _stats = character.stats;
        }

        public void Start() { }

        public void Spawn() { }

        public void StatsInitialized() { }

        public void Return() { }

        public void Update()
        {
            CheckAndRemoveExpiredBuffs();
        }
        #region Public Buff API

        /// <summary>
        /// 检查是否包含Buff
        /// </summary>
        /// <param name="buffName">Buff名称或者唯一标识符的Buff原始名称</param>
        public bool ContainsBuff(string buffName)
        {
            return _buffModifiersMaps.ContainsKey(buffName);
        }

        /// <summary>
        /// 刷新Buff剩余时间
        /// </summary>
        /// <param name="buffName">Buff名称或者唯一标识符的Buff原始名称</param>
        /// <param name="durationTime">Buff持续时间，为0或者负数时，使用原始持续时间</param>
        /// <returns>是否成功刷新</returns>
        public bool TryRefreshBuffTime(string buffName, float durationTime = 0)
        {
            // A negative duration is rejected outright; zero falls through and reuses the buff's
            // original duration.
            if (durationTime < 0)
            {
                return false;
            }
            // Only buffs that have a timer can be refreshed, so a buff added without a positive
            // duration returns false even though ContainsBuff finds it.
            if (!_buffRemoveTimes.TryGetValue(buffName, out var buffTime))
            {
                return false;
            }
            // E.g. at Time.time 10 with durationTime 3 the buff now expires at 13; with 0 and an
            // originalTime of 5 it expires at 15.
            buffTime.time = Time.time + (durationTime > 0 ? durationTime : buffTime.originalTime);
            _buffRemoveTimes[buffName] = buffTime;
            return true;
        }
        #endregion

        #region Internal Logic
        /// <summary>
        /// Reused buffer for expired keys, so the per-frame sweep does not allocate a new list.
        /// </summary>
        private readonly List<string> _keysToRemove = new(32);

        private void CheckAndRemoveExpiredBuffs()
        {
            _keysToRemove.Clear();

            // Expired keys are gathered first because removing from the dictionary inside this
            // foreach would invalidate the enumerator.
            foreach (var kvp in _buffRemoveTimes)
            {
                // A buff expires on the first frame whose Time.time reaches its stored time, not
                // strictly after it.
                if (Time.time >= kvp.Value.time)
                {
                    _keysToRemove.Add(kvp.Key);
                }
            }

            foreach (var key in _keysToRemove)
            {
                _buffRemoveTimes.Remove(key);
                // Splits the stored modifiers from the stats; its own timer removal finds nothing,
                // since the entry was dropped just above.
                RemoveBuffById(key);
            }
        }
        #endregion

        #region Buff Modifiers

        /// <summary>
        /// 添加Buff 带唯一标识符时将在刷新互相独立
        /// </summary>
        /// <param name="buffID">buff的唯一标识符，同一id的buff会被视为重复刷新生效时间</param>
        /// <param name="modifier">buff的属性修改器</param>
        /// <param name="duration">自动移除时间</param>
        public void AddBuff(string buffID, StatsModifier modifier, float duration = 0)
        {
            // Default-id buffs are keyed by the modifier's hash code, so two of them stay apart
            // unless their modifiers hash equal; any other id is used as given.
            var hashCode = buffID == Buff.DefaultID ? modifier.GetHashCode().ToString() : buffID;

            // 使用 Dictionary 的 TryGetValue 方法，优化代码效率
            if (_buffModifiersMaps.TryGetValue(hashCode, out var modifierList))
            {
                // A repeated id appends rather than replaces, so both modifiers stay merged into
                // the stats until the whole id is removed.
                modifierList.Add(modifier);
            }
            else
            {
                _buffModifiersMaps.Add(hashCode, new List<StatsModifier> { modifier });
            }
            // Merged on every call, duplicates included, which keeps the stats in step with the
            // list that RemoveBuffById later splits.
            _stats.MergeModifiers(in modifier);

            // With no positive duration the buff has no timer and lasts until it is removed
            // explicitly; otherwise any earlier timer under the key is replaced by one built from
            // this duration.
            if (duration > 0)
            {
                _buffRemoveTimes[hashCode] = new BuffTime(duration);
            }
        }

        /// <summary>
        /// 添加Buff 带唯一标识符时将在刷新互相独立
        /// </summary>
        /// <param name="buffID">buff的唯一标识符，同一id的buff会被视为重复刷新生效时间</param>
        /// <param name="buffModifiers">buff的属性修改器列表</param>
        /// <param name="particle">buff效果的特效预制体</param>
        public void AddBuff(string buffID, BuffModifier[] buffModifiers, Commons.Particles.Particle particle = null)
        {
            // Each element goes through the single-modifier overload with its own duration, so
            // under a shared id the last element with a positive duration sets the one timer.
            foreach (var element in buffModifiers)
            {
                AddBuff(buffID, element, element.duration);
            }
        }

        /// <summary>
        /// 添加Buff 带唯一标识符时将在刷新互相独立
        /// </summary>
        /// <param name="buffID">buff的唯一标识符，同一id的buff会被视为重复刷新生效时间</param>
        /// <param name="statsName">buff的属性名称</param>
        /// <param name="change">buff的属性变化值</param>
        /// <param name="duration">buff的持续时间</param>
        /// <param name="operation">buff的属性修改操作类型</param>
        public void AddBuff(string buffID, string statsName, float change, float duration = 0, ModifierOperation operation = ModifierOperation.CurrentMultIncrease)
        {
            // Builds a modifier with the given operation, CurrentMultIncrease by default, and
            // delegates so keying and timing follow the single-modifier overload.
            var buffModifier = new BuffModifier
            {
                statsName = statsName,
                value = change,
                operation = operation
            };
            AddBuff(buffID, buffModifier, duration);
        }

        /// <summary>
        /// 移除Buff
        /// </summary>
        /// <param name="id">Buff的唯一标识符</param>
        public void RemoveBuffById(string id)
        {
            // Unknown ids return without touching the stats, so calling this twice splits the
            // modifiers only once.
            if (!_buffModifiersMaps.TryGetValue(id, out var modifierList))
            {
                return;
            }
            // Splits every modifier added under the id in one call, duplicates included.
            _stats.SplitModifiers(modifierList);
            _buffModifiersMaps.Remove(id);
            // A timer left behind would remove a later buff under the same id.
            _buffRemoveTimes.Remove(id);
        }

        /// <summary>
        /// 移除Buff
        /// </summary>
        /// <param name="statsName">Buff的属性名称</param>
        /// <param name="change">Buff的属性变化值</param>
        /// <param name="operation">Buff的属性修改操作类型</param>
        public void RemoveBuff(string statsName, float change, ModifierOperation operation)
        {
            // Rebuilds a modifier with priority 3 and source type Buff and splits it from the
            // stats; the split runs whether or not a buff entry exists.
            var modifier = new StatsModifier
            {
                statsName = statsName,
                value = change,
                operation = operation,
                priority = 3,
                sourceType = ModifierSourceType.Buff
            };
            _stats.SplitModifiers(in modifier);
            // Map entries are dropped by this modifier's hash-code key, which is the key a
            // default-id AddBuff uses for an equally hashing modifier; entries under custom ids
            // are left in place.
            _buffModifiersMaps.Remove(modifier.GetHashCode().ToString());
            _buffRemoveTimes.Remove(modifier.GetHashCode().ToString());

            Core.ToolKits.Log.Info($"{_character.currentCell.row}行{_character.currentCell.col}列{_character.charName}失去了buff: {statsName}");
        }
        #endregion

        #region Buff Card Effects API

        /// <summary>
        /// 为角色添加全局的Buff卡片对属性和技能的影响
        /// </summary>
        public void AddAllBuffCardEffects()
        {
            // 添加属性影响
            if (GlobalBuffManager.Instance.GlobalModifiers.TryGetValue(_character.characterType, out var globalModifiers))
            {
                // Merges the whole global collection for this character type at once, so calling
                // this twice without RemoveAllBuffCardEffects merges it twice.
                _stats.MergeModifiers(globalModifiers);
            }
            // 添加技能效果
            if (GlobalBuffManager.Instance.GlobalSkillEffects.TryGetValue(_character.characterType, out var globalSkillEffects))
            {
                foreach (var skillEffect in globalSkillEffects)
                {
                    // Instances are applied without cloning, so these are the same effect objects
                    // that GlobalBuffManager holds.
                    AddSkillEffect(skillEffect, false);
                }
            }
        }

        /// <summary>
        /// 添加一个技能效果实例到角色身上
        /// </summary>
        /// <param name="skillEffect">添加的技能效果实例</param>
        /// <param name="cloneEffect">是否克隆效果实例</param>
        public void AddSkillEffect(ProjectileEffect skillEffect, bool cloneEffect)
        {
            // The instance kept in _skillEffects is the one applied, so later removal calls
            // RemoveEffect on the same object.
            var effect = cloneEffect ? skillEffect.Clone() : skillEffect;
            _skillEffects.Add(effect);
            effect.ApplyEffect(in _character);
        }

        /// <summary>
        /// 清理角色身上所有的Buff卡片带来的属性和技能效果
        /// </summary>
        public void RemoveAllBuffCardEffects()
        {
            // 移除属性影响
            if (GlobalBuffManager.Instance.GlobalModifiers.TryGetValue(_character.characterType, out var globalModifiers))
            {
                // Splits the current global collection for the type; if it changed after it was
                // merged, what is split differs from what was added.
                _stats.SplitModifiers(globalModifiers);
            }

            // 移除技能效果
            if (_skillEffects.Count > 0)
            {
                // Removes every tracked effect, including ones added through AddSkillEffect
                // outside buff cards, then clears the list.
                foreach (var skillEffect in _skillEffects)
                {
                    skillEffect.RemoveEffect(in _character);
                }
                _skillEffects.Clear();
            }
        }
        #endregion
    }
}
