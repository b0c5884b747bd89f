/*
 * Contract for pooled objects: Spawn when taken from a pool, Return when given back.
 */
namespace Commons.Tools
{
    /// <summary>
    /// 可放入对象池的对象
    /// </summary>
    public interface IPoolable
    {
        void Spawn();
        void Return();
    }
}
