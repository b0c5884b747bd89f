/*
 * Flight paths for a moving effect: straight line, tracking parabola or tracking curve.
 */
namespace Items.SkillEffects
{
    /// <summary>
    /// 飞行动画轨迹
    /// </summary>
    public enum MotionPath
    {
        Line,
        TrackingParabola,
        TrackingCurve
    }
}
