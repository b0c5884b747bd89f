/*
 * Lists the three pools covered here: ally units, enemy units and projectiles.
 */
namespace Commons.Tools
{
    /// <summary>
    /// 可被回收的对象池
    /// </summary>
    public enum AllowHidePool
    {
        AllyUnits,
        EnemyUnits,
        Projectiles
    }
}
