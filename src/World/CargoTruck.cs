/*
 * Tracks a cargo truck's shared passenger skill. UseSkill fires the skill on every living pawn
 * passenger; the active time then counts down, and after it ends the cooldown counts down. Skill
 * data comes from the pawn settings of the passenger type.
 */
using Obbenor.Game.Data;
using Obbenor.Game.Util;

namespace Obbenor.Game.World {
  public class CargoTruck {
    WorldEngine worldEngine;
    Pawn cargoTruck;
    string passengerType;
    SkillData skillData;
    float cooldown;
    bool skillUsed;
    float remainingTime;
    bool cooldownStart;

    public CargoTruck(WorldEngine worldEngine, Pawn cargoTruck, string passengerType) {
      this.worldEngine = worldEngine;
      this.cargoTruck = cargoTruck;
      this.passengerType = passengerType;

      PawnData settings = staticData.GetFirstDataComponent<PawnData>(this.passengerType, false);
      skillData = staticData.GetFirstDataComponent<SkillData>(settings.Skill, false);
      skillUsed = false;
    }

    IOC.Context context => worldEngine.Context;
    IStaticDataModel staticData => context.GetInstance<IStaticDataModel>(true);
    ILoggerHandler logger => context.GetInstance<ILoggerHandler>(true);

    public void Update(float deltaSeconds) {
      if(skillUsed) {
        // Counting continues while remainingTime is zero or more, so the skill ends on the first
        // update after it goes negative. Example: with 0.1 s left and 0.1 s frames, it goes to 0,
        // then -0.1, and then the skill ends.
        if(remainingTime >= 0) {
          remainingTime -= deltaSeconds;
        } else {
          cooldownStart = true;
          skillUsed = false;
        }
      }

      // For instant skills, once the active time has ended, this returns before the cooldown is
      // lowered.
      if(skillData.InstantSkill && cooldownStart) {
        return;
      }

      if(cooldown > 0) {
        // For non-instant skills, the cooldown only drops while no skill is active. A 3 s duration
        // with a 10 s cooldown therefore means about 13 s between uses.
        if(!skillUsed) {
          cooldown -= deltaSeconds;
        }
      }
    }

    public void UseSkill() {
      // The first passenger is read before the loop, and its skill's remaining duration becomes
      // the shared active time, so at least one passenger must exist.
      Pawn firstPassenger = (Pawn)worldEngine.GetWorldObjectFromId(cargoTruck.Passengers[0].Id);
      for(int i = 0; i < cargoTruck.Passengers.Count; i++) {
        WorldObject worldObject = worldEngine.GetWorldObjectFromId(cargoTruck.Passengers[i].Id);
        if(!worldObject.IsPawn() || !worldObject.IsAlive()) {
          continue;
        }

        Pawn passenger = (Pawn)worldObject;
        passenger.UseSkill();
      }

      remainingTime = firstPassenger.Skill.GetRemainDuration();
      cooldown = GetMaxCooldown();
      skillUsed = true;
    }

    public string GetCargoTruckId() {
      // Returns null when the passenger type has no skill data.
      if(skillData == null) {
        return null;
      }

      return cargoTruck.Id;
    }
    public float GetCooldown() {
      return cooldown;
    }

    public float GetMaxCooldown() {
      return skillData.Cooldown;
    }

    public bool GetIsSkillUsed() {
      return skillUsed;
    }

    public float GetRemainingTime() {
      return remainingTime;
    }

    public float GetMaxRemainingTime() {
      return skillData.Duration;
    }
  }
}
