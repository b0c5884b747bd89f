/*
 * Identifies visual effects by number, with each group in its own range: general skill effects
 * from 100, two character skill sets from 10000 and 11000, and UI effects from 50000. Explicit
 * values keep each entry's number fixed when others are added.
 */
namespace Commons.Particles
{
    public enum EffectName
    {
        Skill_CheemsSakura = 100,
        Skill_CheemsSwordFlash = 101,
        Skill_MelonExplosion = 102,
        Skill_LevelUp = 103,
        Skill_SwordHItBlood = 104,   
        Skill_LevelDown = 105,
        
        Skill_CxkBasketballExplosion = 10000,
        Skill_CxkOveralls = 10001,
        Skill_CxkHair = 10002,
        Skill_CxkGuitarDiffuse = 10003,
        Skill_CxkGuitarBuff = 10004,
        
        Skill_LbwJokerCard = 11000,
        Skill_LbwBlackJokerCard = 11001,
        Skill_LbwDoubleJokerCard = 11002,
        Skill_LbwCardHit = 11003,
        
        UI_CharacterDeath = 50000,
        UI_CellClick = 50001,
    }
}
