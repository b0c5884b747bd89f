/*
 * Base class for ally characters. On initialization it places the ally at a spawn point and sets a
 * horizontal offset for its cell. It prices upgrades from the card price and the level, and builds
 * waypoint lists between the ally's cell, the house door and the spawn point. Both path builders
 * clear the caller's list first and pick waypoints by comparing x positions. EnterCellCenter and
 * LeaveCellCenter tween the character vertically by the same amount in opposite directions, so
 * they are used in pairs.
 */
using System.Collections.Generic;
using Characters.Controller;
using Commons.Particles;
using DG.Tweening;
using Manager;
using UI;
using UnityEngine;

namespace Characters.Common
{
    public abstract class Ally : Character
    {
        /// <summary>
        /// offsetX shifts every cell-relative waypoint horizontally; it is copied into
        /// _onCellPosOffset during Initialize.
        /// </summary>
        [Header("其他")]
        [SerializeField] private float offsetX;
        public AllyData allyData { get; private set; }

        /// <summary>
        /// The lane beside a cell is 0.4 left of and 0.15 below the cell point; the y part is also
        /// the vertical step of EnterOrLeaveCellCenter.
        /// </summary>
        private readonly Vector2 _moveOffset = new(-0.4f, -0.15f);
        private Vector2 _onCellPosOffset;

        public sealed override void Initialize<T>(T data, Cell cell, Vector2 position = default)
        {
            base.Initialize(data, cell);

            allyData = data as AllyData;
            _onCellPosOffset = new Vector2(offsetX, 0);
            // default(Vector2) is (0,0), so passing an explicit zero position also puts the ally
            // at the spawn position.
            transform.position = position == default ? GameManager.AllySpawnPosition : position;
        }

        // ShopUI
        //查询升级花费
        public int GetUpgradeCost()
        {
            // Integer division runs before the multiply: a cardPrice of 12 at level 3 gives 12 / 5
            // = 2, then 2 * 3 = 6.
            return allyData.cardPrice / 5 * stats.Level;
        }

        // ======== 移动系统 ========
        public override void GenerateMovePath(ref LinkedList<MovePointInfo> path)
        {
            var cellLeftPoint = UI.CellManager.GetCellPosition(currentCell.row, 0);
            var cellWidth = new Vector2(UI.CellManager.GetCellWidth(currentCell.row), 0);

            // The points are listed from the cell outward: the cell itself, its lane, half a cell
            // width left of column 0 on the lane, then the house door.
            var points = new[]
            {
                new MovePointInfo(MovePointName.OnCell, currentCell.pointPos + _onCellPosOffset),
                new MovePointInfo(MovePointName.OffSetOnCell, currentCell.pointPos + _moveOffset + _onCellPosOffset),
                new MovePointInfo(MovePointName.OffSetFirstCell, cellLeftPoint + _moveOffset + _onCellPosOffset - cellWidth * 0.5f),
                new MovePointInfo(MovePointName.HouseDoor, GameManager.HouseDoorPosition),
            };

            path.Clear();
            var currentX = transform.position.x;

            // The loop stops at the first point the character is not left of, and each accepted
            // point is pushed to the front, so the path ends at the cell. Standing left of OnCell
            // and OffSetOnCell but right of OffSetFirstCell gives [OffSetOnCell, OnCell].
            foreach (var point in points)
            {
                if (currentX >= point.position.x) return;
                path.AddFirst(point);
            }
        }

        public void GenerateReturnToSpawnPointMovePath(ref LinkedList<MovePointInfo> path)
        {
            var cellLeftPoint = CellManager.GetCellPosition(currentCell.row, 0);
            var cellWidth = new Vector2(CellManager.GetCellWidth(currentCell.row), 0);

            path.Clear();
            // The step out to the lane beside the cell is added only when the animator reports the
            // character has reached its target.
            if (animator.isReached)
                path.AddLast(new MovePointInfo(MovePointName.OffSetOnCell, currentCell.pointPos + _moveOffset + _onCellPosOffset));
            // Each later waypoint is appended only while the character is still right of it, so a
            // character already past the door goes straight to the spawn point.
            if (position2D.x > cellLeftPoint.x)
                path.AddLast(new MovePointInfo(MovePointName.OffSetFirstCell, cellLeftPoint + _moveOffset + _onCellPosOffset - cellWidth * 0.5f));
            if (position2D.x > GameManager.HouseDoorPosition.x)
                path.AddLast(new MovePointInfo(MovePointName.HouseDoor, GameManager.HouseDoorPosition));
            if (position2D.x > GameManager.AllySpawnPosition.x)
                path.AddLast(new MovePointInfo(MovePointName.AllySpawn, GameManager.AllySpawnPosition));
        }

        // ======== 移动系统 ========

        // ======== 特殊移动 ========
        //特殊Move 需要移动pivot 先锁定before active的时候让pivot向当前方向移动一个offsetY
        // 本脚本 专属于特殊Move 2个方法必须成对处理
        private void EnterOrLeaveCellCenter(bool isInCellCenter, TweenCallback onComplete = null)
        {
            // Characters at or left of column 0's cell point get no tween, and onComplete is not
            // invoked in that case.
            if (position2D.x <= CellManager.GetCell(currentCell.row, 0).pointPos.x) return;

            // LeaveCellCenter passes true and moves 0.15 down; EnterCellCenter passes false and
            // moves 0.15 up. This keeps a paired call net zero.
            var offset = isInCellCenter ? 1 : -1;

            Vector2 onCellPosition = position2D + new Vector2(0, _moveOffset.y * offset);
            var distance = Vector2.Distance(transform.position, onCellPosition);
            // The duration keeps the tween at move speed: 0.15 units at MoveSpeed 0.5 takes 0.3
            // seconds.
            var time = distance / stats.MoveSpeed;

            transform.DOMove(onCellPosition, time)
                     .OnComplete(() => { onComplete?.Invoke(); });
        }

        protected void LeaveCellCenter() => EnterOrLeaveCellCenter(true);
        protected void EnterCellCenter() => EnterOrLeaveCellCenter(false);
        // ======== 移动系统 ========
    }
}
