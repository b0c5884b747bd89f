namespace Items.SkillEffects
{
    /// <summary>
    /// 释放技能时的目标选择策略
    /// </summary>
    public enum TargetSelectionPolicy
    {
        /// <summary>
        /// 单体
        /// </summary>
        SingleTarget,
        /// <summary>
        /// 全屏随机
        /// </summary>
        RandomInWhole,
    }
}
