namespace Characters.Controller
{
    /// <summary>
    /// 角色动画状态
    /// </summary>
    public enum AnimState
    {
        /// <summary>
        /// State machine states; each has a TransitionTo handler in subclasses.
        /// </summary>
        Move,
        Idle,
        Prepare,   // 一般指攻击前摇
        Action, // 一般指攻击后摇
        Death,
        /// <summary>
        /// SYG_A1 will not carry a target that is already in this state.
        /// </summary>
        Restrained,
        /// <summary>
        /// Return flight to the saved post position after an attack.
        /// </summary>
        GoBack,
        Shapeshift,
    }

    /// <summary>
    /// 动画参数类型
    /// </summary>
    public struct AnimCount
    {
        /// <summary>
        /// Repeat count for PlayAnimation; 0 loops forever, 1 plays once and then runs the
        /// completion callback.
        /// </summary>
        public const int Loop = 0;
        public const int Once = 1;
    }

    /// <summary>
    /// 动画名称
    /// </summary>
    public static class DefaultAnimName
    {
        /// <summary>
        /// 待机
        /// </summary>
        public const string default_idle = "default/idle";
        /// <summary>
        /// 走路
        /// </summary>
        public const string default_walk = "default/walk";
        /// <summary>
        /// 移动
        /// </summary>
        public const string default_run = "default/run";
        /// <summary>
        /// 死亡
        /// </summary>
        public const string default_death = "default/death";
        /// <summary>
        /// 伏地坐起
        /// </summary>
        public const string default_get_up = "default/get_up";
        /// <summary>
        /// 发射
        /// </summary>
        public const string default_launch = "default/launch";
        /// <summary>
        /// 混合
        /// </summary>
        public const string default_mixed_hit = "default/mixed_hit";
        /// <summary>
        /// 拘束
        /// </summary>
        public const string default_restrain = "default/restrain";
    }

    /// <summary>
    /// 移动点的名称
    /// </summary>
    public enum MovePointName
    {
        /// <summary>
        /// 召唤点，根据玩家的操作位置决定
        /// </summary>
        AllySpawn,
        /// <summary>
        /// 小房子门口
        /// </summary>
        HouseDoor,
        /// <summary>
        /// 进门点，顶层的方格都需要从门口水平前进
        /// </summary>
        OffSetFirstCell,
        /// <summary>
        /// 角色在格中时的移动点
        /// </summary>
        OffSetOnCell,
        /// <summary>
        /// 角色在格中的中心点，以此点作常规战斗
        /// </summary>
        OnCell,
        /// <summary>
        /// 移出方格的最后一个移动点
        /// </summary>
        OffSetLastCell,
        /// <summary>
        /// 无移动点
        /// </summary>
        Null,
    }

    /// <summary>
    /// spine动画循环的类型
    /// </summary>
    public enum SkeletonLoopType
    {
        /// <summary>
        /// 无需循环，播放一次即可
        /// </summary>
        None,
        /// <summary>
        /// 循环最后一帧
        /// 这个动画需要有一个结束过程，结尾帧往往大于开始帧，适合死亡动画
        /// </summary>
        LoopLast,
        /// <summary>
        /// 循环所有帧
        /// </summary>
        LoopAll,
    }

    public static class Buff
    {
	    /// <summary>
	    /// ID used for buffs that have no ID of their own.
	    /// </summary>
	    public const string DefaultID = "default_buff_id";
    }
}
