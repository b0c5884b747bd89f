/*
 * Names where a stat modifier comes from, such as a talent, equipment or a buff.
 */
namespace Characters.Common
{
    /// <summary>
    /// 属性修正的来源
    /// </summary>
    public enum ModifierSourceType
    {
        Talent,
        Equipment,
        Skill,
        Buff,
        Global,
    }
}
