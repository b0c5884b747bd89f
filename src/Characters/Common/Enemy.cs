/*
 * Base for enemy characters. Each new enemy is placed at its row's fixed spawn point unless a
 * position is given. A natural death rewards experience and, by a second chance, an equipment
 * drop. Its walking route is built as the waypoints to the left of where it stands. The death
 * handler is attached on every Spawn and detached on every Return, matching the event reset in
 * Character.Spawn.
 */
using System.Collections.Generic;
using Characters.Controller;
using Commons.Tools;
using Core.ToolKits;
using Items;
using Items.Cards;
using UI;
using UI.Counter;
using UnityEngine;

namespace Characters.Common
{
    /// <summary>
    /// 敌方角色
    /// </summary>
    public abstract class Enemy : Character
    {
        /// <summary>
        /// 角色数据
        /// </summary>
        public EnemyData enemyData { get; private set; }
        private Probability _expProbability;
        private Probability _equipProbability;

        /// <summary>
        /// 初始化（工厂方法确保在此激活）
        /// </summary>
        public sealed override void Initialize<T>(T data, Cell cell, Vector2 position = default)
        {
            // The position argument is not passed on, because this override places the enemy
            // itself.
            base.Initialize(data, cell);
            enemyData = data as EnemyData;
            // The default value is (0,0), so an explicit origin also falls back to the row slot.
            // cell.row indexes the six-entry table, so rows run from 0 to 5.
            if (position == default) // 若为默认值，则使用所在行的固定生成位置
            {
                transform.position = EnemySpawnPosList[cell.row];
            }
            else
            {
                transform.position = position;
            }
        }
        protected override void OnStart()
        {
            base.OnStart();
            // Built in OnStart with 0.8 for experience and 0.05 for equipment, so both exist from
            // the first frame.
            _expProbability = new Probability(0.8f);
            _equipProbability = new Probability(0.05f);
        }
        protected override void OnSpawn()
        {
            base.OnSpawn();
            eventManager.OnDeath += EnemyDeath;
        }
        protected override void OnReturn()
        {
            base.OnReturn();
            eventManager.OnDeath -= EnemyDeath;
        }
        private void EnemyDeath(bool isNaturalDeath)
        {
            // Only natural deaths pay out; DestroyCharacter reports deaths as unnatural.
            if (!isNaturalDeath) return;
            if (_expProbability.IsTrigger())
            {
                // Integer Random.Range excludes its maximum, so the base is 10 to 14, plus 10 per
                // level above 1. A level 3 enemy gives 30 to 34.
                var expAmount = Random.Range(10, 15) + (stats.Level - 1) * 10;
                ExpCounterPopup.Instance.AddExp(expAmount);
            }

            if (_equipProbability.IsTrigger())
            {
                var equip = SpawnFactory.SpawnEquipByRandom();
                // The new item flies from the enemy's screen position into the inventory and is
                // added there only when the motion completes.
                ItemsMoveAnimator.Instance.Register(equip.transform, TargetType.Inventory,
                    PositionConvert2D.WorldPointToUIPoint(transform.position, CanvasType.UICanvas),
                    new ItemsMoveParms
                    {
                        duration = 0.5f, animateType = ItemsMoveAnimateType.ZoomInOut, doNotRecycle = true,
                        onComplete = () => Manager.GameManager.Instance.inventoryPopup.AddEquip(equip)
                    });
            }
        }

        /// <summary>
        /// 生成角色移动路线
        /// </summary>
        public override void GenerateMovePath(ref LinkedList<MovePointInfo> path)
        {
            // One cell width of the enemy's row, used as the unit for the offsets below.
            var offSet = new Vector2(CellManager.GetCellWidth(currentCell.row), 0);
            // Waypoints listed by rising x: ally spawn, just right of the house door, half a cell
            // left of column 0, and three cells past column 11.
            var pointInfoArray = new MovePointInfo[]
            {
                new MovePointInfo(MovePointName.AllySpawn, Manager.GameManager.AllySpawnPosition),
                new MovePointInfo(MovePointName.Null, Manager.GameManager.HouseDoorPosition + offSet * 0.5f),
                new MovePointInfo(MovePointName.OffSetFirstCell,
                    CellManager.GetCellPosition(currentCell.row, 0) - offSet * 0.5f),
                new MovePointInfo(MovePointName.OffSetLastCell,
                    CellManager.GetCellPosition(currentCell.row, 11) + offSet * 3)
            };
            path.Clear();
            var currentX = transform.position.x;
            // Points left of the enemy are pushed to the front until one is not, so the route runs
            // right to left and the loop depends on the table's rising x. An enemy between the
            // door point and column 0 gets the door point, then the ally spawn.
            foreach (var pointInfo in pointInfoArray)
            {
                if (currentX > pointInfo.position.x)
                {
                    path.AddFirst(pointInfo);
                }
                else
                {
                    break;
                }
            }
        }


        /// <summary>
        /// 固定生成敌人的位置，方便战斗表现排布
        /// </summary>
        private static readonly Vector3[] EnemySpawnPosList =
        {
            new Vector3(12.7f, 2.1f),
            new Vector3(13.2f, 1f),
            new Vector3(13.8f, -0.1f),
            new Vector3(14.6f, -1.2f),
            new Vector3(15.3f, -2.3f),
            new Vector3(15.9f, -3.4f)
        };
    }

    [CreateAssetMenu(menuName = "Characters/EnemyDataList")]
    public class EnemyDataList : ScriptableObject
    {
        /// <summary>
        /// Serialized list exposed through a count, an indexer and the list itself.
        /// </summary>
        [SerializeField] private List<EnemyData> list = new List<EnemyData>();
        public int Count => list.Count;
        public EnemyData this[int index] => list[index];
        public List<EnemyData> List => list;
    }

    [System.Serializable]
    public class EnemyData : CardData
    {
        public bool hasMet; // 是否已经见过了
    }
}
