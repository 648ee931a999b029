/*
 * Eight skill kinds; their values follow declaration order, starting at zero.
 */
namespace Obbenor.Game.Data
{
    public enum SkillType
    {
        Frenzy,
        SummonPhantom,
        DamageResistance,
        LifeSteal,
        Cloaking,
        DoubleAttack,
        Invincibility,
        FrenzyToTarget
    }
}
