using System;

namespace Items.SkillEffects
{
    /// <summary>
    /// How sprites are chosen from a set.
    /// </summary>
    [Serializable]
    public enum SpriteSelected
    {
        /// <summary>
        /// 随机抽一张
        /// </summary>
        RandomOne,
        /// <summary>
        /// 逐张选择
        /// </summary>
        Each
    }
}
