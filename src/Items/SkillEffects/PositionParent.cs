/*
 * Names what a position is measured from: owner, target, cell, random or a point.
 */
namespace Items.SkillEffects
{
    /// <summary>
    /// 位置参考系（在哪生成、以什么为中心）
    /// </summary>
    public enum PositionParent
    {
        Owner,
        Target,
        Cell,
        Random,
        Point,
    }
}
