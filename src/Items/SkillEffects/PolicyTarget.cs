namespace Items.SkillEffects
{
    /// <summary>
    /// Which side a policy affects.
    /// </summary>
    public enum PolicyTarget
    {
        /// <summary>
        /// 作用自己
        /// </summary>
        Owner,
        /// <summary>
        /// 作用敌人
        /// </summary>
        Target,
    }
}
