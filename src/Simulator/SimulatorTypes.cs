using System;
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.Simulator
{
	/// <summary>
	/// All three levels write to standard output, and only the prefix tells their severity apart;
	/// nothing goes to standard error.
	/// </summary>
	public class SimulatorLogger : ISingleton, ILoggerHandler
	{
		/// <summary>
		/// The message is passed as the format argument, not as the format itself, so any braces
		/// inside it are printed literally.
		/// </summary>
		private const string LogFormat = "Log: {0}";
		private const string WarnFormat = "Warning: {0}";
		private const string ErrorFormat = "ERROR: {0}";

		public void Log(string message)
		{
			Console.WriteLine(string.Format(LogFormat, message));
		}

		public void LogWarning(string message)
		{
			Console.WriteLine(string.Format(WarnFormat, message));
		}

		public void LogError(string message)
		{
			Console.WriteLine(string.Format(ErrorFormat, message));
		}
	}

	/// <summary>
	/// Returns local time from the system clock, so simulated time advances at real speed and
	/// follows any clock or time-zone change.
	/// </summary>
	public class SimulatorTimeSource : ITimeSource, ISingleton
	{
		public DateTime GetTime()
		{
			return DateTime.Now;
		}
	}

	/// <summary>
	/// Every method is empty, so combat code can call its presentation hooks in the simulator with
	/// no effect and no allocation.
	/// </summary>
	public class StubCombatEventHandler : ICombatEventHandler
	{
		public void ShowAttack(WorldObject attacker, WorldObject target = null, float reloadTime = 0, string weaponName = null) { }
		public void ShowAttack(WorldObject attacker, Effects effect) { }
		public void ShowAttackArea(Weapon weapon, Vec2 origin) { }
		public void ShowDamage(WorldObject damagedObject) { }
		public void ShowDamage(WorldObject damagedObject, Effects effect) { }
		public void ShowTargetingEffect(WorldObject target) { }
		public void ShowBuilderAnimation(Pawn builder, bool targetIsTree) { }
		/// <summary>
		/// Projectile, flare and impact notifications are dropped, and nothing is spawned or
		/// tracked for them.
		/// </summary>
		public void OnProjectileFired(Projectile projectile, string WeaponName) { }
		public void OnFlareLaunched(Flare flare, float height) { }
		public void OnWeaponImpact(string WeaponName, WorldObject WorldObject = null) { }
		public void OnCombatProcessableDestroyed(CombatProcessable combatProcesssable) { }
		public void OnWorldObjectRemoved(WorldObject removedWorldObject) { }
		public void OnBuildingUnlocked(WorldObject building) { }
		public void OnBuildingInvaded(WorldObject building) { }
		public void OnBuildingStartAttracting(WorldObject building) { }
		public void OnBuildingEndAttracting(WorldObject building) { }
		public void OnBuildingAbandoned(WorldObject building) { }
		public void OnPowerWon(Vec2 position, float amountOfPower) { }
		public void OnAssignedPeopleDead(Structure structure, Pawn occupant) { }
		public void OnStartReleasingZombies(WorldObject cargoTruck, Vec2 releasePosition) { }
		public void OnZombiePickedUp(Pawn zombie) { }
		public void OnAttemptToFire(Vec2 target, Weapon weapon) { }
		/// <summary>
		/// Catapult, bomb and rocket callbacks ignore their areas, durations and pawn lists
		/// entirely.
		/// </summary>
		public void OnCatapultFired(Weapon catapult, List<Pawn> zombies, Projectile projectile) { }
		public void OnPawnStunned(Pawn pawn, float stunTime) { }
		public void OnBloodBombDetonated(Vec2 impactPosition, float areaOfEffectRadius, float durationSeconds) { }
		public void OnBuildingDisabled(Structure structure, float durationSeconds, Weapon weapon) { }
		public void OnChemicalBombDetonated(Vec2 impactPosition, float areaOfEffectRadius, float duration, Weapon weapon) { }
		public void OnRocketDetonated(Vec2 impactPosition, float areaOfEffectRadius) { }
		public void OnGreatZEat(Pawn greatZPawn, Pawn eatenPawn, int oldLevel) { }
		public void OnLoudspeakerActive(Structure building, bool active) { }
		public void OnDetonate(Structure building) { }
		public void OnArmorBroken(Pawn pawn) { }
		public void OnAirborneLanded(Pawn pawn) { }
		public void OnAirborneLaunched(Pawn pawn) { }
		public void OnStartRush(string cargoTruckId) { }
		public void OnEndRush(string cargoTruckId) { }
		public void SwitchHammerSound(Pawn pawn, bool switchToCargoHammer) { }
		public void ResetHammerSound(Pawn pawn) { }
		public void OnWarTruckMove(string warTruckId) { }
		public void OnWarTruckArrived(string warTruckId) { }
		public void SetRaging(Pawn pawn, bool isRaging) { }
		public void WallExplosion(Structure structure) { }
		public void OnAttracted(WorldObject attractedObject) { }
		public void OnActiveSkillInPawn(WorldObject attacker, Skill skill) { }
		public void OnFinishSkillInPawn(WorldObject attacker, Skill skill) { }
		public void OnPhatomSpawned(WorldObject summoner, WorldObject phatom) { }
		/// <summary>
		/// Ends the stub; like every other member, it keeps no state between calls.
		/// </summary>
		public void HPReachHalf(WorldObject structure) { }
	}

	/// <summary>
	/// Damage sums and people-management status pushes are discarded, so no tracking data leaves
	/// the simulator.
	/// </summary>
	public class StubTrackingReporter : ITrackingReporter
	{
		public void SumDamageValue(WorldObject unit, float damage) {}
		public void PushForPeopleManagementStatus(UserDataModel userDataModel, string status, Data.RefugeeData refugeeData) { }
	}
	
    /// <summary>
    /// World notifications such as new or removed objects, builder tools, refugees and trucks are
    /// ignored here.
    /// </summary>
    public class StubWorldEventHandler : IWorldEventHandler, ISingleton
    {
        public void OnNewWorldObject(WorldObject newWorldObject) { }
        /// <summary>
        /// keepPhysicalObject has no effect, because this handler creates and destroys nothing.
        /// </summary>
        public void OnWorldObjectRemoved(WorldObject removedWorldObject, bool keepPhysicalObject = false) { }
        public void OnAddStructureFailed(string invalidObjectName) { }
        /// <summary>
        /// Changing a builder's tool has no visible result in the simulator.
        /// </summary>
        public void SetBuilderTool(Pawn pawn, AI.BuilderBehaviour.ToolType tool) { }
        public void OnRefugeeEnterQuarantineStation() { }
        public void OnAcceptRefugee(string stationId) { }
        public void OnIcecreamTruckArrivedAtPoint(string truckId, bool enterSiteAction, bool goingToInsideExit) { }
        public void OnStartWaiting(Pawn pawn) { }
        public void OnAbandon(Structure structure, Pawn occupant) { }
    }
}
