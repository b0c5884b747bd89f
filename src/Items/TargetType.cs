namespace Items
{
    /// <summary>
    /// __唯一的面包__的目标类型
    /// </summary>
    public enum TargetType
    {
        /// <summary>
        /// Where a moving item is headed.
        /// </summary>
        Bread,
        Inventory,
    }
}
