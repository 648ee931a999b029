/*
 * Static data for one skill. It sets its identity and timing, the attack, movement, damage and
 * resistance modifiers, and phantom counts and rates. It also sets target preference and behaviour
 * priorities, effect and projectile asset links, and the sounds played when the skill is active or
 * attacks a building or flesh.
 */
using Obbenor.Game.AI;
using Obbenor.Game.Assets;

namespace Obbenor.Game.Data
{
    public class SkillData : StaticDataComponent
    {
        // Common
        public SkillType SkillType;
        public string SkillID;
        public bool InstantSkill;
        public float PrepareTime;
        public bool InvalidTarget;
        public float Cooldown;
        public float Duration;
        public float AttackSpeed;
        public float MovementSpeed;
        public float BonusDamage;
        public float DamageResistance;
        public float RecoverConstantHpPerAttack;
        public int PhantomCount;
        public float PhantomHpRate;
        public float PhantomDamageRate;
        public PawnBehaviour.PreferredTargetType PreferredTarget;
        public PawnBehaviour.Priority[] Behaviours;
        public AssetLink InstantAttackEffectPrefab;
        public AssetLink ProjectilePrefab;
        public AssetLink ProjectileImpactPrefab;
        public AudioDataType ActiveSound;
        public AudioDataType AttackBuildingSound;
        public AudioDataType AttackFleshSound;
    }
}
