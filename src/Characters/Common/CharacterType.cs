/*
 * Declares which side a character is on, the role an ally plays, and the lifecycle calls a pooled
 * character controller exposes.
 */
using Commons.Tools;

namespace Characters.Common
{
    public enum CharacterType
    {
        Ally,
        Enemy,
        Neutral,
    }

    public enum AllyType
    {
        Attacking,
        Defensive,
        Producing,
        Support,
        InstantKill,
        SpecialFunction
    }

    public interface ICharacterController : IPoolable
    {
        public void Start();
        public void Update();
        public void StatsInitialized();
    }
}
