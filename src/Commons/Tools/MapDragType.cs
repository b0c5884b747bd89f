namespace Commons.Tools
{
    /// <summary>
    /// 地图拖拽的方向
    /// </summary>
    public enum MapDragType
    {
        /// <summary>
        /// 开始拖拽
        /// </summary>
        StartDrag,
        /// <summary>
        /// 结束拖拽
        /// </summary>
        EndDrag
    }
}
