/*
 * Buckets components into square cells keyed by floor(position / cellSize), so Add and Remove must
 * be given the same position to reach the same cell. QueryCount scans the square block of cells
 * that covers the radius and tests each item's current transform position. It appends hits to
 * results without clearing it and returns how many it appended.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    public class SpatialHashGrid2D<T> where T : Component
    {
        private readonly Dictionary<Vector2Int, List<T>> _grid = new();
        private readonly float _cellSize;

        public SpatialHashGrid2D(float cellSize)
        {
            _cellSize = cellSize;
        }

        private Vector2Int ToGridCoord(Vector2 position)
        {
            // With cellSize 2, (-0.5, 3.9) maps to cell (-1, 1); a Vector3 passed here loses its
            // z.
            return new Vector2Int(
                Mathf.FloorToInt(position.x / _cellSize),
                Mathf.FloorToInt(position.y / _cellSize));
        }

        public void Add(T item, Vector2 position)
        {
            var gridPos = ToGridCoord(position);
            if (!_grid.TryGetValue(gridPos, out var cell))
            {
                cell = new List<T>();
                _grid[gridPos] = cell;
            }
            cell.Add(item);
        }

        public int QueryCount(Vector3 position, float radius, ref List<T> results)
        {
            var counter = 0;
            var centerGrid = ToGridCoord(position);
            // Radius 3 with cellSize 2 gives gridRadius 2, a 5×5 block of cells.
            var gridRadius = Mathf.CeilToInt(radius / _cellSize);
            var squeredRadius = radius * radius;

            for (var dx = -gridRadius; dx <= gridRadius; dx++)
            {
                for (var dy = -gridRadius; dy <= gridRadius; dy++)
                {
                    var checkPos = centerGrid + new Vector2Int(dx, dy);
                    if (!_grid.TryGetValue(checkPos, out var cell)) continue;

                    foreach (var item in cell)
                    {
                        // Distance uses the item's present transform, z included, while its cell
                        // comes from the position it was added with, so items moved without being
                        // re-added can be missed.
                        if ((item.transform.position - position).sqrMagnitude > squeredRadius) continue;
                        results.Add(item);
                        counter++;
                    }
                }
            }
            return counter;
        }

        public void Remove(T item, Vector3 position)
        {
            var gridPos = ToGridCoord(position);
            if (_grid.TryGetValue(gridPos, out var cell))
            {
                cell.Remove(item);
            }
        }
    }
}
