using Characters.Common;
using Commons.Tools;
using Core;
using Core.ToolKits;
using DG.Tweening;
using Items.Cards;
using Manager;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Keeps a static cache of every cell and the row geometry; the cache is built once in Start
    /// from scene objects named "Row (i)" and "Cell (j)".
    /// </summary>
    public class CellManager : MonoBehaviour
    {
        private const int Rows = 6;
        private const int Cols = 12;
        /// <summary>
        /// CellList is row-major: the index is row * 12 + col, for example row 2, col 3 gives 27.
        /// </summary>
        private const int MaxCount = Rows * Cols;

        /// <summary>
        /// While placement guides are shown, the cell table moves to z = -5 so it sits in front of
        /// the map.
        /// </summary>
        private static readonly Vector3 Back = new Vector3(0, 0, -5);
        private static readonly float[] CellWidths = new float[Rows];
        private static readonly float[] CellWidthsInverse = new float[Rows];
        private static readonly float[] RowBottomPosY = new float[Rows];
        private static readonly Cell[] CellList = new Cell[MaxCount];

        public CanvasGroup cellCanvas;
        public GameObject gridGuide;

        public GameObject cellTable;

        public static CellManager Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            CacheCellPositions();
            GlobalEvents.OnClickHandCard += OnClickHandCard;
            GlobalEvents.OnCardDropped += OnCardDropped;
            GlobalEvents.OnRemoveCharButtonChanged += ShowCellGuides;
        }

        private void OnDestroy()
        {
            GlobalEvents.OnClickHandCard -= OnClickHandCard;
            GlobalEvents.OnCardDropped -= OnCardDropped;
            GlobalEvents.OnRemoveCharButtonChanged -= ShowCellGuides;
        }

        private void OnClickHandCard(Card card, bool isSelect)
        {

            // Before the game starts, selecting a hand card does not show the guides.
            if (!GameManager.IsStartGame) return;
            ShowCellGuides(isSelect);
        }

        private void OnCardDropped(Card card)
        {
            ShowCellGuides(false);
        }

        /// <summary>
        /// Show the cell guides 显示单元格引导
        /// </summary>
        public void ShowCellGuides(bool b)
        {
            gridGuide.SetActive(b);
            cellCanvas.SetCanvasActive(b);
            
            if (b)
            {
                cellTable.transform.position = Back;
            }
            else
            {
                cellTable.transform.position = Vector3.zero;
            }
        }

        /// <summary>
        /// Get the cell width 获取单元格宽度
        /// The width here refers to the width between two cells in the same row
        /// </summary>
        /// <returns></returns>
        public static float GetCellWidth(int row)
        {
            // The width is the x distance from Cell (0) to Cell (1) in that row; there are no
            // bounds checks, so row must be within 0-5.
            return CellWidths[row];
        }

        /// <summary>
        /// Get the inverse of cell width 获取单元格宽度的倒数
        /// </summary>
        /// <returns></returns>
        public static float GetCellWidthInverse(int row)
        {
            return CellWidthsInverse[row];
        }

        /// <summary>
        ///  Get the cell position of the specified row and column 获取指定行和列的单元格位置
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        public static Vector2 GetCellPosition(int row, int col)
        {

            // No bounds check: row and col must already be within the grid, or the index falls
            // outside CellList or onto the wrong cell.
            return CellList[row * Cols + col].pointPos;
        }

        /// <summary>
        ///  Convert local position to row 将位置转换为行
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public static int PositionToRow(Vector3 position)
        {
            float y = position.y;
            // RowBottomPosY falls as the row number grows. Anything at or above row 0's bottom
            // edge counts as row 0, and anything at or below the last row's bottom edge counts as
            // row 5.
            if (y >= RowBottomPosY[0])
            {
                return 0;
            }

            if (y <= RowBottomPosY[^1])
            {
                return RowBottomPosY.Length - 1;
            }

            for (int i = 0; i < RowBottomPosY.Length - 1; i++)
            {
                // Row i + 1 covers y from its own bottom edge up to, but not including, row i's
                // bottom edge.
                if (y < RowBottomPosY[i] && y >= RowBottomPosY[i + 1])
                {
                    return i + 1;
                }
            }

            // Only reached if y is NaN, since every other value matches a branch above.
            return 0;
        }

        /// <summary>
        /// Correct the local position to the position in the first column of the row 将位置修正到行的第一列位置
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public static Vector3 CorrectPosition(Vector3 position)
        {
            // Snaps y to the row's cell y, which is the same in every column because it is derived
            // from the row alone.
            float posY = GetCellPosition(PositionToRow(position), 0).y;
            return new Vector3(position.x, posY, position.z);
        }

        /// <summary>
        ///  Get the cell of the specified row and column 获取指定行和列的单元格
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        public static Cell GetCell(int row, int col)
        {
            return CellList[row * Cols + col];
        }

        /// <summary>
        /// Cache the cells, their widths and the bottom of each row 缓存单元格位置
        /// </summary>
        private static void CacheCellPositions()
        {
            for (int i = 0; i < Rows; i++)
            {
                var row = GameObject.Find($"Row ({i})").transform;
                float positionX_1 = row.Find("Cell (0)").transform.position.x;
                float positionX_2 = row.Find("Cell (1)").transform.position.x;
                CellWidths[i] = positionX_2 - positionX_1;
                // The inverse is cached so callers can multiply instead of divide. If Cell (0) and
                // Cell (1) share an x position, it becomes infinity.
                CellWidthsInverse[i] = 1 / CellWidths[i];
                for (int j = 0; j < Cols; j++)
                {
                    var trans = row.Find($"Cell ({j})").transform;
                    if (j == 0)
                    {
                        // Only column 0's collider height is used for the row's bottom edge, so
                        // all cells in a row are assumed to have the same height.
                        float cellSizeY = trans.GetComponent<PolygonCollider2D>().bounds.size.y;
                        RowBottomPosY[i] = trans.position.y - cellSizeY / 2;
                    }

                    CellList[i * Cols + j] = trans.GetComponent<Cell>();
                }
            }

        }
    }
}
