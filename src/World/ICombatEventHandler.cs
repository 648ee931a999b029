/*
 * Simulation code calls these methods to pass world objects, pawns, structures, weapons, skills
 * and positions outward. Every method returns void, so a handler can only observe; nothing it does
 * comes back through this interface. Several events carry explicit durations, radii or power
 * amounts, so a handler needs no further lookup for them.
 */
using System.Collections.Generic;

namespace Obbenor.Game.World
{
    /// <summary>
    /// Receives the combat events that the presentation shows: attacks, damage, projectiles,
    /// weapon impacts, skills and sounds.
    /// </summary>
    public interface ICombatEventHandler
    {
        /// <summary>
        /// Only the attacker is required. A caller that omits the rest passes a null target, a
        /// reload time of 0 and a null weapon name.
        /// </summary>
        void ShowAttack(WorldObject attacker, WorldObject target = null, float reloadTime = 0, string weaponName = null);
        /// <summary>
        /// This overload names an Effects value in place of the target and weapon details.
        /// </summary>
        void ShowAttack(WorldObject attacker, Effects effect);
        void ShowAttackArea(Weapon weapon, Vec2 origin);
        void ShowDamage(WorldObject damagedObject);
        void ShowDamage(WorldObject damagedObject, Effects effect);
        void ShowTargetingEffect(WorldObject target);
        void ShowBuilderAnimation(Pawn builder, bool targetIsTree);
        void OnProjectileFired(Projectile projectile, string weaponName);
        void OnFlareLaunched(Flare flare, float height);
        /// <summary>
        /// The target defaults to null, so an impact can be reported without any object hit.
        /// </summary>
        void OnWeaponImpact(string weaponName, WorldObject target = null);
        void OnCombatProcessableDestroyed(CombatProcessable combatProcessable);
        /// <summary>
        /// IWorldEventHandler has a method with this name that also takes keepPhysicalObject. A
        /// class implementing both interfaces therefore gets two distinct overloads.
        /// </summary>
        void OnWorldObjectRemoved(WorldObject removedWorldObject);
        void OnBuildingStartAttracting(WorldObject building);
        void OnBuildingEndAttracting(WorldObject building);
        void OnPowerWon(Vec2 position, float amountOfPower);
        void OnAssignedPeopleDead(Structure structure, Pawn occupant);
        void OnStartReleasingZombies(WorldObject cargoTruck, Vec2 releasePosition);
        void OnZombiePickedUp(Pawn zombie);
        /// <summary>
        /// The target is a position rather than a WorldObject.
        /// </summary>
        void OnAttemptToFire(Vec2 target, Weapon weapon);
        void OnCatapultFired(Weapon catapult, List<Pawn> zombies, Projectile projectile);
        void OnPawnStunned(Pawn pawn, float stunTime);
        void OnBloodBombDetonated(Vec2 impactPosition, float areaOfEffectRadius, float durationSeconds);
        void OnBuildingDisabled(Structure structure, float durationSeconds, Weapon weapon);
        void OnChemicalBombDetonated(Vec2 impactPosition, float areaOfEffectRadius, float duration, Weapon weapon);
        void OnRocketDetonated(Vec2 impactPosition, float areaOfEffectRadius);
        void OnGreatZEat(Pawn greatZPawn, Pawn eatenPawn, int oldLevel);
        void OnLoudspeakerActive(Structure building, bool active);
        void OnDetonate(Structure building);
        void OnArmorBroken(Pawn pawn);
        void OnAirborneLanded(Pawn pawn);
        void OnAirborneLaunched(Pawn pawn);
        /// <summary>
        /// Rush and war-truck events identify the truck by its string id, not by an object.
        /// </summary>
        void OnStartRush(string cargoTruckId);
        void OnEndRush(string cargoTruckId);
        void SwitchHammerSound(Pawn pawn, bool switchToCargoHammer);
        void ResetHammerSound(Pawn pawn);
        void OnWarTruckMove(string warTruckId);
        void OnWarTruckArrived(string warTruckId);
        void SetRaging(Pawn pawn, bool isRaging);
        void WallExplosion(Structure structure);
        void OnAttracted(WorldObject attractedObject);
        void OnActiveSkillInPawn(WorldObject attacker, Skill skill);
        void OnFinishSkillInPawn(WorldObject attacker, Skill skill);
        void OnPhatomSpawned(WorldObject summoner, WorldObject phatom);
        void HPReachHalf(WorldObject structure);
    }
}
