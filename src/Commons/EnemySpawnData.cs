/*
 * Asset describing enemy spawning as an ordered array of waves. Each wave has a delay, a time
 * value and the enemies it can spawn. Each enemy entry carries an id, a level, min and max counts,
 * an interval and a probability.
 */
using System.Collections.Generic;
using System.Linq;
using Characters.Common;
using Commons.Tools;
using UnityEngine;

namespace Commons
{
    [CreateAssetMenu(menuName = "Characters/EnemySpawnData")]
    public class EnemySpawnData : ScriptableObject
    {
        public SpawnWave[] waves;
        
        [System.Serializable]
        public class SpawnEnemy
        {
            public string id;
            IEnumerable<string> GetEnemyIdList()
            {
                return Resources.Load<EnemyDataList>("SO/EnemyDataSO").List.Select(x => x.charId);
            }
            /// <summary>
            /// Range only limits inspector editing, to 1 through Const.CharMaxLevel; values set
            /// from code aren't clamped.
            /// </summary>
            [Range(1,Const.CharMaxLevel)]public int level = 1;
            public int min = 1;
            public int max = 1;
            public int interval = 5;
            [Range(0f,1f)]public float probability = 1f;
        }
        
        [System.Serializable]
        public class SpawnWave
        {
            public float delay;
            public SpawnEnemy[] spawnEnemies;
            public float time = 100;
        }
    }
}
