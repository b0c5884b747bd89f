/*
 * A single board cell that turns pointer releases into placing or removing a character card. Start
 * derives the cell's point position and its card image's x offset, bevel and scale from row and
 * col. In remove mode a release frees the cell and calls ReturnToSpawnPoint on its ally.
 * Otherwise, if the cell is free and a hand card glows, the release spawns the card image, lights
 * the marker, lays out the image with SetShapeCard, spawns an ally for this cell and raises the
 * drop and deselect events. RemoveCardOnCell undoes a placement, and GetAdjacentCells finds
 * neighbours through CellManager.
 */
using System.Collections.Generic;
using Commons.CustomComponent;
using Commons.Tools;
using Core.ToolKits;
using DG.Tweening;
using Items.Cards;
using Manager;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    public class Cell : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public readonly static Vector2 CardScaleOnCell = new Vector2(0.7f,0.7f);
        private static readonly Color TranslucenceColor = new Color(1, 1, 1, 0.8f);

        [SerializeField]
        private SpriteRenderer lightMarker;

        /// <summary>
        /// Grid coordinates that Start derives every layout value from, so they must be set before
        /// Start runs.
        /// </summary>
        public int row;
        public int col;
        /// <summary>
        /// True while a card occupies the cell. OnPointerUp refuses to place on an active cell, and
        /// SetActive keeps this flag in step with the light marker.
        /// </summary>
        public bool isActive;
        public Characters.Common.Ally allyOwner;

        [HideInInspector]
        public Vector2 pointPos;
        [HideInInspector]
        public float cardOnCellOffsetPositionX;
        [HideInInspector]
        public float cardOnCellBevelOffset;
        [HideInInspector]
        public float cardOnCellScale;
        [HideInInspector]
        public ShapeImage shapeCard;

        private void Start()
        {
            // The cell's own x, with y fixed per row: row 0 sits at 2.1 and each row is 1.1 lower,
            // so row 5 is at -3.4. The z of the Vector3 is dropped on assignment to the Vector2.
            pointPos = new Vector3(transform.position.x, 2.1f - 1.1f * row, 0);

            // Columns 0-7 interpolate the card's x offset from -13 up to 0 (col 7 reaches 0), and
            // columns 8-11 go on from there up to 7.
            cardOnCellOffsetPositionX = col < 8
                ? Mathf.Lerp(-13, 0, col / 7f)
                : Mathf.Lerp(0, 7, (col - 7) / 4f);

            // Upper rows pull the offset in: row 0 scales it by 0.78 and row 5 by 1, so column 0
            // on row 0 gets -13 × 0.78 = -10.14.
            cardOnCellOffsetPositionX *= Mathf.Lerp(0.78f, 1, row / 5f);

            // Runs linearly from 37 at column 0 to -26 at column 11; SetShapeCard hands it to the
            // card image's offset.
            cardOnCellBevelOffset = Mathf.Lerp(37, -26, col / 11f);
            // Goes from 0.8 on row 0 to 0.9 on row 5. SetShapeCard multiplies it by
            // CardScaleOnCell, so the card ends up between 0.56 and 0.63 of full size.
            cardOnCellScale = Mathf.Lerp(0.8f, 0.9f, row / 5f);
        }

        public void OnPointerDown(PointerEventData eventData)
        {

        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // While the remove-character button is on, a click on an ally's cell frees the cell,
            // walks that ally home and turns the button off.
            if (GameManager.IsRemovingCharacter && !MapDragger.IsMapMoved)
            {
                if (allyOwner == null) return;
                // The owner is copied first because RemoveCardOnCell clears allyOwner.
                var ally = allyOwner;
                RemoveCardOnCell();
                ally.animator.ReturnToSpawnPoint();
                GameManager.Instance.SwitchRemoveCharacter();
                return;
            }
            // Placement needs an empty cell and a glowing hand card. A release after a drag past
            // the threshold counts as a pan, not a click.
            if (isActive || Card.GlowCard == null) return;
            if (MapDragger.IsMapMoved) return;

            // Builds the card image from the selected card, lights the cell and lays the image out
            // with this cell's offsets, all before the ally is spawned here.
            shapeCard = SpawnFactory.SpawnNoMaskCard(Card.SelectedCard);
            shapeCard.transform.SetParent(GameManager.Instance.markCardsParent);
            SetLightMarker();
            SetShapeCard(in shapeCard);

            SpawnFactory.SpawnAlly(Card.SelectedCard, this);          
            GlobalEvents.NotifyOnCardDropped(Card.SelectedCard);
            // GlowCard is read again after the drop notification, and the deselect event is raised
            // only if it is still set.
            if (Card.GlowCard == null) return;
            GlobalEvents.NotifyOnClickHandCard(Card.GlowCard, false);
            
        }

        /// <summary>
        /// Sets whether the cell is occupied and shows or hides the light marker
        /// </summary>
        /// <param name="b"></param>
        public void SetActive(bool b)
        {
            isActive = b;
            lightMarker.gameObject.SetActive(b);
        }

        /// <summary>
        /// Get the neighbouring cells within the given range
        /// </summary>
        /// <returns></returns>
        public Cell[] GetAdjacentCells(int range = 1)
        {
            List<Cell> adjacentCell = new List<Cell>();

            // Scans the square of side 2·range+1 around the cell, diagonals included. Range 1
            // gives up to 8 cells and only 3 for a corner cell; range 0 returns an empty array.
            for (int i = -range; i <= range; i++)
            {
                for (int j = -range; j <= range; j++)
                {
                    int newRow = row + i;
                    int newCol = col + j;

                    if (i == 0 && j == 0) continue;
                    if (newRow < 0 || newRow >= Const.MaxRows || newCol < 0 || newCol >= Const.MaxCols) continue;

                    var cell = CellManager.GetCell(newRow, newCol);
                    if (cell != null) adjacentCell.Add(cell);
                }
            }

            return adjacentCell.ToArray();
        }

        /// <summary>
        /// Remove the card placed on the cell
        /// </summary>
        public void RemoveCardOnCell()
        {
            SetActive(false);
            allyOwner = null;
            // The marker is faded only when it is visible.
            if (lightMarker.color.a > 0)
                lightMarker.DOFade(0, 0.2f);
            PoolManager.Instance.Recycle(shapeCard);
        }

        /// <summary>
        /// Set light marker
        /// </summary>
        public void SetLightMarker()
        {
            SetActive(true);
            lightMarker.DOFade(1, 0.2f);
        }

        /// <summary>
        /// Set the no mask card
        /// </summary>
        /// <param name="noMaskCard"></param>
        public void SetShapeCard(in ShapeImage noMaskCard)
        {
            noMaskCard.transform.SetParent(GameManager.Instance.markCardsParent);

            // Converts the cell's world position to a point on the scene canvas, then shifts it by
            // the per-column x offset from Start.
            Vector2 uiLocalPosition = PositionConvert2D.WorldPointToUIPoint(transform.position, CanvasType.SceneCanvas);

            uiLocalPosition.x += cardOnCellOffsetPositionX;

            noMaskCard.GetComponent<RectTransform>().anchoredPosition = uiLocalPosition;

            noMaskCard.offset = cardOnCellBevelOffset;

            
            // Alpha 0.8 lets the board show through the card image.
            noMaskCard.color = TranslucenceColor;

            noMaskCard.transform.localScale = (Vector3)(CardScaleOnCell * cardOnCellScale);

            // Marks the mesh for rebuild so the new offset takes effect.
            noMaskCard.SetVerticesDirty();
            shapeCard = noMaskCard;
        }

    }
}
