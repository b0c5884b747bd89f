namespace Items.SkillEffects
{
    /// <summary>
    /// 运算类型
    /// </summary>
    public enum Operation
    {
        /// <summary>
        /// 倍率
        /// </summary>
        Multiply,
        /// <summary>
        /// 定值
        /// </summary>
        FixedValue
    }
}
