/*
 * Static helpers that create allies, enemies, equipment, buff cards and card markers. They take
 * prefabs and enemy data from GameManager.Instance and get every object from PoolManager.Instance.
 * Enemies are placed in column 0 of a row chosen by index, at random or from a position. The buff
 * card and equipment assets are loaded from Resources once, when the class is first used, so
 * Resources must be usable at that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Items.BuffCards;
using Commons.CustomComponent;
using Commons.Particles;
using Core.ToolKits;
using Manager;
using Characters.Common;
using Items.Cards;
using Items.Equipments;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Serialization;

namespace Commons.Tools
{
    public static class SpawnFactory
    {
        private static readonly BuffCardSO[] BuffCards = Resources.LoadAll<BuffCardSO>("SO/BuffCards");
        private static readonly EquipmentData[] Equipments= Resources.LoadAll<EquipmentData>("SO/Equipments");

        public static Ally SpawnAlly(Card card, Cell targetCell)
        {
            // Throws unless the card holds AllyData. Nothing has changed at that point, because
            // the effect and the cooldown state come after this check.
            if (card.data is not AllyData data)
                throw new Exception("card.data is not AllyData");
            
            EffectsManager.Instance.PlayEffect(EffectName.UI_CellClick, targetCell.transform.position, "Shadow");
            card.TransitionToState(CardState.Cooling);

            var character = PoolManager.Instance.Spawn(data.prefab, PoolType.Ally);
            character.Initialize(card.data, targetCell, default);
            // targetCell.allyOwner receives null if the spawned component is not an Ally.
            var ally = character as Ally;
            targetCell.allyOwner = ally;
            return ally;
        }
        
        /// <summary>
        /// 出生指定行的敌人
        /// </summary>
        /// <param name="row"></param>
        /// <param name="enemyId"></param>
        /// <returns></returns>
        public static Enemy SpawnEnemyInRow(int row, string enemyId = "Random")
        {
            var enemyDataSO = GameManager.Instance.enemyDataSO;
            // "Random" draws an index from 0 to Count-1, since the int form of Random.Range
            // excludes its upper bound. Any other id takes the first entry whose charId matches.
            var enemyData = enemyId == "Random"
                ? enemyDataSO[UnityEngine.Random.Range(0, enemyDataSO.Count)]
                : enemyDataSO.List.Find(x => x.charId == enemyId);
            if (enemyData == null)
            {
                Log.Error($"{enemyId} is not found in enemyDataSO");
                return null;
            }
            var enemy = PoolManager.Instance.Spawn(enemyData.prefab, PoolType.Enemy);
            
            // Enemies start in column 0 of the given row.
            var targetCell = CellManager.GetCell(row, 0);
            // The ! only silences the compiler's null warning. Spawn returns null when the prefab
            // is null.
            enemy!.Initialize(enemyData, targetCell, default);
            return enemy as Enemy;
        }
        
        /// <summary>
        /// 出生随机一行的敌人
        /// </summary>
        /// <param name="enemyId"></param>
        /// <returns></returns>
        public static Enemy SpawnEnemyInRandomRow(string enemyId = "Random")
        {
            var enemyDataSO = GameManager.Instance.enemyDataSO;
            var enemyData = enemyId == "Random"
                ? enemyDataSO[UnityEngine.Random.Range(0, enemyDataSO.Count)]
                : enemyDataSO.List.Find(x => x.charId == enemyId);
            if (enemyData == null)
            {
                Log.Error($"{enemyId} is not found in enemyDataSO");
                return null;
            }
            var enemy = PoolManager.Instance.Spawn(enemyData.prefab, PoolType.Enemy);
            
            // The row index runs from 0 to Const.MaxRows - 1.
            var targetCell = CellManager.GetCell(UnityEngine.Random.Range(0, Const.MaxRows), 0);
            enemy!.Initialize(enemyData, targetCell, default);
            return enemy as Enemy;
        }
        
        public static Enemy SpawnEnemyInPosition(Vector2 position, string charId = "Random")
        {
            var enemyDataSO = GameManager.Instance.enemyDataSO;
            if (charId == "Random")
            {
                charId = enemyDataSO.List[1].charId;
            }
            var enemyData = enemyDataSO.List.Find(x => x.charId == charId);
            if (enemyData == null)
            {
                Log.Error($"{charId} is not found in enemyDataSO");
                return null;
            }
            var enemy = PoolManager.Instance.Spawn(enemyData.prefab, PoolType.Enemy);
            
            // The row comes from the position, and y is snapped to that row's cell. Example: a
            // request at (5, 2.3) in a row whose pointPos.y is 2 starts at (5, 2), with x kept.
            var targetCell = CellManager.GetCell(CellManager.PositionToRow(position), 0);
            position.y = targetCell.pointPos.y;
            
            enemy!.Initialize(enemyData, targetCell, position);
            return enemy as Enemy;
        }
        
        /// <summary>
        /// Creates one Equipment per loaded asset, all from the same base prefab, so they share
        /// that prefab's pool key.
        /// </summary>
        public static List<Equipment> SpawnAllEquip()
        {
            if (Equipments == null)
            {
                return null;
            }
            var equipments = new List<Equipment>();
            foreach (var equipmentSO in Equipments)
            {
                var equipment = PoolManager.Instance.Spawn(GameManager.Instance.equipmentBasePrefab, PoolType.Equip);
                equipment.Initialize(equipmentSO);
                equipments.Add(equipment);
            }
            return equipments;
        }
        
        public static Equipment SpawnEquipByRandom()
        {
            if (Equipments == null)
            {
                return null;
            }
            // Needs at least one asset: with an empty array Range(0,0) gives 0, and indexing then
            // throws.
            var randomIndex = UnityEngine.Random.Range(0, Equipments.Length);
            var equipment = PoolManager.Instance.Spawn(GameManager.Instance.equipmentBasePrefab, PoolType.Equip);
            equipment.Initialize(Equipments[randomIndex]);
            return equipment;
        }
        
        public static BuffCard SpawnBuffCardById(string buffCardId)
        {
            if (BuffCards == null)
            {
                return null;
            }
            BuffCards.FirstOrDefault(card => card.buffCardId == buffCardId);
            return null;
        }
        
        public static BuffCard SpawnBuffCardByRandom()
        {
            if (BuffCards == null)
            {
                Log.Error("BuffCards is null");
                return null;
            }
            var randomIndex = UnityEngine.Random.Range(0, BuffCards.Length);
            // Buff cards are parented under the Equip pool parent and pooled under the base
            // prefab's name.
            var buffCard = PoolManager.Instance.Spawn(GameManager.Instance.buffCardBasePrefab, PoolType.Equip);
            buffCard.Initialize(BuffCards[randomIndex]);
            return buffCard;
        }
        
        public static ShapeImage SpawnNoMaskCard(Card card)
        {
            // Every marker shares the pool key "NoMaskCard" but is named after its card. With no
            // position given, it spawns at PoolManager's default point.
            var noMaskCard = PoolManager.Instance.Spawn(GameManager.Instance.baseCardNoMask, PoolType.TopUICanvas, "Marker_" + card.gameObject.name, "NoMaskCard");
            noMaskCard.sprite = card.cardImage.sprite;
            // Copies the price text into the first TextMeshProUGUI found under the marker, which
            // must have one.
            noMaskCard.GetComponentInChildren<TextMeshProUGUI>().text = card.priceText.text;
            return noMaskCard;
        }
    }
}
