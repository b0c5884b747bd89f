/*
 * Asset holding an editor-filled list of ally data, exposed by count, indexer and the list itself,
 * which callers can modify in place.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Characters.Common
{
    [CreateAssetMenu(menuName = "Characters/AllyDataList")]
    public class AllyDataList : ScriptableObject
    {
        [SerializeField]private List<AllyData> list = new();
        public int Count => list.Count;

        public List<AllyData> List => list;

        public AllyData this[int index] => list[index];
    }
}
