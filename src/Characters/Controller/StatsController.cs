/*
 * Keeps a character's stats: base values by name from card data, modifier lists per stat, and a
 * per-stat cache of final values that GetValue rebuilds once marked dirty. Merging or splitting
 * modifiers and changing level dirty the affected entries and raise stats-changed events. Level
 * changes rewrite base values from each stat's original value times a growth curve. It also tracks
 * lost health, resistances and a crit counter that raises crit chance after each miss. Return puts
 * a pooled controller back to level 1 with no modifiers.
 */
using System;
using System.Collections.Generic;
using Characters.Common;
using Commons;
using Commons.Particles;
using Commons.Tools;
using Items.Cards;
using Manager;
using UI;
using UnityEngine;

namespace Characters.Controller
{
    public class StatsController : ICharacterController, IPoolable
    {
        private readonly Character _character;

        /// <summary>
        /// Each read rolls for a crit and advances or resets the crit counter, so two reads can
        /// differ and both change state.
        /// </summary>
        public AttackInfo AttackData
        {
            get
            {
                var IsCrit = GetCriticalDamage(out var CritDmg);
                return new AttackInfo { Attacker = _character, Damage = CritDmg, IsCrit = IsCrit };
            }
        }

        /// <summary>
        /// Attack varies by up to 5% either way; an attack of 100 gives roughly 95 to 105.
        /// </summary>
        public float AttackFloating => GetValue("攻击力") * (1 + UnityEngine.Random.Range(-0.05f, 0.05f));

        public float AttackOrigin => GetValue("攻击力");
        public float Defense => GetValue("防御力");
        public int Level { get; private set; } = 1;

        public float MaxHealth => GetValue("生命值");
        public float AttSpeed => GetValue("攻击速度");
        public float AttRange => GetValue("攻击范围");
        public float CritRate => GetValue("暴击率");
        public float CritMult => GetValue("暴击倍率");
        public float MoveSpeed => GetValue("移动速度");

        public float AttRangeWorldUnit    // 攻击距离 世界单位
        {
            get
            {
                if (!_character.currentCell)
                    return 0;

                // Range in cells times the row's cell width: AttRange 3 with width 1.2 gives 3.6.
                // It is 0 while the character has no cell.
                return CellManager.GetCellWidth(_character.currentCell.row) * AttRange;
            }
        }

        public float LostHealth
        {
            get => _lostHealth;
            set => SetLostHealth(value);
        }

        public float Resistance;
        public ResistanceList[] ResistanceList;

        /// <summary>
        /// Base stats are keyed by their own StatsName; a later entry from card data with the same
        /// name replaces an earlier one.
        /// </summary>
        private readonly Dictionary<string, BaseStats> _baseStats = new();    // 存储角色的基础属性
        /// <summary>
        /// Final values are cached per stat; a missing or dirty entry makes GetValue recompute.
        /// </summary>
        private readonly Dictionary<string, DirtyFlagStats> _finalStatsCache = new();
        private readonly Dictionary<string, List<StatsModifier>> _statsModifiers = new(); // 存储属性修饰符
        private float _lostHealth;   // 已损失的生命值
        public int levelUpCost;   // 等级提升的花费

        public StatsController(Character character)
        {
            _character = character;
        }

        public void Initialize<T>(in T cardData) where T : CardData
        {
            var cardStats = cardData.GetStats();
            // Stats must be loaded here before any read, or GetValue logs an error and returns 0
            // for them.
            foreach (var baseStat in cardStats)
                _baseStats[baseStat.StatsName] = baseStat;

            Resistance = cardData.resistance;
            ResistanceList = cardData.resistanceList;
        }

        public void Start()
        {
        }

        public void Spawn()
        {
        }

        public void StatsInitialized()
        {
        }

        public void Return()
        {
            //属性重置 基础数值 Level 临时状态等
            foreach (var baseStats in _baseStats.Values)
                baseStats.ResetValue();

            // Along with the base values, everything level and combat related is reset, so a
            // reused controller starts at level 1 with no modifiers, full health and a fresh crit
            // counter.
            Level = 1;
            levelUpCost = 0;
            _lostHealth = 0;
            _prdCounter = 1;
            _statsModifiers.Clear();
            _finalStatsCache.Clear();
        }

        public void Update()
        {
        }

        public void LevelUp()
        {
            // At the maximum level nothing changes and no effect plays.
            if (Level >= Const.CharMaxLevel) return; // 达到最大等级

            Level++;

            UpdateLevelUpStats(Level); // 更新属性

            EffectsManager.Instance.PlayEffect(EffectName.Skill_LevelUp, _character.transform.position, new EffectParams
            {
                followTarget = _character.transform,
                sortingLayerName = "Character",

            });
        }

        public void SetLevel(int level, bool playEffects = true)
        {
            // The equality check uses the raw argument, and clamping comes after, so 0 is treated
            // as 1 and anything above the cap as the cap.
            if (Level == level) return; // 相同则不处理

            level = Mathf.Clamp(level, 1, Const.CharMaxLevel); //最低1级
            Level = level;

            UpdateLevelUpStats(level);

            if (!playEffects)
                return;

            EffectsManager.Instance.PlayEffect(EffectName.Skill_LevelUp, _character.transform.position, new EffectParams
            {
                followTarget = _character.transform,
                sortingLayerName = "Character"
            });
        }

        public void ResetLevel()
        {
            // Only a level above 1 resets, recomputing stats and playing the level-down effect.
            if (Level <= 1) return; // 达到最小等级


            Level = 1;

            UpdateLevelUpStats(Level); // 更新属性

            EffectsManager.Instance.PlayEffect(EffectName.Skill_LevelDown, _character.transform.position, new EffectParams
            {
                followTarget = _character.transform,
                sortingLayerName = "Character"
            });
        }

        public float TryGetResistance(ResistanceType resistanceType)
        {
            // The first entry matching the type wins and is raised to at least the general
            // Resistance: entry 0.2 with Resistance 0.3 gives 0.3. With no match it is Resistance
            // alone.
            foreach (var resistance in ResistanceList)
                if (resistance.type == resistanceType)
                    return Math.Max(resistance.value, Resistance);

            return Resistance;
        }

        public float GetValue(string statsName)
        {
            // A clean cached value returns at once; any other case recomputes from the base value
            // and the modifiers.
            if (_finalStatsCache.TryGetValue(statsName, out var dirtyStats) && !dirtyStats.IsDirty)
                return dirtyStats.Value;

            if (!_baseStats.TryGetValue(statsName, out var baseStats))
            {
                // An unknown stat logs an error and returns 0 without caching, so each later read
                // logs again.
                Core.ToolKits.Log.Error($"角色 {_character.name} 不存在属性 {statsName}");
                return 0;
            }

            var original = baseStats.Value;
            var value = original;

            if (_statsModifiers.TryGetValue(statsName, out var modifiers))
            {
                // The list is sorted in place by priority then operation each time the stat is
                // recomputed.
                modifiers.Sort(ModifierComparison);

                // Operations apply in sorted order. From base 100, Add 20, then BaseMultIncrease
                // 0.5 (+50), then CurrentMultIncrease 0.1 on 170 (+17) gives 187. An Override
                // discards what came before, but later modifiers still apply on top.
                foreach (var modifier in modifiers)
                    switch (modifier.operation)
                    {
                        case ModifierOperation.Add:
                            value += modifier.value;
                            break;
                        case ModifierOperation.BaseMultIncrease:
                            value += original * modifier.value;
                            break;
                        case ModifierOperation.CurrentMultIncrease:
                            value += value * modifier.value;
                            break;
                        case ModifierOperation.Override:
                            value = modifier.value;
                            break;
                    }
            }

            // A final value is never below 0, whatever the modifiers do.
            value = MathF.Max(value, 0);
            _finalStatsCache[statsName] = new DirtyFlagStats(value, false);
            return value;
        }

        public void MergeModifiers<T>(in IEnumerable<T> modifiers) where T : StatsModifier
        {
            foreach (var modifier in modifiers)
            {
                StatsModifier tempModifier = modifier;
                // An argument passed with the in keyword must be a variable of exactly the
                // parameter type, so each T is first stored as a StatsModifier.
                MergeModifiers(in tempModifier);
            }
        }

        public void MergeModifiers(in StatsModifier statsModifier)
        {
            // Duplicates are kept: merging the same modifier twice applies it twice until it is
            // split twice.
            if (_statsModifiers.TryGetValue(statsModifier.statsName, out var modifiers))
                modifiers.Add(statsModifier);
            else
                _statsModifiers.Add(statsModifier.statsName, new List<StatsModifier> { statsModifier });

            // Every merge or split dirties only this stat's cache, then notifies the listeners
            // (they reread every stat).
            _finalStatsCache[statsModifier.statsName] = DirtyFlagStats.dirty;
            _character.eventManager.NotifyOnStatsChanged();
        }

        public void SplitModifiers<T>(in IEnumerable<T> modifiers) where T : StatsModifier
        {
            foreach (var modifier in modifiers)
            {
                StatsModifier tempModifier = modifier;
                SplitModifiers(in tempModifier);
            }
        }

        public void SplitModifiers(in StatsModifier statsModifier)
        {
            // List.Remove drops only the first equal entry. A modifier not in the list changes
            // nothing, but the stat is still dirtied and listeners still notified.
            if (_statsModifiers.TryGetValue(statsModifier.statsName, out var modifiers)) modifiers.Remove(statsModifier);

            _finalStatsCache[statsModifier.statsName] = DirtyFlagStats.dirty;
            _character.eventManager.NotifyOnStatsChanged();
        }

        private static int ModifierComparison(StatsModifier e1, StatsModifier e2)
        {
            // Lower priority comes first; ties are ordered by the operation's enum value.
            var result = e1.priority.CompareTo(e2.priority);
            return result == 0 ? e1.operation.CompareTo(e2.operation) : result;
        }

        private void SetLostHealth(float value)
        {
            var maxHealth = GetValue("生命值");
            // Lost health stays between 0 and current max health: 600 lost against 500 max is
            // stored as 500.
            _lostHealth = Mathf.Clamp(value, 0, maxHealth);
            _character.healthBar.UpdateHealth(_lostHealth, maxHealth);
            _character.eventManager.NotifyOnHealthChanged();
        }

        private void UpdateLevelUpStats(int currentLevel)
        {
            var curveData = GameManager.Instance.curveDataSO;
            // Attack and health share one curve. Defense, attack speed and crit rate share
            // another, and crit multiplier and production count a third.
            var step18HealthAttackGrowth = curveData.Evaluate(CurveName.Step18Growth20, currentLevel);   // 获取18阶生命值及攻击力增长曲线
            var step18DefenseGrowth = curveData.Evaluate(CurveName.Step18Growth3, currentLevel);
            var attSpeedGrowth = curveData.Evaluate(CurveName.Step18Growth2, currentLevel);
            var attRatePrGrowth = curveData.Evaluate(CurveName.Step18Growth05, currentLevel);
            var statsToUpdate = new Dictionary<string, float>
            {
                { "攻击力", step18HealthAttackGrowth },
                { "防御力", step18DefenseGrowth },
                { "生命值", step18HealthAttackGrowth },
                { "攻击速度", step18DefenseGrowth },
                { "暴击率", step18DefenseGrowth },
                { "暴击倍率", attSpeedGrowth },
            };
            // The two production stats are scaled only for characters that have them.
            if(_baseStats.ContainsKey("生产数量"))
                statsToUpdate.Add("生产数量",attSpeedGrowth);
            if(_baseStats.ContainsKey("生产时间"))
                statsToUpdate.Add("生产时间",attRatePrGrowth);

            foreach (var statsToUpdatePair in statsToUpdate)
            {
                // Scaling always starts from the original value, so level changes don't compound:
                // an original of 100 with growth 0.4 becomes 140 at any repeat of that level.
                var newStats = GetOriginValue(statsToUpdatePair.Key) * (1 + statsToUpdatePair.Value);
                switch (statsToUpdatePair.Key)
                {
                    case "攻击力":
                    case "防御力":
                        // Attack and defense share one cap, health has its own, and the other
                        // stats are uncapped.
                        SetBaseValue(statsToUpdatePair.Key, Mathf.Min(newStats, 114514));
                        break;
                    case "生命值":
                        SetBaseValue(statsToUpdatePair.Key, Mathf.Min(newStats, 1919810));
                        break;
                    default:
                        SetBaseValue(statsToUpdatePair.Key, newStats);
                        break;
                }

                // Base values change without recomputing, so each scaled stat is dirtied for the
                // next GetValue.
                _finalStatsCache[statsToUpdatePair.Key] = DirtyFlagStats.dirty;
            }

            _character.healthBar.UpdateLevel(Level);
            // MaxHealth recomputes health here, so the bar shows the new maximum with the
            // unchanged lost amount.
            _character.healthBar.UpdateHealth(_lostHealth, MaxHealth);
            _character.eventManager.NotifyOnStatsChanged();
        }

        /// <summary>
        /// The crit chance grows with each miss: at crit rate 0.1 the chance is 0.1, then 0.2, 0.3
        /// and so on, back to 0.1 after a crit. A crit rate of 0 never crits and leaves the counter
        /// alone.
        /// </summary>
        public bool GetCriticalDamage(out float criticalDamage)         //计算暴击伤害
        {
            var critRate = GetValue("暴击率");
            if (critRate == 0)
            {
                criticalDamage = AttackFloating;
                return false;
            }

            var probability = _prdCounter * critRate;
            if (UnityEngine.Random.value < probability)
            {
                _prdCounter = 1; // 重置计数器
                // The damage is a fresh random attack roll, separate from any earlier read of
                // AttackFloating.
                criticalDamage = AttackFloating * CritMult;
                return true;
            }

            _prdCounter++;
            criticalDamage = AttackFloating;
            return false;
        }

        private float GetOriginValue(string statsName)
        {
            return _baseStats.TryGetValue(statsName, out var baseStats) ? baseStats.originalValue : 0;
        }

        private void SetBaseValue(string statsName, float newValue)
        {
            if (_baseStats.TryGetValue(statsName, out var baseStats))
                baseStats.SetValue(newValue);
        }

        /// <summary>
        /// Crit counter: starts at 1, grows by one each missed roll, and returns to 1 on a crit or
        /// on Return.
        /// </summary>
        private int _prdCounter = 1;
    }
}
