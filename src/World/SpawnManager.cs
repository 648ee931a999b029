/*
 * Queues requests to spawn pawns and structures or to remove pawns, and applies them all in one
 * batch when UpdateSpawning runs. SpawnPawn and SpawnStructure only enqueue a SpawnEvent. At
 * update time each event gets per-owner attributes built from the owner's saved data, such as
 * recovered health, bonuses, assignees, residents, refugees, stored currency, construction state
 * and cargo truck bonuses. The object is then constructed, added to the world and registered under
 * its id. UI and OnSpawn notifications go out only after the whole spawn queue is drained, and
 * queued despawns are removed after that.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Fabric.Crashlytics;

namespace Obbenor.Game.World
{
    /// <summary>
    /// Owns the two pending queues. Nothing is spawned or removed until UpdateSpawning is called,
    /// so callers see the new object only through the callback, OnSpawn or the world event handler.
    /// </summary>
    public class SpawnManager
    {
        private WorldEngine worldEngine;

        /// <summary>
        /// Pending pawn and structure spawns, handled in FIFO order. Events enqueued by a callback
        /// during UpdateSpawning are handled in the same pass, because the loop re-checks Count.
        /// </summary>
        private Queue<SpawnEvent> spawnEvents;
        /// <summary>
        /// Pawns waiting for removal, drained after all spawns in the same update.
        /// </summary>
        private Queue<Pawn> pawnsToDespawn;

        /// <summary>
        /// Public delegate field invoked once per object reported to the UI, right after
        /// IWorldEventHandler.OnNewWorldObject for that object.
        /// </summary>
        public Action<WorldObject> OnSpawn;

        /// <summary>
        /// Each of these properties resolves its service from the engine's context on every access
        /// instead of caching it, so it follows whatever the context holds at call time.
        /// </summary>
        private Context context => worldEngine.Context;
        private ILoggerHandler logger => context.GetInstance<ILoggerHandler>();
        private IStaticDataModel staticData => context.GetInstance<IStaticDataModel>();
        private CombatModel combatModel => context.GetInstance<CombatModel>();
        private AssignmentManager assignmentManager => context.GetInstance<AssignmentManager>();
        private AssignmentBonusManager bonusManager => context.GetInstance<AssignmentBonusManager>();
        private CurrencyManager currencyManager => context.GetInstance<CurrencyManager>();
        private UserRefugeeManager refugeeManager => context.GetInstance<UserRefugeeManager>();
        private BuffEffectManager buffEffectManager => context.GetInstance<BuffEffectManager>();
        private TimerManager timerManager => context.GetInstance<TimerManager>();
        private UserSiteManager userSiteManager => context.GetInstance<UserSiteManager>();
        private MissionManager missionManager => context.GetInstance<MissionManager>();
        private CargoTruckManager cargoTruckManager => context.GetInstance<CargoTruckManager>();
        private LockManager lockManager => context.GetInstance<LockManager>();

        public SpawnManager(WorldEngine worldEngine)
        {
            this.worldEngine = worldEngine;
            spawnEvents = new Queue<SpawnEvent>();
            pawnsToDespawn = new Queue<Pawn>();
        }

        /// <summary>
        /// Only enqueues the request. Name, id, position, team, spawner id and callback are stored
        /// on the event and used when UpdateSpawning processes it.
        /// </summary>
        public void SpawnPawn(string pawnName, string id, Vec2 position, WorldObject.GameTeam team, SpawnedCallback callback = null, string spawnerId = "")
        {
            if (String.IsNullOrEmpty(pawnName))
            {
                // The exception is thrown and caught at once to get a populated StackTrace for the
                // Crashlytics report, which also records whether the engine is in combat mode and
                // whether the combat is a replay. Execution then continues, and the event is still
                // enqueued with the empty name.
                try
                {
                    throw new ArgumentException();
                }
                catch (ArgumentException e)
                {
                    Crashlytics.RecordCustomException("Spawn with null pawn data", "Combat: " + (worldEngine.Mode == WorldEngine.SimMode.Combat).ToString() + " Replay: " + combatModel.IsReplay.ToString(), e.StackTrace);
                }
            }

            spawnEvents.Enqueue(new SpawnEvent { Type = SpawnEvent.SpawnType.Pawn, Name = pawnName, Id = id, SpawnerId = spawnerId, Position = position, Team = team, Callback = callback } );
        }

        /// <summary>
        /// Deferred like spawning: the pawn stays in the world until the next UpdateSpawning call.
        /// Duplicate entries are not filtered.
        /// </summary>
        public void DespawnPawn(Pawn pawnToDespawn)
        {
            pawnsToDespawn.Enqueue(pawnToDespawn);
        }

        public void SpawnStructure(string structureName, string id, Vec2 position, SpawnedCallback callback = null, bool createPhysicalObject = true)
        {
            // If a structure is already registered with this id, unregister it here, the game will crash if it receives two structures with the same id.
            worldEngine.DeregisterNamedWorldObject(id);
            // Deregistration happens now, at enqueue time, but the new object is registered under
            // the same id only when UpdateSpawning processes the event. Team is not set here, so
            // the structure is built with the enum's default value.
            spawnEvents.Enqueue(new SpawnEvent { Type = SpawnEvent.SpawnType.Structure, Name = structureName, Position = position, Id = id, Callback = callback, CreatePhysicalObject = createPhysicalObject } );
        }

        /// <summary>
        /// Builds the per-owner modifiers for one event, or returns null. The owner is the
        /// attacker's data for Attack-team events and the site user's data otherwise. Structures
        /// always get attributes. Pawns get them only when they are refugees or linked to a cargo
        /// truck, so other pawns are constructed with null attributes.
        /// </summary>
        private UserSpawnAttributes GenerateUserAttributesForSpawnEvent(SpawnEvent spawnEvent)
        {
            // Captured before branching, and used later to skip the plunder reduction when no
            // attacker data is loaded.
            bool attackerDataIsNull = (combatModel.AttackerData == null);
            UserDataModel userData;
            if (spawnEvent.Team == WorldObject.GameTeam.Attack)
            {
                userData = combatModel.AttackerData;
            }
            else
            {
                userData = worldEngine.SiteUserData;
            }
            
            UserSpawnAttributes attributes = null;
            // Created on every call, but attached to the result only at the end and only when
            // attributes is non-null.
            WeaponSpawnAttributes weaponAttributes = new WeaponSpawnAttributes();

            if (spawnEvent.Type == SpawnEvent.SpawnType.Structure)
            {
                attributes = new UserSpawnAttributes();

                // Set starting health of structures from previous combat
                if (userData.RecoveryData != null)
                {
                    // Recovered health from a previous combat applies only in Home and Visit
                    // modes.
                    if (worldEngine.Mode == WorldEngine.SimMode.Home || worldEngine.Mode == WorldEngine.SimMode.Visit)
                    {
                        var structures = userData.RecoveryData.StructureData;
                        for (int i = 0; i < structures.Count; i++)
                        {
                            if (structures[i].StructureId == spawnEvent.Id)
                            {
                                attributes.StartingHP = structures[i].RemainingHealth;
                                // Removing the matched entry consumes it from the user's recovery
                                // data. A later spawn with the same id therefore starts without
                                // the recovered value.
                                structures.RemoveAt(i);
                                break;
                            }
                        }

                        // Walls are matched by position instead of id and are not removed. If both
                        // a structure entry and a wall entry match, the wall's health is kept,
                        // because it is assigned last.
                        var walls = userData.RecoveryData.WallData;
                        for (int i = 0; i < walls.Count; i++)
                        {
                            if (walls[i].WallPosition.ToVec2().IsPracticallyEqual(spawnEvent.Position))
                            {
                                attributes.StartingHP = walls[i].RemainingHealth;
                                break;
                            }
                        }
                    }
                }

                // Get buffs info
                attributes.HpBonusPct = bonusManager.GetBuildingHpBonusPct(userData, spawnEvent.Id);
                weaponAttributes.DamageMultiplier = bonusManager.GetDefensiveBuildingDamageMultiplier(userData, spawnEvent.Id);
                weaponAttributes.MaxRangeDelta = bonusManager.GetMaxRangeIncrease(userData, spawnEvent.Id);
                weaponAttributes.MaxTargetsDelta = bonusManager.GetMaxTargetsIncrease(userData, spawnEvent.Id);
                weaponAttributes.BuffSpeedPctDelta = bonusManager.GetCrossbowSlowPct(userData, spawnEvent.Id);
                weaponAttributes.SplashAreaDelta = bonusManager.GetSplashAreaIncrease(userData, spawnEvent.Id);
                weaponAttributes.TriggerRadiusDelta = bonusManager.GetTriggerRadiusIncrease(userData, spawnEvent.Id);

                // Get assignment info
                AssignmentUserData assignment = assignmentManager.GetAssignmentForObjectId(userData, spawnEvent.Id);
                // Assigned people whose pawn entity name resolves to null or empty are skipped.
                if (assignment != null)
                {
                    for (int i = 0; i < assignment.AssignedPeople.Count; i++)
                    {
                        var name = refugeeManager.GetRefugeePawnEntityName(assignment.AssignedPeople[i], true);
                        if (!String.IsNullOrEmpty(name))
                        {
                            attributes.Assignees.Add(new ObjectSpec(name, assignment.AssignedPeople[i]));
                        }
                    }

                }

                // Get passenger info
                AccommodationData accommodation = refugeeManager.GetAccommodationForStructure(userData, spawnEvent.Id);
                if (accommodation != null)
                {
                    for (int i = 0; i < accommodation.Occupants.Count; i++)
                    {
                        // Occupants currently progressing a mission are not listed as passengers
                        // or residents.
                        if (!missionManager.IsPersonProgressingMission(userData, accommodation.Occupants[i]))
                        {
                            var name = refugeeManager.GetRefugeePawnEntityName(accommodation.Occupants[i], true);
                            if (!String.IsNullOrEmpty(name)) 
                            {
                                attributes.PassengersOrResidents.Add(new ObjectSpec(name, accommodation.Occupants[i]));
                            }
                        }
                    }
                }

                // Get refugee info
                for (int i = 0; i < userData.RefugeeArrivals.Count; i++)
                {
                    // Only the first arrival whose station id matches this structure is used; the
                    // break below ends the scan.
                    if (userData.RefugeeArrivals[i].StationId == spawnEvent.Id)
                    {
                        RefugeeArrivalData arrival = userData.RefugeeArrivals[i];
                        // In Home mode every living inhabitant with a resolvable name is listed.
                        // In other modes only those with no world object already registered under
                        // their id are listed, so a person already in the world is not added
                        // twice.
                        for (int j = 0; j < arrival.CurrentInhabitants.Count; j++)
                        {
                            // For home mode, add as refugee
                            if (worldEngine.Mode == WorldEngine.SimMode.Home ||
                                worldEngine.GetWorldObjectFromId(arrival.CurrentInhabitants[j])==null)
                            {
                                var name = refugeeManager.GetRefugeePawnEntityName(arrival.CurrentInhabitants[j], true);
                                if (!String.IsNullOrEmpty(name))
                                {
                                    attributes.Refugees.Add(new ObjectSpec(name, arrival.CurrentInhabitants[j]));
                                }
                            }

                        }
                        // Dead inhabitants use the existence check in every mode, Home included.
                        for (int j = 0; j < arrival.DeadInhabitants.Count; j++)
                        {
                            if (worldEngine.GetWorldObjectFromId(arrival.DeadInhabitants[j]) == null)
                            {
                                var name = refugeeManager.GetRefugeePawnEntityName(arrival.DeadInhabitants[j], true);
                                if (!String.IsNullOrEmpty(name))
                                    attributes.Refugees.Add(new ObjectSpec(name, arrival.DeadInhabitants[j]));
                            }
                        }
                        break;
                    }
                }

                // Get Resource info
                ResourceGenerationData resourceGenerationData = staticData.GetFirstDataComponent<ResourceGenerationData>(spawnEvent.Name, false);
                // A null result from the data lookup marks the structure as a non-resource
                // building, which selects the stored-currency branches below.
                var isResourceBuilding = (resourceGenerationData != null);
                var currencyList = new List<CurrencyAmount>();

                // Do not show resource icons when upgrading the initial storage building
                if (!userSiteManager.IsInitialBuild(userData, spawnEvent.Id))
                {
                    if (combatModel.IsPvp())
                    {
                        if (isResourceBuilding)
                        {
                            currencyList.Add(currencyManager.GetCollectableCurrency(userData, spawnEvent.Id, combatModel.StartTime));
                        }
                        else if (!isResourceBuilding)
                        {
                            currencyList = currencyManager.GetCurrencyStoredInBuilding(userData, spawnEvent.Id);
                        }

                        // The reduction is skipped when the list is null or empty, or when no
                        // attacker data exists; in that last case the full amounts are kept.
                        if ((currencyList != null) && (currencyList.Count != 0) && !attackerDataIsNull)
                        {
                            var totalProtectionRate = buffEffectManager.GetTotalProtectionRate(userData, spawnEvent.Id, spawnEvent.Name);
                            // Worked example: a total protection rate of 0.25 gives a plunder rate
                            // of 0.75, so 1000 stored becomes Math.Round(750.0) = 750. Math.Round
                            // rounds halves to even, so 2.5 becomes 2. The amounts are overwritten
                            // in place in the list returned by the currency manager.
                            var plunderRate = 1f - totalProtectionRate;

                            for (int i = 0; i < currencyList.Count; i++)
                            {
                                var plunderedAmount = plunderRate * currencyList[i].Amount;
                                currencyList[i].Amount = (int)Math.Round(plunderedAmount);
                            }
                        }
                    }
                    else
                    {
                        // Outside PvP the amounts come from the PvE stage lookups and are not
                        // reduced by protection.
                        var stageName = combatModel.PveStageName;
                        if (isResourceBuilding)
                        {
                            currencyList = currencyManager.GetCurrencyGenerateBuildingOfPve(userData, stageName, spawnEvent.Id);
                        }
                        else
                        {
                            currencyList = currencyManager.GetCurrencyStorageBuildingOfPve(userData, combatModel.AttackerData, stageName, spawnEvent.Id);
                        }
                    }

                    // Can be null if the currency manager returned null. When the initial-build
                    // check is true, ResourceContent is never assigned.
                    attributes.ResourceContent = currencyList;
                }

                // Get upgrade info
                if (timerManager.IsBuildingUpgrading(userData, spawnEvent.Id))
                {
                    // A building with a running upgrade timer is flagged as under construction.
                    attributes.UnderConstruction = true;
                }
            }
            else
            { // Pawn spawning
                // Defense pawns count as refugees if their id appears among any arrival's living
                // or dead inhabitants, or, in Home and Visit modes, in the user's refugee list.
                // Each match replaces attributes with a fresh instance that carries only
                // IsRefugee.
                if (spawnEvent.Team == WorldObject.GameTeam.Defense)
                {
                    for (int i = 0; i < userData.RefugeeArrivals.Count; i++)
                    {
                        if (userData.RefugeeArrivals[i].CurrentInhabitants.Contains(spawnEvent.Id)||
                            userData.RefugeeArrivals[i].DeadInhabitants.Contains(spawnEvent.Id))
                        {
                            attributes = new UserSpawnAttributes();
                            attributes.IsRefugee = true;
                        }
                    }
                    if (worldEngine.Mode == WorldEngine.SimMode.Home || worldEngine.Mode == WorldEngine.SimMode.Visit)
                    {
                        if (userData.Refugees.Contains(spawnEvent.Id))
                        {
                            attributes = new UserSpawnAttributes();
                            attributes.IsRefugee = true;
                        }
                    }
                }
                else if (spawnEvent.Team == WorldObject.GameTeam.Attack)
                {
                    // First check: the spawned pawn's own id matches a cargo truck. Its damage
                    // multiplier adds the wall damage increase relative to the default weapon's
                    // base damage. For example, base damage 40 and an increase of 10 give 1 + 10 /
                    // 40 = 1.25.
                    CargoTruckUserData truck = cargoTruckManager.GetTruckFromId(userData, spawnEvent.Id);
                    if (truck != null)
                    {
                        PawnData pawnData = staticData.GetFirstDataComponent<PawnData>(spawnEvent.Name, true);
                        WeaponData weaponData = staticData.GetFirstDataComponent<WeaponData>(pawnData.DefaultWeapon, true);
                        attributes = new UserSpawnAttributes();
                        weaponAttributes.DamageMultiplier = 1f + bonusManager.GetCargoTruckWallDamageIncrease(userData, spawnEvent.Id) / weaponData.Damage;
                    }

                    // Second check: the pawn was spawned by a cargo truck. A match replaces
                    // attributes with a new instance, but weaponAttributes is the same object, so
                    // a multiplier set above stays unless a case below overwrites it.
                    truck = cargoTruckManager.GetTruckFromId(userData, spawnEvent.SpawnerId);
                    if (truck != null)
                    {
                        attributes = new UserSpawnAttributes();
                        // The bonus is chosen by the pawn's base entity name, and any other name
                        // gets attributes with no bonus. The exploder bonus goes into a separate
                        // weapon attribute set stored as WeaponOnDeathAttributes, leaving the
                        // regular weapon multiplier untouched.
                        switch (lockManager.GetBaseEntityName(spawnEvent.Name))
                        {
                            case "BitersLv1":
                                attributes.HpBonus = bonusManager.GetBiterHPIncrease(userData, truck.Id);
                                break;
                            case "GiantZombieLv1":
                                attributes.HpBonus = bonusManager.GetGiantHPIncrease(userData, truck.Id);
                                break;
                            case "BonniesZombieLv1":
                                weaponAttributes.DamageMultiplier = 1f + bonusManager.GetBonyDamageIncrease(userData, truck.Id);
                                break;
                            case "StalkerZombieLv1":
                                attributes.MovementSpeedBonusCoef = bonusManager.GetCrawlerSpeedIncrease(userData, truck.Id);
                                break;
                            case "ScavengerZombieLv1":
                                weaponAttributes.ResourceBuildingsDamagePctDelta = bonusManager.GetScavengerResourceDamageIncreasePct(userData, truck.Id);
                                break;
                            case "SpitterZombieLv1":
                                weaponAttributes.DamageMultiplier = 1f + bonusManager.GetSpitterDamageIncrease(userData, truck.Id);
                                break;
                            case "ShootZombieLv1":
                                attributes.ArmorBonus = bonusManager.GetAirborneHelmetHPIncrease(userData, truck.Id);
                                break;
                            case "ExploderZombieLv1":
                                var onDeathAtrributes = new WeaponSpawnAttributes();
                                onDeathAtrributes.DamageMultiplier = 1f + bonusManager.GetExploderDamageIncreaseRatio(userData, truck.Id);
                                attributes.WeaponOnDeathAttributes = onDeathAtrributes;
                                break;
                        }
                    }
                }
            }

            if (attributes != null)
                attributes.WeaponAttributes = weaponAttributes;

            return attributes;
        }

        /// <summary>
        /// Per-frame work: drains the spawn queue, notifies listeners, then drains the despawn
        /// queue. deltaSeconds is not read. Once the engine state is Finished this returns
        /// immediately, and queued events stay in their queues.
        /// </summary>
        public void UpdateSpawning(float deltaSeconds)
        {
            if (worldEngine.GameState == WorldEngine.EngineState.Finished)
            {
                return;
            }

            List<WorldObject> objectsToInformUi = new List<WorldObject>();
            // Objects are constructed and registered here, but UI and OnSpawn notifications wait
            // until every queued event has been processed, including events enqueued by callbacks.
            while (spawnEvents.Count > 0)
            {
                SpawnEvent e = spawnEvents.Dequeue();
                var Position = e.Position;
                var attributes = GenerateUserAttributesForSpawnEvent(e);
                WorldObject spawnedObj = null;

                if (e.Type == SpawnEvent.SpawnType.Pawn)
                {
                    spawnedObj = new Pawn(worldEngine, Position, e.Name, e.Id, e.Team, attributes);
                    // Refugee stats are readjusted before the pawn is added to the world and
                    // before the callback sees it.
                    ReadjustRefugeePawn(e, attributes, (Pawn) spawnedObj);
                    worldEngine.World.AddPawn(spawnedObj as Pawn);
                    objectsToInformUi.Add(spawnedObj);
                    if (e.Callback != null)
                    {
                        e.Callback.Invoke(spawnedObj);
                    }
                }
                else if (e.Type == SpawnEvent.SpawnType.Structure)
                {
                    spawnedObj = new Structure(worldEngine, Position, e.Name, e.Team, e.Id, attributes);
                    // If the world rejects the structure, the callback is skipped and the world
                    // event handler is told of the failure instead.
                    if (worldEngine.World.AddStructure(spawnedObj as Structure)) {
                        // Structures spawned with CreatePhysicalObject false are added to the
                        // world and passed to the callback, but never reported to the UI or
                        // OnSpawn.
                        if (e.CreatePhysicalObject)
                        {
                            objectsToInformUi.Add(spawnedObj);
                        }
                        if (e.Callback != null)
                        {
                            e.Callback.Invoke(spawnedObj);
                        }
                    }
                    else
                    {
                        context.GetInstance<IWorldEventHandler>().OnAddStructureFailed(spawnedObj.Id);
                    }
                }

                // Registration happens for every event with a non-empty id, whatever AddStructure
                // returned. Events with an empty id are never registered.
                if (!String.IsNullOrEmpty(e.Id))
                {
                    worldEngine.RegisterNamedWorldObject(e.Id, spawnedObj);
                }
            }

            for (int i = 0; i < objectsToInformUi.Count; i++)
            {
                context.GetInstance<IWorldEventHandler>().OnNewWorldObject(objectsToInformUi[i]);
                if (OnSpawn != null)
                {
                    OnSpawn(objectsToInformUi[i]);
                }
            }

            while (pawnsToDespawn.Count > 0)
            {
                // Removal order: the pawn leaves any structure it occupies, is removed from the
                // world, listeners are told, and its health is set to zero last.
                Pawn toDespawn = pawnsToDespawn.Dequeue();
                // If this person is on a structure, remove them from the structure.
                if (toDespawn.OccupyingObject != null && toDespawn.OccupyingObject.IsStructure())
                {
                    ((Structure)toDespawn.OccupyingObject).Abandon(toDespawn, false);
                }
                worldEngine.World.RemovePawn(toDespawn);
                context.GetInstance<IWorldEventHandler>().OnWorldObjectRemoved(toDespawn, false);
                // The combat event handler is fetched from the context and notified only when it
                // is non-null.
                if (context.GetInstance<ICombatEventHandler>() != null)
                {
                    context.GetInstance<ICombatEventHandler>().OnWorldObjectRemoved(toDespawn);
                }
                toDespawn.Health = 0;
            }
        }

        /// <summary>
        /// Looks up refugee data by the event id for every spawned pawn. Pawns with no such data
        /// are left unchanged.
        /// </summary>
        void ReadjustRefugeePawn(SpawnEvent spawnEvent, UserSpawnAttributes spawnAtrributes, Pawn pawn)
        {
            RefugeeData refugeeData = refugeeManager.GetRefugeeData(spawnEvent.Id, false);
            if (refugeeData != null)
            {
                pawn.ReadjustPeopleStat(refugeeData, spawnAtrributes);
            }
        }

        /// <summary>
        /// Plain data holder for one queued request. Within this class CreatePhysicalObject is set
        /// only by SpawnStructure, and SpawnerId only by SpawnPawn.
        /// </summary>
        public class SpawnEvent
        {
            public enum SpawnType
            {
                Pawn,
                Structure
            }

            public SpawnType Type { get; set; }
            public WorldObject.GameTeam Team { get; set; }
            public string Name { get; set; }
            public Vec2 Position { get; set; }
            public string Id { get; set; }
            public string SpawnerId { get; set; }
            public bool CreatePhysicalObject { get; set; }
            public SpawnedCallback Callback { get; set; }

        }

        /// <summary>
        /// Receives the newly created object right after it is added to the world, before the UI
        /// notifications for the batch.
        /// </summary>
        public delegate void SpawnedCallback(WorldObject spawnedObject);
    }
}
