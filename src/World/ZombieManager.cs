/*
 * Manages a mission's zombie population and the cargo trucks that players order. The constructor
 * reads per-type start and maximum counts from mission data, and DoInitialSpawning creates each
 * type's starting zombies. Update then ticks every cargo truck and runs a respawn timer that adds
 * one zombie at a time until the population cap is reached. Zombies appear beyond the map's
 * negative x or y edge and walk to a random point outside town; they are recorded per type when
 * the spawn manager's callback runs. ExecuteSpawnZombieTruck validates a truck order, picks nearby
 * walls and spawns the truck off map.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.AI;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;

namespace Obbenor.Game.World
{
    public class ZombieManager
    {
        /// <summary>
        /// Passenger ids: truck "T1" with two passengers yields "T1_passenger0" and
        /// "T1_passenger1".
        /// </summary>
        private const string PassengerZombieIdFormat = "{0}_passenger{1}";

        private const float DefaultInitialSpawnTime = 10f;
        /// <summary>
        /// Fallback used when the mission's respawn interval is exactly zero.
        /// </summary>
        private const float DefaultRespawnTime = 10f;
        private const float SpawnIntoNatureDistanceAverage = 3f;  // How far into nature zombies should spawn.
        private const float SpawnIntoNatureDistanceVariation = 2f;  // Max random distance added to nature spawn distance.
        /// <summary>
        /// Fixed off-map distance for trucks, unlike the randomized distance used for zombies.
        /// </summary>
        public const float ZombieTruckOffMapDist = 5f;

        /// <summary>
        /// Margin that an ordered truck position must keep past the building area's minimum corner.
        /// </summary>
        private const float SafetyDistance = .5f;
        private const float MinSpawnDistFromTown = 3f;  // Closest zombies may actually spawn to a structure.

        /// <summary>
        /// Number of consecutive wall pieces a truck is assigned to destroy; also the default n for
        /// GetNearestNWall.
        /// </summary>
        public const int WallsBrokenByTrucks = 3;

        // Base names for the types of zombies.
        public const string BitersBaseName = "BitersLv1";
        public const string BonyBaseName = "BonniesZombieLv1";
        public const string ExploderBaseName = "ExploderZombieLv1";
        public const string GiantBaseName = "GiantZombieLv1";
        public const string ScavengerBaseName = "ScavengerZombieLv1";
        public const string AirborneBaseName = "ShootZombieLv1";
        public const string SpitterBaseName = "SpitterZombieLv1";
        public const string CrawlerBaseName = "StalkerZombieLv1";

        private WorldEngine worldEngine;
        List<string> zombieNames;
        Dictionary<string, ZombieCount> zombieCounts;
        /// <summary>
        /// Keyed by zombie type. Each list holds that type's spawned pawns and is pruned of dead
        /// ones in UpdateZombieSpawning.
        /// </summary>
        Dictionary<string, List<Pawn>> existingZombies;  // Keep track of spawned zombies.
        List<CargoTruck> cargoTrucks;
        float timePerRespawn;
        /// <summary>
        /// Counts down only while the living population is below totalZombiesToExist.
        /// </summary>
        float timeUntilNextRespawn;
        /// <summary>
        /// Sum of every type's MaxCount; this is the population cap for respawning.
        /// </summary>
        int totalZombiesToExist;
        /// <summary>
        /// In home-site mode, zombies and trucks spawn on the Defense team instead of Attack.
        /// </summary>
        bool homeSiteMode;

        public ZombieManager(WorldEngine worldEngine, ObjectiveData missionData, bool homeSiteMode = false)
        {
            this.worldEngine = worldEngine;
            this.homeSiteMode = homeSiteMode;
            zombieCounts = new Dictionary<string, ZombieCount>();
            existingZombies = new Dictionary<string, List<Pawn>>();
            cargoTrucks = new List<CargoTruck>();
            totalZombiesToExist = 0;
            // A ZombieType listed twice makes Dictionary.Add throw, so each type must appear only
            // once in the mission data.
            for (int i = 0; i < missionData.ZombieCounts.Count; i++)
            {
                string type = missionData.ZombieCounts[i].ZombieType;
                zombieCounts.Add(type, missionData.ZombieCounts[i]);
                existingZombies.Add(type, new List<Pawn>());
                totalZombiesToExist += missionData.ZombieCounts[i].MaxCount;
            }
            // Fixed snapshot of the type names, used for ordered iteration and for random picks by
            // index.
            zombieNames = new List<string>(zombieCounts.Keys);
            timePerRespawn = missionData.TimePerRespawn;
            // Only exactly zero is replaced; a negative interval is kept as given.
            if (missionData.TimePerRespawn == 0)
            {
                logger.LogWarning("Time per respawn is set to 0. Using default time instead: " + DefaultRespawnTime);
                timePerRespawn = DefaultRespawnTime;
            }
            // The first respawn can happen no sooner than one full interval after construction.
            timeUntilNextRespawn = timePerRespawn;
        }

        private Context context
        {
            get
            {
                return worldEngine.Context;
            }
        }

        private IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>(true);
            }
        }

        private ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<ILoggerHandler>(true);
            }
        }

        private ApoRandom rand
        {
            get
            {
                return context.GetInstance<ApoRandom>(true);
            }
        }

        public void DoInitialSpawning()
        {
            // Each type gets StartCount zombies; existingZombies grows only as the spawn callbacks
            // run.
            for (int i = 0; i < zombieNames.Count; i++)
            {
                for (int j = 0; j < zombieCounts[zombieNames[i]].StartCount; j++)
                {
                    SpawnZombie(zombieNames[i]);
                }
            }
        }

        /// <summary>
        /// Trucks are ticked before respawning is evaluated.
        /// </summary>
        public void Update(float deltaSeconds)
        {
            if (cargoTrucks != null)
            {
                foreach (CargoTruck cargoTruck in cargoTrucks)
                {
                    cargoTruck.Update(deltaSeconds);
                }
            }
            UpdateZombieSpawning(deltaSeconds);
        }

        private void UpdateZombieSpawning(float deltaSeconds)
        {
            // Remove dead zombies from the list of existing zombies.
            int livingZombies = 0;
            for (int i = 0; i < zombieNames.Count; i++)
            {
                List<Pawn> currentZombies = existingZombies[zombieNames[i]];
                for (int j = 0; j < currentZombies.Count; j++)
                {
                    if (!currentZombies[j].IsAlive())
                    {
                        // Decrementing j after RemoveAt rechecks the index that the next pawn
                        // shifts into, so consecutive dead pawns are all removed.
                        currentZombies.RemoveAt(j--);
                    }
                }
                livingZombies += currentZombies.Count;
            }

            // Spawn additional zombies if some have died and if it is time to respawn.
            if (livingZombies < totalZombiesToExist)
            {
                // The timer is decremented only here, so it does not run while the population is
                // at its cap.
                timeUntilNextRespawn -= deltaSeconds;
                if (timeUntilNextRespawn <= 0)
                {
                    // The timer resets before a type is chosen. A cycle in which every pick lands
                    // on a full type spawns nothing and then waits a whole interval again.
                    timeUntilNextRespawn = timePerRespawn;
                    // Types are picked at random, not scanned in order. With type A (max 2, 2
                    // alive) and type B (max 3, 1 alive), each pick of A is rejected and the first
                    // pick of B spawns one B. At most one zombie spawns per interval.
                    int attemptsToFindZombieTypeToRespawn = 100;
                    for (int i = 0; i < attemptsToFindZombieTypeToRespawn; i++)
                    {
                        int pick = rand.Next(zombieNames.Count);
                        string name = zombieNames[pick];
                        int currentCount = existingZombies[name].Count;
                        int maxCount = zombieCounts[name].MaxCount;
                        if (currentCount < maxCount)
                        {
                            SpawnZombie(name);
                            break;
                        }
                    }
                }
            }
        }
        
        private void SpawnZombie(string zombieName)
        {
            // The walk-on destination is a random point at least MinSpawnDistFromTown from town;
            // the spawn point keeps one of its coordinates.
            Vec2 walkOnDestination = worldEngine.GetRandomPositionOutsideTown(MinSpawnDistFromTown);
            Vec2 spawnPos = walkOnDestination;
            // Average of 3 plus or minus up to 2: if NextFloat returns a value in [0, 1), the
            // distance lies between 1 and 5.
            float distIntoNature = SpawnIntoNatureDistanceAverage +
                SpawnIntoNatureDistanceVariation * ((rand.NextFloat() - .5f) * 2);
            // A point whose x is smaller than its y enters from beyond the negative-x edge, taken
            // as -SizeX / 2; any other point enters from beyond the negative-y edge. For example,
            // destination (-8, 4) with SizeX 40 and distance 3 gives spawn point (-23, 4).
            if (spawnPos.x < spawnPos.y)
            {
                spawnPos.x = -worldEngine.World.SizeX / 2 - distIntoNature;
            }
            else
            {
                spawnPos.y = -worldEngine.World.SizeY / 2 - distIntoNature;
            }
            worldEngine.SpawnManager.SpawnPawn(zombieName, null, spawnPos, homeSiteMode ? WorldObject.GameTeam.Defense : WorldObject.GameTeam.Attack, 
                spawnedObject =>
                {
                    Pawn zombie = spawnedObject as Pawn;
                    existingZombies[zombieName].Add(zombie);
                    // The zombie walks from its off-map point to the destination, which is also
                    // stored as its spawn point.
                    zombie.PawnController.NavManager.MoveToTarget(walkOnDestination, false, null, true);
                    zombie.PawnController.SpawnPoint = walkOnDestination;
                },
                string.Empty);
        }

        /// <summary>
        /// Returns false without using up a spawn when the position is outside the site, the player
        /// has no spawns left for truckId, or no run of walls is found. A return of true means the
        /// spawn was requested; the pawn is set up later in the callback.
        /// </summary>
        public bool ExecuteSpawnZombieTruck(string truckId, Vec2 actionPosition)
        {
            //Action position must be inside the wall
            if (actionPosition.x < worldEngine.GetBuildingMinPoint().x + SafetyDistance ||
                actionPosition.y < worldEngine.GetBuildingMinPoint().y + SafetyDistance)
            {
                // Reached when either coordinate is less than SafetyDistance past the building
                // area's minimum corner.
                logger.Log("Spawn location must be inside of site walls");
                return false;
            }

            Vec2 wallMinPoint = worldEngine.GetWallMinPoint();
            // In the corner region, both coordinates lie within half the truck's required path
            // width of the wall's minimum corner. There, the coordinate whose wall-minus-position
            // difference is smaller is pushed out to that half-width line, and the other is left
            // unchanged.
            if (actionPosition.x < wallMinPoint.x + RamWallBehaviour.CargoTruckPathCollisionRequiredWidth / 2 &&
                actionPosition.y < wallMinPoint.y + RamWallBehaviour.CargoTruckPathCollisionRequiredWidth / 2)
            {
                //We have a cargo truck wanting to spawn in the corner(below the ramps)
                //It doesn't have enough space to align accurately. Need to put it forward a little bit.
                if (wallMinPoint.x - actionPosition.x < wallMinPoint.y - actionPosition.y)
                {
                    actionPosition.x = wallMinPoint.x + RamWallBehaviour.CargoTruckPathCollisionRequiredWidth / 2;
                }
                else
                {
                    actionPosition.y = wallMinPoint.y + RamWallBehaviour.CargoTruckPathCollisionRequiredWidth / 2;
                }
            }

            CargoTruckUserData truckToSpawn = null;
            // The keys are copied so the lookup can walk a list. A truck qualifies only with a
            // matching Id and a positive spawn count; if several match, the last one wins.
            List<CargoTruckUserData> availableTrucks = new List<CargoTruckUserData>(worldEngine.Objective.SpawnsLeft.Keys);
            for (int i = 0; i < availableTrucks.Count; i++)
            {
                if (availableTrucks[i].Id == truckId && worldEngine.Objective.SpawnsLeft[availableTrucks[i]] > 0)
                {
                    truckToSpawn = availableTrucks[i];
                }
            }

            if(truckToSpawn == null)
            {
                return false;
            }

            //Closest wall.
            List <Structure> walls = GetNearestNWall(actionPosition, WallsBrokenByTrucks);
            // Walls are chosen before the spawn count is decremented, so a failure here costs the
            // player nothing.
            if (walls == null)
            {
                return false;
            }

            //Removing one cargo truck of the player avaiable spawn uses.  
            worldEngine.Objective.DecrementSpawns(truckId);

            //Spawn point.
            Vec2 truckPos = walls[walls.Count / 2].Position;
            // The middle wall sets the approach. On the axis where its offset from the building
            // minimum is smaller, its coordinate is replaced by a point ZombieTruckOffMapDist
            // beyond that map edge, so the truck drives straight in toward it.
            var buildingPos = worldEngine.GetBuildingMinPoint();
            bool xIsSmaller = truckPos.x - buildingPos.x < truckPos.y - buildingPos.y;
            Vec2 spawnPos = truckPos;
            if (xIsSmaller)
            {
                spawnPos.x = -worldEngine.World.SizeX / 2 - ZombieTruckOffMapDist;
            }
            else
            {
                spawnPos.y = -worldEngine.World.SizeY / 2 - ZombieTruckOffMapDist;
            }

            AttackZombieData passengerZombieData = staticData.GetFirstDataComponent<AttackZombieData>(truckToSpawn.PassengerType, false);
            if (passengerZombieData.FromShootTruck)
            {
                truckPos = actionPosition;
            }

            worldEngine.SpawnManager.SpawnPawn(truckToSpawn.TruckName, truckId,
                spawnPos, homeSiteMode ? WorldObject.GameTeam.Defense : WorldObject.GameTeam.Attack, 
                spawnedObject =>
                {
                    Pawn truckZombie = spawnedObject as Pawn;
                    // The truck spawns hidden. Its pawn and controller carry the ordered position,
                    // the walls to destroy and the passenger list.
                    truckZombie.Visible = false;
                    truckZombie.PawnController.InitialActionPosition = actionPosition;
                    truckZombie.PawnController.WallsToDestroy = walls;
                    truckZombie.PawnController.HasBeenInWarTruck = true;
                    truckZombie.IsSpawnedByUser = true;
                    truckZombie.Passengers = new List<ObjectSpec>();
                    for (int i = 0; i < truckToSpawn.PassengerCount; i++)
                    {
                        truckZombie.Passengers.Add(new ObjectSpec(truckToSpawn.PassengerType, string.Format(PassengerZombieIdFormat, truckId, i)));
                    }
                    // Registering the CargoTruck lets Update tick it and lets the skill queries
                    // find it by id.
                    cargoTrucks.Add(new CargoTruck(worldEngine, truckZombie, truckToSpawn.PassengerType));
                }, 
                string.Empty);

            return true;
        }

        /// <summary>
        /// Finds n consecutive wall pieces along one side of the site whose middle piece is nearest
        /// positionToCheck, or returns null when no side has n pieces.
        /// </summary>
        private List <Structure> GetNearestNWall(Vec2 positionToCheck, int n = ZombieManager.WallsBrokenByTrucks)
        {
            List<Structure> verticalCollectedWalls = new List<Structure>();
            List<Structure> horizonaltalCollectedWalls = new List<Structure>();

            //Get all surviving walls on the map.
            IEnumerator<Structure> structures = GetLivingAndDeadStructures();
            while (structures.MoveNext())
            {
                Structure wall = structures.Current;
                List<Structure> wallsToAdd = new List<Structure>(n);
                if (wall.IsWall())
                {
                    wallsToAdd.Add(wall);
                }
                else if (wall.HasTag(StructureTag.QuarantineStation))
                {
                    // A quarantine station stands in for wall pieces: it is split into one-cell
                    // dummy walls along the side it sits on. The side is the axis with the smaller
                    // offset from the building minimum.
                    Vec2 buildingCornerToWall = wall.Position - worldEngine.GetBuildingMinPoint();
                    bool xIsSmaller = buildingCornerToWall.x < buildingCornerToWall.y;

                    //try to make these walls count as walls.
                    int wallLengthInStationWall = xIsSmaller ? wall.GridSizeY : wall.GridSizeX;
                    int centralWallsNeededCount = n - 2;
                    //Some gates(the quarantine station) have walls wider than 3.  May not always be symetric!!!
                    int startIndexInStationWall = Math.Max(0, (wallLengthInStationWall - centralWallsNeededCount) / 2);
                    for (int i = 0; i < wallLengthInStationWall; i++)
                    {
                        // Cell centers start half a cell in from the station's edge: position x 10
                        // with GridSizeX 4 gives 8.5, 9.5, 10.5 and 11.5 along x.
                        Vec2 pointAlongQuarantineWall;
                        if (xIsSmaller)
                        {
                            pointAlongQuarantineWall.x = wall.Position.x - wall.GridSizeX / 2f + .5f;
                            pointAlongQuarantineWall.y = wall.Position.y - wall.GridSizeY / 2f + .5f + i;
                        }
                        else
                        {
                            pointAlongQuarantineWall.x = wall.Position.x - wall.GridSizeX / 2f + .5f + i;
                            pointAlongQuarantineWall.y = wall.Position.y - wall.GridSizeY / 2f + .5f;
                        }
                        StructureTag[] dummyWallTags = new StructureTag[] { StructureTag.Wall, StructureTag.QuarantineStation };
                        DummyStructure dummyWall = new DummyStructure(worldEngine, pointAlongQuarantineWall, "dummyWall", string.Empty, dummyWallTags);
                        // A living station contributes only its central cells, with health 1; a
                        // destroyed one contributes every cell, with health 0.
                        if (wall.IsAlive())
                        {
                            dummyWall.Health = 1;
                            if (i >= startIndexInStationWall && i <= startIndexInStationWall + centralWallsNeededCount)
                            {
                                wallsToAdd.Add(dummyWall);
                            }
                        }
                        else
                        {
                            dummyWall.Health = 0;
                            wallsToAdd.Add(dummyWall);
                        }
                    }
                }

                //sort the walls between horizontal and vertical.

                for (int i = 0; i < wallsToAdd.Count; i++)
                {
                    Vec2 wallCornerToWall = wallsToAdd[i].Position - worldEngine.GetBuildingMinPoint();
                    // Uses the same side test as for stations: pieces whose x offset from the
                    // building minimum is smaller go to the vertical list, and the rest go to the
                    // horizontal list.
                    bool xIsSmaller = wallCornerToWall.x < wallCornerToWall.y;
                    if (xIsSmaller)
                    {
                        verticalCollectedWalls.Add(wallsToAdd[i]);
                    }
                    else
                    {
                        horizonaltalCollectedWalls.Add(wallsToAdd[i]);
                    }
                }
            }

            //sort each list by their position to make it easier to count off n.
            verticalCollectedWalls.Sort((wallA, wallB) => wallA.Position.y.CompareTo(wallB.Position.y));
            // Sorting each list along its side's run places consecutive entries next to each other
            // along that side.
            horizonaltalCollectedWalls.Sort((wallA, wallB) => wallA.Position.x.CompareTo(wallB.Position.x));

            List<List<Structure>> sortedCollectedWalls = new List<List<Structure>>() { verticalCollectedWalls, horizonaltalCollectedWalls };
            float closestSquaredDistance = float.MaxValue;
            int closestListIndex = 0;
            int closestStartingIndex = 0;
            //Go through each list of walls to find the sum of the positions of the n walls closes to 'origin point'
            for (int j = 0; j < sortedCollectedWalls.Count; j++)
            {
                // A sliding window over each list: window i covers entries i to i + n - 1 and is
                // scored by its middle entry at index i + n / 2, which is i + 1 for n of 3. Strict
                // less-than keeps the first of equally near windows.
                for (int i = 0; i < sortedCollectedWalls[j].Count - (n - 1); i++)
                {
                    if((sortedCollectedWalls[j][i + n / 2].Position - positionToCheck).sqrMagnitude < closestSquaredDistance)
                    {
                        closestStartingIndex = i;
                        closestListIndex = j;
                        closestSquaredDistance = (sortedCollectedWalls[j][i + n / 2].Position - positionToCheck).sqrMagnitude;
                    }
                }
            }
            // No list held n entries, so no window was scored.
            if (closestSquaredDistance == float.MaxValue)
            {
                return null;
            }
            return sortedCollectedWalls[closestListIndex].GetRange(closestStartingIndex, n);

        }

        /// <summary>
        /// True when both positions fall on the same side, using the same x-offset-smaller test
        /// against the building minimum as the wall and spawn code.
        /// </summary>
        private bool isSameSide(Vec2 PositionA, Vec2 PositionB)
        {
            Vec2 buildingMin = worldEngine.GetBuildingMinPoint();
            bool PositionB_XisSmaller = PositionB.x - buildingMin.x < PositionB.y - buildingMin.y;
            bool PositionA_XisSmaller = PositionA.x - buildingMin.x < PositionA.y - buildingMin.y;
            return (PositionB_XisSmaller == PositionA_XisSmaller);
        }

        /// <summary>
        /// Damage per cycle of reload plus preparing time: damage 30, reload 1.5 and preparing 0.5
        /// give 15. When both times are effectively zero, it returns the damage itself instead of
        /// dividing by zero.
        /// </summary>
        public static float GetZombieDps(WeaponData weaponData)
        {
            if (Math.Abs(weaponData.ReloadTime) < float.Epsilon && Math.Abs(weaponData.PreparingTime) < float.Epsilon)
            {
                return weaponData.Damage;
            }
            return weaponData.Damage / (weaponData.ReloadTime + weaponData.PreparingTime);
        }

        /// <summary>
        /// Prevents wartruck surge from getting stuck inside rooms
        /// </summary>
        public List<Pawn> GetOutsideZombies(Vec2 buildingMinPoint, Vec2 outsideBoundaryPoint)
        {
            List<Pawn> zombies = new List<Pawn>();
            for (int i = 0; i < zombieNames.Count; i++)
            {
                List<Pawn> currentZombies = existingZombies[zombieNames[i]];
                for (int j = 0; j < currentZombies.Count; j++)
                {
                    Pawn zombie = currentZombies[j];
                    // && binds tighter than ||, so a zombie counts when its x lies strictly
                    // between outsideBoundaryPoint.x and buildingMinPoint.x, or its y does
                    // likewise. With minimum (-10, -10) and boundary (-25, -25), (-15, 3) counts
                    // and (5, 5) does not.
                    if (zombie.Position.x < buildingMinPoint.x && zombie.Position.x > outsideBoundaryPoint.x ||
                        zombie.Position.y < buildingMinPoint.y && zombie.Position.y > outsideBoundaryPoint.y)
                    {
                        zombies.Add(zombie);
                    }
                }
            }
            return zombies;
        }

        /// <summary>
        /// Lazily yields the world's current structures, then its removed ones, advancing each
        /// enumerator only as the caller does.
        /// </summary>
        private IEnumerator<Structure> GetLivingAndDeadStructures()
        {
            IEnumerator<Structure> structures = worldEngine.World.GetStructures();
            while (structures.MoveNext())
            {
                yield return structures.Current;
            }
            structures = worldEngine.World.GetRemovedStructures();
            while (structures.MoveNext())
            {
                yield return structures.Current;
            }
        }

        /// <summary>
        /// Does nothing when no registered truck has this id.
        /// </summary>
        public void UseSkillOfCargoTruck(string truckId)
        {
            CargoTruck cargoTruck = GetCargoTruck(truckId);
            if (cargoTruck != null)
            {
                cargoTruck.UseSkill();
            }
        }

        /// <summary>
        /// A return of -1 means no truck has this id; the other cooldown and remaining-time getters
        /// use the same value.
        /// </summary>
        public float GetSkillCooldown(string truckId)
        {
            CargoTruck cargoTruck = GetCargoTruck(truckId);
            if (cargoTruck != null)
            {
                return cargoTruck.GetCooldown();
            }
            return -1f;
        }

        public float GetSkillMaxCooldown(string truckId)
        {
            CargoTruck cargoTruck = GetCargoTruck(truckId);
            if (cargoTruck != null)
            {
                return cargoTruck.GetMaxCooldown();
            }
            return -1f;
        }

        /// <summary>
        /// Linear search that returns the first registered truck whose id matches, or null.
        /// </summary>
        private CargoTruck GetCargoTruck(string truckId)
        {
            for (int i = 0; i < cargoTrucks.Count; i++)
            {
                CargoTruck cargoTruck = cargoTrucks[i];
                if (cargoTruck.GetCargoTruckId() == truckId)
                {
                    return cargoTruck;
                }
            }
            return null;
        }

        public float GetSkillRemainingTime(string truckId)
        {
            CargoTruck cargoTruck = GetCargoTruck(truckId);
            if (cargoTruck != null)
            {
                return cargoTruck.GetRemainingTime();
            }

            return -1f;
        }

        public float GetSkillMaxRemainingTime(string truckId)
        {
            CargoTruck cargoTruck = GetCargoTruck(truckId);
            if (cargoTruck != null)
            {
                return cargoTruck.GetMaxRemainingTime();
            }

            return -1f;
        }

        /// <summary>
        /// Returns false both for an unused skill and for an unknown id.
        /// </summary>
        public bool GetIsSkillUsed(string truckId)
        {
            CargoTruck cargoTruck = GetCargoTruck(truckId);
            if (cargoTruck != null)
            {
                return cargoTruck.GetIsSkillUsed();
            }

            return false;
        }
    }
}
