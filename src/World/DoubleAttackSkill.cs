/*
 * Swaps the projectile and impact effects of every weapon on a pawn owner for the ones in the
 * skill data while the skill runs, and puts the recorded originals back when it ends. OnSkill
 * stores one backup record per weapon before replacing its prefabs, and OnSkillFinished walks that
 * list to restore them. Owners that are not pawns are left untouched. Damage is scaled by the
 * skill data's BonusDamage instead of the base class's value of 1.
 */
using Obbenor.Game.Data;
using Obbenor.Game.World;
using System.Collections.Generic;

namespace Obbenor.Game.World
{
  public class DoubleAttackSkill : Skill
  {
    /// <summary>
    /// Pairs a weapon with the projectile and impact prefabs it had before the skill replaced them.
    /// </summary>
    private class BackUpWeaponInfo
    {
      public Weapon BackupWeapon;

      public Obbenor.Game.Assets.AssetLink OriginalProjectilePrefab;

      public Obbenor.Game.Assets.AssetLink OriginalProjectileImpactPrefab;
    }

    /// <summary>
    /// Filled by OnSkill and read by OnSkillFinished; entries are appended on each activation, and
    /// nothing here empties the list.
    /// </summary>
    private List<DoubleAttackSkill.BackUpWeaponInfo> backUpList;

    public DoubleAttackSkill(WorldEngine worldEngine, WorldObject owner, SkillData skillData) : base(worldEngine, owner, skillData)
    {
      this.backUpList = new List<DoubleAttackSkill.BackUpWeaponInfo>();
    }

    public override float GetBonusDamage()
    {
      return this.data.BonusDamage;
    }

    protected override void OnSkill()
    {
      bool isPawn = this.owner.IsPawn();
      if (isPawn)
      {
        Pawn pawn = (Pawn)this.owner;
        for (int i = 0; i < pawn.Weapons.Count; i++)
        {
          Weapon weapon = pawn.Weapons[i];
          DoubleAttackSkill.BackUpWeaponInfo backUpWeaponInfo = new DoubleAttackSkill.BackUpWeaponInfo();
          backUpWeaponInfo.BackupWeapon = weapon;
          backUpWeaponInfo.OriginalProjectilePrefab = weapon.ProjectilePrefab;
          backUpWeaponInfo.OriginalProjectileImpactPrefab = weapon.ImpactEffectPrefab;
          // The backup above must be taken before this call, because afterwards the weapon reports
          // the skill's prefabs.
          weapon.SetEffectPrefab(this.data.ProjectilePrefab, this.data.ProjectileImpactPrefab);
          this.backUpList.Add(backUpWeaponInfo);
        }
      }
    }

    protected override void OnSkillFinished()
    {
      bool isPawn = this.owner.IsPawn();
      if (isPawn)
      {
        Pawn pawn = (Pawn)this.owner;
        bool hasPawn = pawn != null;
        if (hasPawn)
        {
          for (int i = 0; i < this.backUpList.Count; i++)
          {
            DoubleAttackSkill.BackUpWeaponInfo backUpWeaponInfo = this.backUpList[i];
            Weapon backupWeapon = backUpWeaponInfo.BackupWeapon;
            backupWeapon.SetEffectPrefab(backUpWeaponInfo.OriginalProjectilePrefab, backUpWeaponInfo.OriginalProjectileImpactPrefab);
          }
        }
      }
    }
  }
}
