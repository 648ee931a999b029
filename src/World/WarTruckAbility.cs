/*
 * Runs one war truck ability built from ability data, each with its own weapon whose OnImpact
 * handler is chosen by the ability type. WarTruck.DoAbility calls CanExecute and then Execute,
 * which spends Power and fires either a normal shot or a catapult load of the truck's passengers.
 * Update advances the weapon, and the impact handlers create flares, release catapulted zombies,
 * disable structures or raise combat events. The cost of each use rises with the number of
 * successful shots so far.
 */
using Obbenor.Game.AI;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using System;
using System.Collections.Generic;

namespace Obbenor.Game.World
{
    public class WarTruckAbility
    {
        /// <summary>
        /// CanExecute checks the catapult's passenger state before the Power check, so an empty
        /// catapult reports NoZombiesInWarTruck even when Power is short.
        /// </summary>
        public enum AbilityExecuteState : int
        {
            OK,
            InsufficientPower,
            NoZombiesInWarTruck
        };

        public enum AbilityType
        {
            FireWeapon,
            LaunchFlare,
            ZombieCatapult,
            BloodBomb,
            ChemicalBomb
        }

        private Context context => worldEngine.Context;
        private WorldEngine worldEngine;
        private ILoggerHandler logger => context.GetInstance<ILoggerHandler>(true);
        private ICombatEventHandler combatEventHandler => context.GetInstance<ICombatEventHandler>(true);
        private ApoRandom rand => context.GetInstance<ApoRandom>(true);

        /// <summary>
        /// Together these set the cost of a use, CostAValue times shots taken plus CostBValue.
        /// </summary>
        public float CostAValue { get; private set; }
        public float CostBValue { get; private set; }
        public float Duration { get; private set; }
        public float AreaOfEffectRadius { get; private set; }
        public float RageSpeedMultiplier { get; private set; }
        public float RageReloadMultiplier { get; private set; }
        public float RageDamageMultiplier { get; private set; }

        private Weapon weapon;
        /// <summary>
        /// Holds zombies in flight, keyed by the exact target position, until the matching impact
        /// releases them.
        /// </summary>
        private Dictionary<Vec2, List<Pawn>> catapultedZombies;
        private AbilityType abilityType;

        /// <summary>
        /// Increases only when Execute succeeds, which raises the next cost.
        /// </summary>
        private int shotsTaken;

        /// <summary>
        /// A weapon is created only when the named weapon data exists. Each listed type binds its
        /// impact handler to that weapon, and any other value leaves OnImpact unassigned here.
        /// </summary>
        public WarTruckAbility(WorldEngine worldEngine, WarTruckAbilityData data)
        {
            this.worldEngine = worldEngine;

            IStaticDataModel staticData = context.GetInstance<IStaticDataModel>(true);

            CostAValue = data.CostAValue;
            CostBValue = data.CostBValue;
            Duration = data.Duration;
            AreaOfEffectRadius = data.AreaOfEffectRadius;
            RageSpeedMultiplier = data.RageSpeedMultiplier;
            RageReloadMultiplier = data.RageReloadMultiplier;
            RageDamageMultiplier = data.RageDamageMultiplier;

            WeaponData weaponData = staticData.GetFirstDataComponent<WeaponData>(data.Weapon);
            if (weaponData != null)
            {
                weapon = new Weapon(worldEngine, weaponData, null);
            }

            abilityType = data.AbilityType;
            switch (data.AbilityType)
            {
                case AbilityType.FireWeapon:
                    weapon.OnImpact = FireWeaponImpacted;
                    break;
                case AbilityType.LaunchFlare:
                    weapon.OnImpact = LaunchFlareAtWeaponImpactPosition;
                    break;
                case AbilityType.ZombieCatapult:
                    weapon.OnImpact = ReleaseZombiesWhereCatapulted;
                    break;
                case AbilityType.BloodBomb:
                    weapon.OnImpact = DisableDefencesAtWeaponImpactPosition;
                    break;
                case AbilityType.ChemicalBomb:
                    weapon.OnImpact = RageZombiesAtWeaponImpactPosition;
                    break;
                default:
                    break;
            }

            catapultedZombies = new Dictionary<Vec2, List<Pawn>>();
        }

        /// <summary>
        /// Example: with CostAValue 10, CostBValue 20 and 2 shots taken, the cost is 40. Power of
        /// 40 gives OK, and 39.9 gives InsufficientPower.
        /// </summary>
        public AbilityExecuteState CanExecute()
        {
            WarTruck warTruck = worldEngine.World.GetWarTruck();

            if (abilityType == AbilityType.ZombieCatapult && warTruck.PassengerZombies.Count == 0)
            {
                return AbilityExecuteState.NoZombiesInWarTruck;
            }
            else if (warTruck.Power >= GetCost())
            {
                return AbilityExecuteState.OK;
            }
            else
            {
                return AbilityExecuteState.InsufficientPower;
            }
        }

        /// <summary>
        /// Routes catapult abilities to the zombie launcher and all other types to a weapon shot. A
        /// rejected target leaves shotsTaken and Power unchanged.
        /// </summary>
        public bool Execute(Vec2 targetLocation)
        {
            bool fired = false;
            if (abilityType != AbilityType.ZombieCatapult)
            {
                fired = FireWeaponAtChosenPosition(targetLocation);
            }
            else
            {
                fired = FireZombiesAtChosenPosition(targetLocation);
            }
            if (fired)
            {
                ++shotsTaken;
                return true;
            }
            return false;
        }

        private delegate void ExecuteAbility();

        /// <summary>
        /// Advances the weapon and its reload each frame; WarTruck.Update calls this for every
        /// ability.
        /// </summary>
        public void Update(float deltaSeconds)
        {
            if (weapon != null)
            {
                weapon.Update(deltaSeconds);
                weapon.UpdateReload(deltaSeconds);
            }
        }
        /// <summary>
        /// Returns the live dictionary itself, so callers see, and can change, the zombies still in
        /// flight.
        /// </summary>
        public Dictionary<Vec2, List<Pawn>> GetCatapultedZombies()
        {
            return catapultedZombies;
        }

        public float GetCost()
        {
            return CostAValue * shotsTaken + CostBValue;
        }

        /// <summary>
        /// Only the lower bounds are checked, with a margin of 2 on each axis. Example: a building
        /// minimum point of (10, 10) requires a target at x ≥ 12 and y ≥ 12.
        /// </summary>
        private bool IsPositionInTown(Vec2 actionPosition)
        {
            return actionPosition.x >= worldEngine.GetBuildingMinPoint().x + 2 &&
                   actionPosition.y >= worldEngine.GetBuildingMinPoint().y + 2;
        }

        /// <summary>
        /// A target is rejected if it lies on a quarantine station square, outside the town, or out
        /// of weapon range. Power is charged only after those checks pass and just before the
        /// attack. Power sufficiency is left to CanExecute.
        /// </summary>
        private bool FireWeaponAtChosenPosition(Vec2 actionPosition)
        {
            WarTruck warTruck = worldEngine.World.GetWarTruck();

            Structure gridSquareStructure = worldEngine.World.NavGrid.GetGridSquareContainingPosition(actionPosition).OccupyingStructure;
            bool isQuarantine = gridSquareStructure != null && Core.StructureTagExtensions.HasTag(gridSquareStructure, Core.StructureTag.QuarantineStation);
            // Do not allow destroying quarantine station from war truck.
            if (!isQuarantine)
            {
                if (IsPositionInTown(actionPosition) && weapon.InRange(warTruck, actionPosition))
                {
                    warTruck.Power -= GetCost();

                    weapon.Attack(warTruck, actionPosition);
                    return true;
                }
            }

            return false;
        }
        private bool FireZombiesAtChosenPosition(Vec2 actionPosition)
        {
            WarTruck warTruck = worldEngine.World.GetWarTruck();

            Structure gridSquareStructure = worldEngine.World.NavGrid.GetGridSquareContainingPosition(actionPosition).OccupyingStructure;
            bool isQuarantine = gridSquareStructure != null && Core.StructureTagExtensions.HasTag(gridSquareStructure, Core.StructureTag.QuarantineStation);
            // Do not allow destroying quarantine station from war truck.
            if (!isQuarantine)
            {
                if (IsPositionInTown(actionPosition) && weapon.InRange(warTruck, actionPosition))
                {
                    // Power is charged before the passengers are taken, and the truck's passenger
                    // list is emptied by the call below.
                    warTruck.Power -= GetCost();
                    List<Pawn> currentZombies = warTruck.GetCurrentPassengersForCatapult();
                    // A second shot at a position whose earlier shot is still in flight joins
                    // that shot's zombies, and the first impact releases them all.
                    if (catapultedZombies.ContainsKey(actionPosition))
                    {
                        catapultedZombies[actionPosition].AddRange(currentZombies);
                    }
                    else
                    {
                        catapultedZombies.Add(actionPosition, currentZombies);
                    }
                    weapon.Attack(warTruck, actionPosition);
                    // The callback is replaced on every shot and reports the zombie list captured
                    // for this shot.
                    weapon.ProjectileFiredCallback = (Projectile projectile) =>
                    {
                        combatEventHandler.OnCatapultFired(weapon, currentZombies, projectile);
                    };
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The flare records whether it landed on a structure. Every pawn then schedules a thought
        /// update so it can react to the new flare.
        /// </summary>
        private void LaunchFlareAtWeaponImpactPosition(Vec2 impactPosition)
        {
            Structure structure = worldEngine.World.NavGrid.GetGridSquareContainingPosition(impactPosition).OccupyingStructure;
            Flare flare = new Flare(worldEngine, impactPosition, Duration, AreaOfEffectRadius, structure != null);
            worldEngine.World.AddCombatProcessable(flare);

            IEnumerator<Pawn> enumerator = worldEngine.World.GetPawns();
            while (enumerator.MoveNext())
            {
                enumerator.Current.PawnController.ScheduleThoughtUpdate();
            }
            combatEventHandler.OnFlareLaunched(flare, weapon.ProjectileFinishingHeight);
        }

        private void ReleaseZombiesWhereCatapulted(Vec2 impactPosition)
        {
            // The impact position must exactly match the key stored when firing. A later shot at
            // the same position finds its zombies already released.
            List<Pawn> zombies;
            if (!catapultedZombies.TryGetValue(impactPosition, out zombies))
            {
                return;
            }
            catapultedZombies.Remove(impactPosition);
            WarTruck warTruck = worldEngine.World.GetWarTruck();
            while (zombies.Count > 0)
            {
                // A point is drawn in the square from -1 to 1. If it falls outside the unit circle
                // it is pulled onto the circle. Example: (0.9, 0.8) has a squared length of 1.45,
                // so it is normalized to length 1 before scaling by the release radius.
                Vec2 randOnCircle = new Vec2(rand.NextFloat() * 2 - 1, rand.NextFloat() * 2 - 1);
                if (randOnCircle.sqrMagnitude > 1)
                {
                    randOnCircle.Normalize();
                }
                randOnCircle = randOnCircle * warTruck.ZombieReleaseRadius;
                Vec2 spawnPosition = impactPosition + randOnCircle;
                Structure structureAtSpawnPosition = worldEngine.World.NavGrid.GetGridSquareContainingPosition(spawnPosition).OccupyingStructure;
                // If the scattered point lands on a structure, the zombie is placed at a position
                // the structure gives from around its edge instead.
                if (structureAtSpawnPosition != null)
                {
                    spawnPosition = structureAtSpawnPosition.GetViablePositionAroundEdge();
                }
                zombies[0].Position = spawnPosition;
                zombies[0].Visible = true;
                zombies[0].OccupyingObject = null;
                zombies[0].PawnController.HasBeenInWarTruck = true;
                zombies[0].PawnController.NavManager.Stop();
                // Each zombie waits a random fraction of ReleasedZombieMaxWaitTime, so released
                // zombies start moving at different times.
                zombies[0].PawnController.AddOneTimeBehaviour(new WaitBehaviour(worldEngine, rand.NextFloat() * warTruck.ReleasedZombieMaxWaitTime));
                // Removing from the front empties the same list object that was stored when the
                // shot was fired.
                zombies.RemoveAt(0);
            }
        }

        /// <summary>
        /// Raises the detonation event first. It then disables every structure whose closest point
        /// lies within the radius, comparing squared distances. Example: radius 3 gives a limit of
        /// 9.
        /// </summary>
        private void DisableDefencesAtWeaponImpactPosition(Vec2 impactPosition)
        {
            combatEventHandler.OnBloodBombDetonated(impactPosition, AreaOfEffectRadius, Duration);
            IEnumerator<Structure> structureEnumerator = worldEngine.World.GetStructures();
            while (structureEnumerator.MoveNext())
            {
                if ((structureEnumerator.Current.GetClosestPointOnObject(impactPosition) - impactPosition).sqrMagnitude
                    <= Math.Pow(AreaOfEffectRadius, 2))
                {
                    structureEnumerator.Current.Disable(Duration, weapon);
                }
            }
        }

        /// <summary>
        /// Creates a BloodBomb bound to this ability, registers it, updates it once with zero
        /// elapsed time, and then raises the chemical bomb event.
        /// </summary>
        private void RageZombiesAtWeaponImpactPosition(Vec2 impactPosition)
        {
            BloodBomb forDisplayOnly = new BloodBomb(worldEngine, impactPosition, this);
            worldEngine.World.AddCombatProcessable(forDisplayOnly);
            forDisplayOnly.Update(0);
            combatEventHandler.OnChemicalBombDetonated(impactPosition, AreaOfEffectRadius, Duration, weapon);
        }

        private void FireWeaponImpacted(Vec2 impactPosition)
        {
            combatEventHandler.OnRocketDetonated(impactPosition, weapon.AreaDamageRadius);
        }

    }
}
