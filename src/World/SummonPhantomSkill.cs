/*
 * Spawns copies of the owner with scaled health and damage when the skill starts, and kills them
 * when it ends. OnSkill first kills any phantoms left from an earlier activation, then requests
 * PhantomCount spawns. Each spawn completes through OnPhatomCreated, which scales the new pawn's
 * health and damage and records it. OnSkillFinished later sets the health of each recorded phantom
 * to 0.
 */
using Obbenor.Game.Data;
using Obbenor.Game.World;
using System.Collections.Generic;

namespace Obbenor.Game.World
{
  public class SummonPhantomSkill : Skill
  {
    /// <summary>
    /// Holds only phantoms whose spawn callback has run.
    /// </summary>
    private List<WorldObject> phantoms;

    private const string PhatomIdFormat = "{0}_{1}";

    public SummonPhantomSkill(WorldEngine worldEngine, WorldObject owner, SkillData skillData) : base(worldEngine, owner, skillData)
    {
      this.phantoms = new List<WorldObject>();
    }

    protected override void OnSkill()
    {
      // With a count of 0 or less, nothing is spawned and phantoms from an earlier activation are
      // kept.
      bool hasPhantomCount = this.data.PhantomCount > 0;
      if (hasPhantomCount)
      {
        bool hasList = this.phantoms != null;
        if (hasList)
        {
          for (int i = 0; i < this.phantoms.Count; i++)
          {
            WorldObject worldObject = this.phantoms[i];
            bool exists = worldObject != null;
            if (exists)
            {
              worldObject.Health = 0f;
            }
          }
          this.phantoms.Clear();
        }
        for (int j = 0; j < this.data.PhantomCount; j++)
        {
          // Each id is the owner id, an underscore and the index, such as "7_0" and "7_1", so the
          // same ids recur on every activation.
          string id = string.Format(PhatomIdFormat, this.owner.Id, j);
          this.CreatePhantom(id);
        }
      }
    }

    protected override void OnSkillFinished()
    {
      bool hasList = this.phantoms != null;
      if (hasList)
      {
        for (int i = 0; i < this.phantoms.Count; i++)
        {
          WorldObject worldObject = this.phantoms[i];
          bool exists = worldObject != null;
          if (exists)
          {
            worldObject.Health = 0f;
          }
        }
        this.phantoms.Clear();
      }
    }

    private void CreatePhantom(string id)
    {
      Vec2 position = this.owner.Position;
      // NextFloat()*2-1 turns a draw of 0.75 into +0.5, scattering each phantom around the owner's
      // position.
      position.x += this.apoRandom.NextFloat() * 2f - 1f;
      position.y += this.apoRandom.NextFloat() * 2f - 1f;
      this.worldEngine.SpawnManager.SpawnPawn(this.owner.Name, id, position, WorldObject.GameTeam.Attack, new SpawnManager.SpawnedCallback(this.OnPhatomCreated), string.Empty);
    }

    private void OnPhatomCreated(WorldObject spawnedObject)
    {
      Pawn pawn = (Pawn)spawnedObject;
      // With a PhantomHpRate of 0.5, a pawn spawned at 200 health and 200 max health ends at 100
      // of 100.
      pawn.Health *= this.data.PhantomHpRate;
      pawn.MaxHealth *= this.data.PhantomHpRate;
      // Multiplies the existing damage multiplier rather than replacing it.
      pawn.BaseDamageMultiplier *= this.data.PhantomDamageRate;
      this.phantoms.Add(spawnedObject);
      bool hasHandler = this.gameEventHandler != null;
      if (hasHandler)
      {
        this.gameEventHandler.OnPhatomSpawned(this.owner, spawnedObject);
      }
    }
  }
}
