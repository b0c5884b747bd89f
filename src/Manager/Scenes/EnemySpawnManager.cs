/*
 * Spawns enemies on timers while spawning is switched on, either by the game-state event or by
 * SpawnCycle. Update adds elapsed time to a wave clock, and every 50 seconds it replaces the
 * active SpawnWave list with the next wave's set. Each SpawnWave then keeps its own timer and
 * spawns its enemy in a random row at the wave's level whenever that timer passes its interval.
 * Waves 1 and 2 have fixed setups, and from wave 3 on WaveLevel builds three streams that spawn
 * faster as the wave number grows.
 */
using System;
using System.Collections.Generic;
using Characters.Common;
using Commons;
using Commons.Tools;
using Core;
using Core.ToolKits;
using UnityEngine;

namespace Manager.Scenes
{
    /// <summary>
    /// One spawn stream: which enemy, at what level, how many seconds apart, and how much time has
    /// passed since its last spawn.
    /// </summary>
    public class SpawnWave
    {
        public string enemyId;
        public int level;
        public float interval;
        public float timer;
    }

    public class EnemySpawnManager : MonoBehaviour
    {
        public static EnemySpawnManager Instance;

        private float _timer;
        private bool _isSpawning;

        /// <summary>
        /// The number of the next wave to build; it rises by one every 50 seconds of spawning.
        /// </summary>
        private int _wave = 1;
        private readonly List<SpawnWave> _waves = new();

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            // Starting above 50 makes the first spawning frame build wave 1 straight away instead
            // of waiting 50 seconds.
            _timer = 100f;

            // A static event that outlives this manager, so OnDestroy removes the handler.
            GlobalEvents.OnGameStateChanged += OnGameStateChanged;
        }

        private void OnDestroy()
        {
            GlobalEvents.OnGameStateChanged -= OnGameStateChanged;
        }

        private void OnGameStateChanged(bool isStart)
        {
            _isSpawning = isStart;
        }

        public void SpawnCycle()
        {
            _isSpawning = true;
        }

        private void Update()
        {
            if (!_isSpawning)
                return;

            _timer += Time.deltaTime;

            //每50秒增加一波新的怪物
            if (_timer > 50)
            {
                switch (_wave)
                {
                    case 1:
                        Wave_01();
                        break;
                    case 2:
                        Wave_02();
                        break;
                    default:
                        // From wave 3 on the interval is 11 - wave * 0.25: wave 3 gives 10.25 s,
                        // wave 20 gives 6 s, and from wave 40 on WaveLevel holds it at 1 s.
                        WaveLevel(_wave, 11 - _wave * 0.25f);
                        break;
                }
                
                _timer = 0;
                _wave++;
            }

            if (_waves.Count == 0)
            {
                return;
            }

            foreach (var wave in _waves)
            {
                // After a spawn the timer is set to 0 and then gains this frame's deltaTime, so
                // the next spawn comes a little over one interval later.
                if (wave.timer > wave.interval)
                {
                    var enemy = SpawnFactory.SpawnEnemyInRandomRow(wave.enemyId);
                    enemy.stats.SetLevel(wave.level, false);
                    wave.timer = 0;
                }

                wave.timer += Time.deltaTime;
            }
        }

        private void Wave_01()
        {
            // Clearing drops the previous wave's streams; enemies already spawned are not
            // affected.
            _waves.Clear();
            // With a 15 s interval and a timer starting at 10, the first enemy of wave 1 comes
            // about 5 seconds after the wave begins.
            _waves.Add(new SpawnWave
            {
                enemyId = "LHQ_E1",
                level = 1,
                interval = 15f,
                timer = 10
            });
        }

        private void Wave_02()
        {
            _waves.Clear();
            // The int overload of Random.Range excludes its upper bound, so the starting timer is
            // a whole number from 0 to 9.
            _waves.Add(new SpawnWave
            {
                enemyId = "LHQ_E1",
                level = 2,
                interval = 10f,
                timer = UnityEngine.Random.Range(0, 10)
            });

            _waves.Add(new SpawnWave
            {
                enemyId = "Cheems_E1",
                level = 2,
                interval = 20f,
                timer = UnityEngine.Random.Range(0, 10)
            });
        }

        private void WaveLevel(int level, float interval)
        {
            // Keeps the interval at 1 s or more so that late waves never spawn every frame.
            interval = Mathf.Max(interval, 1f);
            
            _waves.Clear();
            // For wave 3 the three streams spawn every 10.25 s, 20.5 s and 30.75 s; their random
            // starting timers spread out the first spawns.
            _waves.Add(new SpawnWave
            {
                enemyId = "LHQ_E1",
                level = level,
                interval = interval,
                timer = UnityEngine.Random.Range(0, interval)
            });

            _waves.Add(new SpawnWave
            {
                enemyId = "Cheems_E1",
                level = level,
                interval = interval * 2,
                timer = UnityEngine.Random.Range(0, interval * 1.5f)
            });

            _waves.Add(new SpawnWave
            {
                enemyId = "BuffDoge_E1",
                level = level,
                interval = interval * 3,
                timer = UnityEngine.Random.Range(0, interval * 2)
            });
        }
    }
}
