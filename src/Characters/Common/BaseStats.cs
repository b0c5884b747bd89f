/*
 * Holds one named stat's current base value and the value it was constructed with. ModifyValue and
 * SetValue change only the current value, and ResetValue restores the constructed one.
 * StatsController scales originalValue on level changes and calls ResetValue when returned to the
 * pool.
 */
using System;
using UnityEngine;

namespace Characters.Common
{
    [Serializable]
    public class BaseStats
    {
        [SerializeField] private string statsName;
        [SerializeField] private float value;

        public string StatsName => statsName;
        /// <summary>
        /// originalValue stays fixed after construction, so repeated level changes never compound
        /// on earlier results.
        /// </summary>
        public float originalValue { get; private set; }
        public float Value => value;

        /// <summary>
        /// 属性基值
        /// </summary>
        /// <param name="statsName">属性名称</param>
        /// <param name="value">基础值</param>
        public BaseStats(string statsName, float value)
        {
            this.statsName = statsName;
            this.value = value;
            originalValue = value;      // 生成时赋值初始值
        }

        public void ResetValue()
        {
            value = originalValue;
        }

        /// <summary>
        /// 修改属性的基值（直接修改基础值）
        /// </summary>
        /// <param name="change">改变的值（可正可负）</param>
        public void ModifyValue(float change)
        {
            value += change;
        }

        /// <summary>
        /// 设置属性的基值
        /// </summary>
        /// <param name="newValue">新的基础值</param>
        public void SetValue(float newValue)
        {
            value = newValue;
        }
    }
}
