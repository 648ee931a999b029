/*
 * Decides how a combat ends by checking the win, lose and finish conditions from ObjectiveData
 * against the live world. Each list passes when any, or all, of its conditions hold. Update counts
 * down the combat timer while the engine runs and the waiting timer while it waits. During combat
 * it can cut the remaining time to the force-end limit once DecrementSpawns reports no spawns
 * left, the last counted truck's pawn has appeared, and no living user-spawned pawn that has been
 * in the war truck remains. It also turns a score into a trophy reward, using percentage
 * multipliers from the TrophySettings data or a built-in default.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;

namespace Obbenor.Game.World
{
    public class Objective
    {
        public enum EndCondition
        {
            NoZombieInside, AbilitiesUnvailable, AllResourceConsumed,
            AllEnemiesKilled, TimeLimitExpired, AllAttackersDead, HalfOfAllEnemiesKilled,
            AllBuildingsDestroyed, HalfOfAllBuildingsDestroyed, CriticalBuildingDestroyed, AllZombiesKilled, NeverSatisfiedCondition,
            AllZombiesKilledAndDetonated
        }

        /// <summary>
        /// Turns a satisfied win condition into display text for GetWinConditionMessage. With no
        /// handler set, that method returns an empty list.
        /// </summary>
        public Func<EndCondition, string> OnGetMessage;
        /// <summary>
        /// Raised when UpdateTimeLimitCondition lowers TimeRemaining to the force-end limit.
        /// </summary>
        public Action OnForceEndCombat;

        private WorldEngine worldEngine;
        /// <summary>
        /// A score equal to this value earns the lose trophy. Any other score selects a multiplier
        /// from the list.
        /// </summary>
        private const int LoseScore = 0;
        private const string TrophySettingsEntityName = "TrophySettings";

        private bool needAllConditionsToWin;
        private List<EndCondition> winConditions;

        private bool needAllConditionsToLose;
        private List<EndCondition> loseConditions;

        private List<EndCondition> finishConditions;

        /// <summary>
        /// Stays false until the first DecrementSpawns call, so AllAttackersDead and the force end
        /// both wait until at least one spawn has been counted.
        /// </summary>
        private bool noSpawnsLeft;
        /// <summary>
        /// Id of the truck most recently counted by DecrementSpawns. An empty value means no truck
        /// pawn is being awaited.
        /// </summary>
        private string lastSpawnedTruck = string.Empty;

        private TimeSpan forceEndTime;
        private List<float> trophyScoreMultipliers;
        /// <summary>
        /// Fallback used when no trophy data exists. Entry i serves score i + 1.
        /// </summary>
        private List<float> defaultTrophyScoreMultipliers = new List<float> { 0.3f, 0.5f, 0.7f, 0.9f, 1f };

        public Objective(WorldEngine worldEngine, ObjectiveData objectiveData, Dictionary<CargoTruckUserData, int> spawnsLeft)
        {
            this.worldEngine = worldEngine;

            this.needAllConditionsToWin = objectiveData.NeedAllConditionsToWin;
            this.winConditions = objectiveData.WinConditions;

            this.needAllConditionsToLose = objectiveData.NeedAllConditionsToLose;
            this.loseConditions = objectiveData.LoseConditions;

            this.finishConditions = objectiveData.FinishConditions;

            // All three limits arrive in seconds.
            this.TimeRemaining = TimeSpan.FromSeconds(objectiveData.TimeLimit);
            this.WaitingTimeRemaining = TimeSpan.FromSeconds(objectiveData.WaitingTimeLimit);
            this.forceEndTime = TimeSpan.FromSeconds(objectiveData.ForceEndTimeLimit);

            // The caller's dictionary is stored, not copied, so the counts DecrementSpawns writes
            // are visible to the caller too.
            this.SpawnsLeft = spawnsLeft;

            FloatListData trophyMultiplierData = staticData.GetFirstDataComponent<FloatListData>(TrophySettingsEntityName);
            if (trophyMultiplierData != null)
            {
                trophyScoreMultipliers = new List<float>();
                for (int i = 0; i < trophyMultiplierData.Floats.Count; ++i)
                    trophyScoreMultipliers.Add(trophyMultiplierData.Floats[i] / 100f);
            }
            else
            {
                logger.LogError("Could not find trophy mutliplier score data");
                trophyScoreMultipliers = defaultTrophyScoreMultipliers;
            }
        }
        private Context context
        {
            get { return this.worldEngine.Context; }
        }

        private ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(); }
        }

        private IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(); }
        }

        private CombatModel combatModel
        {
            get { return context.GetInstance<CombatModel>(); }
        }
        public TimeSpan TimeRemaining { get; private set; }
        public TimeSpan WaitingTimeRemaining { get; private set; }
        public Dictionary<CargoTruckUserData, int> SpawnsLeft { get; private set; }

        public void Update(float deltaSeconds)
        {
            if (worldEngine.GameState == WorldEngine.EngineState.Running)
            {
                // Only the Running state counts down the combat clock and checks the force end,
                // and Waiting only counts down the waiting clock. Any other state freezes both,
                // and either clock can go below zero.
                this.TimeRemaining -= TimeSpan.FromSeconds(deltaSeconds);
                this.UpdateTimeLimitCondition();
            }
            else if (worldEngine.GameState == WorldEngine.EngineState.Waiting)
            {
                this.WaitingTimeRemaining -= TimeSpan.FromSeconds(deltaSeconds);
            }
        }

        public bool HasWon()
        {
            return ListOfConditionsSatisfied(winConditions, needAllConditionsToWin);
        }

        public bool HasLost()
        {
            return ListOfConditionsSatisfied(loseConditions, needAllConditionsToLose);
        }

        public bool IsFinished()
        {
            return ListOfConditionsSatisfied(finishConditions, false);
        }

        public int GetTotalWinConditions()
        {
            return winConditions.Count;
        }

        public int GetWinConditionsMet()
        {
            int met = 0;
            for (int i = 0; i < winConditions.Count; ++i)
            {
                if (EndConditionSatisfied(winConditions[i]))
                {
                    ++met;
                }
            }

            return met;
        }

        /// <summary>
        /// In all-mode the first failure returns false, and in any-mode the first success returns
        /// true. If the loop finishes, needAllSatisfied is returned, so an empty list counts as
        /// satisfied in all-mode and unsatisfied in any-mode. Example: with A met and B not met,
        /// any-mode gives true and all-mode gives false.
        /// </summary>
        private bool ListOfConditionsSatisfied(List<EndCondition> conditions, bool needAllSatisfied)
        {
            for (int i = 0; i < conditions.Count; ++i)
            {
                if (EndConditionSatisfied(conditions[i]))
                {
                    if (!needAllSatisfied)
                    {
                        return true;
                    }
                }
                else if (needAllSatisfied)
                {
                    return false;
                }
            }
            return needAllSatisfied;
        }

        private bool EndConditionSatisfied(EndCondition endCondition)
        {
            if (endCondition == EndCondition.NoZombieInside)
            {
                // Zombies still held by any war truck ability count as inside.
                WarTruck warTruck = this.worldEngine.World.GetWarTruck();
                foreach (KeyValuePair<string, WarTruckAbility> ability in warTruck.Abilities)
                {
                    Dictionary<Vec2, List<Pawn>> pawns = ability.Value.GetCatapultedZombies();
                    if (pawns.Count > 0)
                    {
                        return false;
                    }
                }

                return this.worldEngine.GetAttackersRemainingInside() == 0;
            }
            else if (endCondition == EndCondition.AbilitiesUnvailable)
            {
                WarTruck warTruck = this.worldEngine.World.GetWarTruck();
                float warTruckPower = warTruck.Power;
                foreach (KeyValuePair<string, WarTruckAbility> ability in warTruck.Abilities)
                {
                    // Because the comparison is strict, power 10 against cost 10 counts as
                    // unaffordable. The condition holds only when no ability costs less than the
                    // current power.
                    if (warTruckPower > ability.Value.GetCost())
                    {
                        return false;
                    }
                }

                return true;
            }
            else if (endCondition == EndCondition.AllAttackersDead)
            {
                using (IEnumerator<Pawn> pawns = this.worldEngine.World.GetPawns())
                {
                    while (pawns.MoveNext())
                    {
                        // Only user-spawned attackers count here. Returning true also needs
                        // noSpawnsLeft, so trucks with unspawned passengers keep the condition
                        // open.
                        if (pawns.Current.Team == WorldObject.GameTeam.Attack && pawns.Current.IsSpawnedByUser)
                        {
                            return false;
                        }
                    }
                    return noSpawnsLeft;
                }
            }
            else if (endCondition == EndCondition.AllEnemiesKilled)
            {
                using (IEnumerator<Pawn> pawns = this.worldEngine.World.GetPawns())
                {
                    while (pawns.MoveNext())
                    {
                        if (pawns.Current.Team == WorldObject.GameTeam.Defense)
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }
            else if (endCondition == EndCondition.AllResourceConsumed)
            {
                using (IEnumerator<Structure> structures = this.worldEngine.World.GetStructures())
                {
                    while (structures.MoveNext())
                    {
                        if (structures.Current.HasResource())
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }
            else if (endCondition == EndCondition.TimeLimitExpired)
            {
                return this.TimeRemaining.TotalMilliseconds <= 0;
            }
            else if (endCondition == EndCondition.AllBuildingsDestroyed || endCondition == EndCondition.HalfOfAllBuildingsDestroyed)
            {
                int remainingBuildings = GetRemainingStructures();
                int totalBuildings = GetTotalStrucutres();

                // Example: 3 of 8 buildings remaining gives 37.5, which meets the half condition,
                // while the all condition needs 0 remaining.
                float percentRemaining = 100 * (float)remainingBuildings / totalBuildings;

                float limit = endCondition == EndCondition.HalfOfAllBuildingsDestroyed ? 50 : 0;
                return percentRemaining <= limit;
            }
            else if (endCondition == EndCondition.AllEnemiesKilled || endCondition == EndCondition.HalfOfAllEnemiesKilled)
            {
                // A map with no original defenders counts as cleared. Example: 5 of 10 defenders
                // remaining gives 50, which meets the half condition.
                if (this.worldEngine.World.TotalOriginalDefenders == 0)
                {
                    return true;
                }
                var remainingEnemies = this.worldEngine.GetDefendersRemaining();

                float percentRemaining = 100 * remainingEnemies / (float)this.worldEngine.World.TotalOriginalDefenders;

                float limit = endCondition == EndCondition.HalfOfAllEnemiesKilled ? 50 : 0;

                return percentRemaining <= limit;
            }
            else if (endCondition == EndCondition.CriticalBuildingDestroyed)
            {
                using (IEnumerator<Structure> structures = this.worldEngine.World.GetStructures())
                {
                    while (structures.MoveNext())
                    {
                        // Holds when no live structure carries the Headquarters tag, including
                        // maps that never had one.
                        if (structures.Current.HasTag(StructureTag.Headquarters))
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }
            else if (endCondition == EndCondition.AllZombiesKilled)
            {
                using (IEnumerator<Pawn> pawns = this.worldEngine.World.GetPawns())
                {
                    while (pawns.MoveNext())
                    {
                        if (pawns.Current.Team == WorldObject.GameTeam.Attack)
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }
            else if (endCondition == EndCondition.NeverSatisfiedCondition)
            {
                return false;
            }
            else if (endCondition == EndCondition.AllZombiesKilledAndDetonated)
            {
                using (IEnumerator<Pawn> pawns = this.worldEngine.World.GetPawns())
                {
                    while (pawns.MoveNext())
                    {
                        if (pawns.Current.Team == WorldObject.GameTeam.Attack)
                            return false;
                    }
                }

                // Removed pawns still counting down EraseCompletlyCountdown keep the condition
                // open.
                using (IEnumerator<Pawn> removedPawns = this.worldEngine.World.GetRemovedPawns())
                {
                    while (removedPawns.MoveNext())
                    {
                        if (removedPawns.Current.EraseCompletlyCountdown > 0)
                            return false;
                    }
                }

                return true;
            }
            // Reached only by values outside the named members, which count as satisfied.
            return true;
        }

        private void UpdateTimeLimitCondition()
        {
            bool containsTimeLimit = false;
            // This loop has an empty body: its update clause ORs in each comparison, and its test
            // stops the loop once TimeLimitExpired is found.
            for (int i = 0; i < finishConditions.Count && !containsTimeLimit; containsTimeLimit |= finishConditions[i] == EndCondition.TimeLimitExpired, ++i) ;

            if (!containsTimeLimit)
            {
                return;
            }

            if (!noSpawnsLeft)
            {
                return;
            }

            // Until the last spawned truck's pawn has joined the world (its spawn lands later),
            // the force end is held back; the loop below holds it back while the truck lives.
            if (lastSpawnedTruck.Length > 0)
            {
                using (IEnumerator<Pawn> pawns = this.worldEngine.World.GetPawns())
                {
                    while (pawns.MoveNext())
                    {
                        // Finding the pawn means the awaited truck has arrived, so the wait is
                        // cleared.
                        if (pawns.Current.Id == lastSpawnedTruck)
                        {
                            lastSpawnedTruck = string.Empty;
                        }
                    }
                }

                if (lastSpawnedTruck.Length > 0)
                {
                    return;
                }
            }

            using (IEnumerator<Pawn> pawns = this.worldEngine.World.GetPawns())
            {
                while (pawns.MoveNext())
                {
                    // Any living user-spawned pawn that has been in the war truck keeps the combat
                    // running.
                    if (pawns.Current.IsSpawnedByUser && pawns.Current.PawnController.HasBeenInWarTruck && pawns.Current.IsAlive())
                    {
                        return;
                    }
                }
            }

            // This check only ever lowers the clock. Example: with a force end of 5 s and 40 s
            // remaining, the clock is set to 5 and the event fires; on the next tick 4.98 is not
            // greater than 5, so it does not fire again. If the remaining time is already 5 or
            // less, nothing happens.
            if (this.TimeRemaining > forceEndTime)
            {
                this.TimeRemaining = forceEndTime;
                if (OnForceEndCombat != null)
                {
                    OnForceEndCombat();
                }
            }
        }

        public void DecrementSpawns(string truckId)
        {
            // Recomputed from scratch on each call. It becomes false if any truck type with
            // passengers still has a nonzero count.
            noSpawnsLeft = true;

            // The keys are copied into a list so counts can be written while walking them.
            List<CargoTruckUserData> keys = new List<CargoTruckUserData>(this.SpawnsLeft.Keys);
            for (int i = 0; i < keys.Count; ++i)
            {
                if (keys[i].Id == truckId)
                {
                    // Every key with a matching Id is decremented and remembered as the last
                    // spawned truck for UpdateTimeLimitCondition.
                    this.SpawnsLeft[keys[i]] -= 1;
                    lastSpawnedTruck = truckId;
                }
                if (this.SpawnsLeft[keys[i]] != 0 && keys[i].PassengerCount > 0)
                {
                    noSpawnsLeft = false;
                }
            }
        }

        public int GetRemainingStructures()
        {
            int remainingBuildings = 0;
            using (IEnumerator<Structure> structures = worldEngine.World.GetStructures())
            {
                while (structures.MoveNext())
                {
                    // Only destructible buildings count as remaining.
                    if (structures.Current.IsBuilding() && structures.Current.Destructable)
                        ++remainingBuildings;
                }
            }

            return remainingBuildings;
        }

        public int GetTotalStrucutres()
        {
            int totalBuildings = 0;

            using (IEnumerator<Structure> structures = worldEngine.World.GetStructures())
            {
                while (structures.MoveNext())
                {
                    if (structures.Current.IsBuilding() && structures.Current.Destructable)
                        ++totalBuildings;
                }
            }

            using (IEnumerator<Structure> structures = worldEngine.World.GetRemovedStructures())
            {
                while (structures.MoveNext())
                {
                    // Removed buildings are added regardless of the Destructable flag. Example: 6
                    // live destructible buildings plus 2 removed ones give a total of 8, so 75%
                    // remain.
                    if (structures.Current.IsBuilding())
                        ++totalBuildings;
                }
            }

            return totalBuildings;
        }

        public int GetTrophyReward(int score)
        {
            if (score == LoseScore)
            {
                return combatModel.LoseTrophy;
            }
            else
            {
                // The score is used as a 1-based index, so score 1 uses the first multiplier. With
                // the defaults, score 3 gives 0.7, and the score must lie between 1 and the list's
                // count.
                return GetTrophyRewardWin(combatModel.WinTrophy, trophyScoreMultipliers[score - 1]);
            }
        }

        public static int GetTrophyRewardWin(int baseTrophy, float multiplier)
        {
            // The decimal step turns the float into its shortest decimal form, so 0.7f becomes 0.7
            // before the double multiply.
            double dMul = (double)(decimal)multiplier;
            double dbTrophy = baseTrophy * dMul;
            // ensure some trophies earned
            dbTrophy = Math.Max(1, dbTrophy);

            if (dbTrophy < 0)
                dbTrophy = -dbTrophy;

            // Any fractional part is dropped: a base of 25 times 0.3 gives 7.5, which becomes 7. A
            // base of 2 times 0.3 gives 0.6, which was first raised to 1.
            int trophy = (int)Math.Floor(dbTrophy);
            return trophy;
        }

        public bool WaitingTimeOver()
        {
            // Holds at zero or below.
            return WaitingTimeRemaining.TotalMilliseconds <= 0;
        }

        public List<string> GetWinConditionMessage()
        {
            List<string> end = new List<string>();

            for (int i = 0; i < winConditions.Count; ++i)
            {
                // Only satisfied conditions produce messages, and they keep the order of
                // winConditions.
                if (EndConditionSatisfied(winConditions[i]))
                {
                    if (OnGetMessage != null)
                        end.Add(OnGetMessage(winConditions[i]));
                }
            }

            return end;
        }

        public bool IsCombatTimeout()
        {
            // The same test as the TimeLimitExpired condition, applied whether or not any
            // condition list contains it.
            return EndConditionSatisfied(EndCondition.TimeLimitExpired);
        }
    }
}
