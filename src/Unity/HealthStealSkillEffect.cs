/*
 * While the skill runs, the zombie's attack sounds are swapped for the skill's sounds, the
 * attack-effect prefab may be swapped for one from the skill data, and each pawn weapon's OnDamage
 * plays a Healed effect. FinishSkill reverses all three using the originals kept in fields by
 * ShowSkill, so the two calls must come in matching pairs.
 */
using Obbenor.Game.Data;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class HealthStealSkillEffect : SkillEffectHandler
    {
        public ZombieSoundEffectHandler SoundEffectHandler;
        public EffectHandler EffectHandler;
        AudioDataType attackBuildingSoundType;
        AudioDataType attackFleshSoundType;

        private GameObject originalAttackEffect;

        public override void ShowSkill(Skill skill)
        {
            physicalObject.PlayAnimation("Skill", 0f);

            // The current sound types are saved before they are overwritten so that FinishSkill
            // can restore them.
            attackBuildingSoundType = SoundEffectHandler.AttackBuildingSoundType;
            attackFleshSoundType = SoundEffectHandler.AttackFleshSoundType;
            SoundEffectHandler.AttackBuildingSoundType = skill.GetSkillData().AttackBuildingSound;
            SoundEffectHandler.AttackFleshSoundType = skill.GetSkillData().AttackFleshSound;

            // A load is requested only when the skill data names a prefab, and the swap is made
            // inside the load callback.
            if (!skill.GetSkillData().InstantAttackEffectPrefab.IsNull())
            {
                assetLoader.Load(skill.GetSkillData().InstantAttackEffectPrefab, loadedObject =>
                {
                    GameObject newEffect = loadedObject as GameObject;
                    // Only the first Prefabs entry of type AttackEffect is replaced, and its old
                    // prefab is kept for FinishSkill.
                    for (int i = 0; i < EffectHandler.Prefabs.Count; ++i)
                    {
                        if (EffectHandler.Prefabs[i].type == Effects.AttackEffect)
                        {
                            originalAttackEffect = EffectHandler.Prefabs[i].prefab;
                            EffectHandler.Prefabs[i].prefab = newEffect;
                            break;
                        }
                    }
                }, true);
            }

            // Only pawns have weapons to hook here, so other owners get the sounds and prefab swap
            // but no heal effect.
            if (owner.IsPawn())
            {
                Pawn pawn = (Pawn)owner;
                for (int i = 0; i < pawn.Weapons.Count; ++i)
                {
                    pawn.Weapons[i].OnDamage += OnWeaponImpact;
                }
            }
        }

        public override void FinishSkill(Skill skill)
        {
            SoundEffectHandler.AttackBuildingSoundType = attackBuildingSoundType;
            SoundEffectHandler.AttackFleshSoundType = attackFleshSoundType;

            for (int i = 0; i < EffectHandler.Prefabs.Count; ++i)
            {
                if (originalAttackEffect != null && EffectHandler.Prefabs[i].type == Effects.AttackEffect)
                {
                    // Puts back whatever prefab was saved in originalAttackEffect; if nothing
                    // was saved, the prefab is left as it is.
                    EffectHandler.Prefabs[i].prefab = originalAttackEffect;
                    // Clearing it means a later FinishSkill changes nothing until ShowSkill saves
                    // a prefab again.
                    originalAttackEffect = null;
                    break;
                }
            }

            if (owner.IsPawn())
            {
                Pawn pawn = (Pawn)owner;
                for (int i = 0; i < pawn.Weapons.Count; ++i)
                {
                    pawn.Weapons[i].OnDamage -= OnWeaponImpact;
                }
            }
        }
        /// <summary>
        /// finalDamage is not used, so every damage event plays the Healed effect, whatever the
        /// amount.
        /// </summary>
        void OnWeaponImpact(float finalDamage)
        {
            EffectHandler.AddAnimationEffectAtParent(Effects.Healed);
        }
    }
}
