/*
 * Names the ways a stat modifier can be combined with a stat's value.
 */
namespace Characters.Common
{
    /// <summary>
    /// 属性修正的运算方式
    /// </summary>
    public enum ModifierOperation
    {
        Add,
        BaseMultIncrease,
        CurrentMultIncrease,
        Override,
    }
}
