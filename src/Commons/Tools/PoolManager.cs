/*
 * Reuses scene objects instead of instantiating and destroying them each time. Spawn finds a stack
 * of inactive instances by a string pool key and takes one from it, or instantiates the prefab. It
 * then parents the instance under a Transform chosen by PoolType, positions and activates it, and
 * calls IPoolable.Spawn. Recycle reads the PoolMember tag written at creation to find the key and
 * the type again, then deactivates and reparents the object, pushes it back and trims the stack.
 * Ally and Enemy instances are listed in ActiveAllies and ActiveEnemies between those two calls.
 */
using System;
using System.Collections.Generic;
using Core.ToolKits;
using Characters.Common;
using Items.Cards;
using Manager;
using UI;
using UnityEngine;
using UnityEngine.Rendering;

namespace Commons.Tools
{
    /// <summary>
    /// CreateNewInstance writes this tag onto every instance. Recycle uses poolKey to find the
    /// stack and poolType to pick the parent, so changing either on a live object sends it to
    /// another pool.
    /// </summary>
    public class PoolMember : MonoBehaviour
    {
        public string poolKey;
        public PoolType poolType;
    }
    public class PoolManager : MonoBehaviour
    {
        [SerializeField] private Transform uiCanvas;
        [SerializeField] private Transform sceneCanvas;
        [SerializeField] private Transform topUICanvas;
        [SerializeField] private Transform topSceneCanvas;
        
        [SerializeField] private Transform particleSystems;
        [SerializeField] private Transform gameObjects;
        [SerializeField] private Transform projectiles;
        [SerializeField] public Transform allyUnits;
        [SerializeField] public Transform enemyUnits;
        [SerializeField] private Transform equipments;
        [SerializeField] private Transform sound;
        
        /// <summary>
        /// Used when Spawn gets no position, and as the parking spot for recycled objects.
        /// </summary>
        private readonly Vector2 _defaultSpawnPosition = new(0, 10);
        /// <summary>
        /// Filled in Awake. GetParent falls back to uiCanvas for types missing here, while None is
        /// stored explicitly as null.
        /// </summary>
        private readonly Dictionary<PoolType, Transform> _parentMap = new(new EnumEqualityComparer<PoolType>());
        /// <summary>
        /// Keyed by pool key only, so two prefabs with the same name share one stack.
        /// </summary>
        private readonly Dictionary<string, ObjectPool> _objectPools = new(7);
        #region 活跃的单位列表
        /// <summary>
        /// Spawn adds to these lists and Recycle removes from them. An object that is disabled or
        /// destroyed without going through Recycle stays listed.
        /// </summary>
        public readonly List<Ally> ActiveAllies = new();
        public readonly List<Enemy> ActiveEnemies = new();
        #endregion
        
        #region 单例实现
        /// <summary>
        /// Assigned in Awake, so it is unset until this component has awoken. A second PoolManager
        /// would replace it.
        /// </summary>
        public static PoolManager Instance { get; private set; }
        #endregion

        // 基础初始化
        private void Awake()
        {
            Instance = this;
            InitializeParentMapping();
        }
        
        // 存储父节点映射
        private void InitializeParentMapping()
        {
            _parentMap.Clear();
            _parentMap[PoolType.UICanvas] = uiCanvas;
            _parentMap[PoolType.SceneCanvas] = sceneCanvas;
            _parentMap[PoolType.TopUICanvas] = topUICanvas;
            _parentMap[PoolType.TopSceneCanvas] = topSceneCanvas;
            
            _parentMap[PoolType.ParticleSystem] = particleSystems;
            _parentMap[PoolType.GameObject] = gameObjects;
            _parentMap[PoolType.Ally] = allyUnits;
            _parentMap[PoolType.Projectile] = projectiles;
            _parentMap[PoolType.Enemy] = enemyUnits;
            _parentMap[PoolType.Equip] = equipments;
            _parentMap[PoolType.Sound] = sound;
            _parentMap[PoolType.None] = null;
        }
        
        // 获取父节点
        private Transform GetParent(PoolType poolType) => _parentMap.GetValueOrDefault(poolType, uiCanvas);
        
        /// <summary>
        /// The flag goes straight to the parent's SortingGroup.enabled, so passing true enables the
        /// group. Each of the three parents needs a SortingGroup component. Any other enum value
        /// throws.
        /// </summary>
        public void HideParent(AllowHidePool parent, bool hide)
        {
            switch (parent)
            {
                case AllowHidePool.AllyUnits:
                    allyUnits.GetComponent<SortingGroup>().enabled = hide;
                    break;
                case AllowHidePool.EnemyUnits:
                    enemyUnits.GetComponent<SortingGroup>().enabled = hide;
                    break;
                case AllowHidePool.Projectiles:
                    projectiles.GetComponent<SortingGroup>().enabled = hide;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(parent), parent, null);
            }
        }
        
        /// <summary>
        /// Returns false with results emptied when the parent has no children. The parent must not
        /// be null, which rules out PoolType.None.
        /// </summary>
        public bool GetAllActive<T>(PoolType poolType, ref List<T> results) where T : Component
        {
            var parent = GetParent(poolType);
            var children = parent.childCount;

            if (children == 0)
            {
                results.Clear();
                return false;
            }

            results.Clear();
            
            // Only direct children count. Each must be activeSelf and carry a T. Example: with 3
            // children, 2 of them inactive, results holds at most 1 item.
            for (int i = 0; i < children; i++)
            {
                var child = parent.GetChild(i);
                if (child.gameObject.activeSelf &&
                    child.TryGetComponent<T>(out var component))
                {
                    results.Add(component);
                }
            }
            // Returns true whenever the parent has children, even if none of them matched.
            return true;
        }
        
        #region Spawn系列方法
        
        /// <summary>
        /// 生成物体
        /// </summary>
        /// <param name="original"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Spawn<T>(T original) where T : Component => Spawn(
            original, 
            PoolType.UICanvas, 
            null, 
            original.name, 
            original.name);
        
        /// <summary>
        /// 生成物体
        /// </summary>
        /// <param name="original"></param>
        /// <param name="poolType"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Spawn<T>(T original, PoolType poolType) where T : Component => Spawn(
            original, 
            poolType, 
            null, 
            original.name, 
            original.name);
        
        /// <summary>
        /// 生成物体
        /// </summary>
        /// <param name="original"></param>
        /// <param name="poolType"></param>
        /// <param name="position"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Spawn<T>(T original, PoolType poolType, Vector2 position) where T : Component => Spawn(
            original, 
            poolType, 
            position, 
            original.name, 
            original.name);
        
        /// <summary>
        /// 生成物体
        /// </summary>
        /// <param name="original"></param>
        /// <param name="poolType"></param>
        /// <param name="position"></param>
        /// <param name="objectName"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Spawn<T>(T original, PoolType poolType, Vector2 position, string objectName) where T : Component => Spawn(
            original, 
            poolType, 
            position, 
            objectName,
            original.name);
        
        /// <summary>
        /// 生成物体
        /// </summary>
        /// <param name="original"></param>
        /// <param name="poolType"></param>
        /// <param name="objectName"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Spawn<T>(T original, PoolType poolType, string objectName) where T : Component => Spawn(
            original, 
            poolType, 
            null, 
            objectName, 
            original.name);
        
        /// <summary>
        /// 生成物体
        /// </summary>
        /// <param name="original"></param>
        /// <param name="poolType"></param>
        /// <param name="objectName"></param>
        /// <param name="poolKey"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Spawn<T>(T original, PoolType poolType, string objectName, string poolKey) where T : Component => Spawn(
            original, 
            poolType, 
            null, 
            objectName, 
            poolKey);
        
        /// <summary>
        /// Shared body of all the Spawn overloads. The pool key defaults to the prefab's name, so
        /// each prefab has its own pool unless a key is given. A null position means the default
        /// spawn point.
        /// </summary>
        private T Spawn<T>(T original, PoolType poolType, Vector2? position, string objectName, string poolKey) where T : Component
        {
            if (original is null)
            {
                Log.Error($"Spawning [{name}] with pool type [{poolType}]");
                // Returns null after logging, so callers of every overload must allow for a null
                // result.
                return null;
            }
            
            if (!_objectPools.TryGetValue(poolKey, out var pool))
            {
                // The first spawn under a key creates that key's empty stack.
                _objectPools.Add(poolKey, pool = new ObjectPool());
            }

            // A reused instance keeps whatever state it was recycled with, except name, position,
            // rotation and active flag; IPoolable.Spawn is where any further reset belongs.
            var instance = pool.GetInactive<T>();

            // 重置位置
            var spawnPosition = position ?? _defaultSpawnPosition;

            // 创建新实例
            if (!instance)
            {
                // A new instance is instantiated straight under the target parent and tagged with
                // the key and type.
                instance = CreateNewInstance(original, spawnPosition, objectName, poolType, poolKey);
            }
            else if (objectName != null)
            {
                // A reused instance takes the name asked for, as a new one does.
                instance.name = objectName;
            }
            
            // 设置父节点
            var parent = this.GetParent(poolType);
            // The world position is set after parenting, so it overrides the localPosition set in
            // CreateNewInstance. A spawn at (3,4) lands at world (3,4) whatever the parent's
            // offset.
            instance.transform.SetParent(parent);
            instance.transform.position = spawnPosition;
            // The object is activated before IPoolable.Spawn, so that hook runs on an active
            // object.
            instance.gameObject.SetActive(true);
            
            (instance as IPoolable)?.Spawn();
            
            // Matches on the runtime type. Each Spawn adds one entry, and each Recycle removes
            // one.
            switch (instance)
            {
                case Ally ally:
                    ActiveAllies.Add(ally);
                    break;
                case Enemy enemy:
                    ActiveEnemies.Add(enemy);
                    break;
            }
            
            return instance;
        }
        #endregion
        
        #region Recycle系列方法
        /// <summary>
        /// 回收物体
        /// </summary>
        /// <param name="instance"></param>
        /// <typeparam name="T"></typeparam>
        public void Recycle<T>(T instance) where T : Component 
        {
            if (instance is null)
            {
                Log.Warning("Recycling null instance");
                return;
            }

            // 获取目标池类型
            var poolMember = instance.GetComponent<PoolMember>();
            // An untagged object is left untouched: still active, and still present in
            // ActiveAllies or ActiveEnemies.
            if (poolMember == null)
            {
                Log.Warning($"回收对象未包含PoolMember组件");
                return;
            }
            var type = poolMember.poolType;

            // 获取对应池
            var poolKey = poolMember.poolKey;
            if (!_objectPools.TryGetValue(poolKey, out var pool))
            {
                Log.Error($"Recycle Fail: {instance.name} to new pool: {poolKey}");
                // An unknown key gets a new stack here, so the object is still pooled under its
                // tagged key.
                _objectPools.Add(poolKey, pool = new ObjectPool());
            }

            switch (instance)
            {
                case Ally ally:
                    ActiveAllies.Remove(ally);
                    break;
                case Enemy enemy:
                    ActiveEnemies.Remove(enemy);
                    break;
            }
            
            // 重置状态
            instance.transform.position = _defaultSpawnPosition;
            instance.transform.rotation = Quaternion.identity;
            instance.gameObject.SetActive(false);

            // 设置回对象父节点以保持层级整洁
            if (type != PoolType.None)
            {
                // Objects of type None keep their current parent.
                instance.transform.SetParent(GetParent(type));
            }

            pool.InactiveObjects.Push(instance);
            // The push comes before the trim, and IPoolable.Return runs after both, even on an
            // object the trim has just passed to Destroy. Unity delays the actual destruction
            // until the end of the frame.
            MaintainPoolSize(pool);
            (instance as IPoolable)?.Return();
        }
        #endregion
        
        #region 内部工具方法
        private class ObjectPool
        {
            /// <summary>
            /// A stack, so the most recently recycled object is reused first.
            /// </summary>
            public readonly Stack<Component> InactiveObjects = new();

            public T GetInactive<T>() where T : Component
            {
                // Entries that are still active are popped and dropped, not put back. If the
                // popped object is not a T, the as-cast yields null, that object leaves the stack,
                // and Spawn instantiates a fresh one.
                while (InactiveObjects.Count > 0)
                {
                    var obj = InactiveObjects.Pop();
                    if (!obj.gameObject.activeSelf)
                    {
                        return obj as T;
                    }
                }
                return null;
            }
        }
        
        private T CreateNewInstance<T>(T original, Vector2 position, string objectName, PoolType poolType, string poolKey) where T : Component
        {
            var parent = GetParent(poolType);
            var instance = Instantiate(original, parent);
            instance.transform.localPosition = position;
            // Every public overload passes a name, so the prefab-name fallback only covers a null
            // objectName.
            instance.name = objectName ?? original.name;
            
            // 确保实例有PoolMember
            var member = instance.GetComponent<PoolMember>();
            // A prefab that already carries PoolMember has its values overwritten on the clone, so
            // each clone always reflects this spawn's key and type.
            if (member == null) member = instance.gameObject.AddComponent<PoolMember>();
            member.poolKey = poolKey;
            member.poolType = poolType;
            
            return instance;
        }
        
        /// <summary>
        /// Each pool key has its own cap. Example: a 73rd push leaves Count at 73, and the loop
        /// destroys one to get back to 72.
        /// </summary>
        private const int MaxPoolSize = 72;

        private void MaintainPoolSize(ObjectPool pool)
        {
            while (pool.InactiveObjects.Count > MaxPoolSize)
            {
                // The top of the stack is the object Recycle just pushed, so at the cap the
                // recycled object itself is destroyed.
                var newest = pool.InactiveObjects.Pop();
                Destroy(newest.gameObject);
            }
        }
        #endregion
    }
}
