/*
 * Shows a statistics panel that sums, per ability category, the base values of the local user's
 * assignments and the bonus amounts their assigned people add. Each stat is shown as a bonus
 * percentage plus a "(base +bonus)" line. DisplayUI activates the panel. RefreshAll then groups
 * all assignments by the AssignmentCategory found in static data and passes each group to one
 * updater per stat. While the panel is open, assignment and banish events recompute only the
 * affected category. CloseUI removes those handlers, and HidePeopleStatistics and
 * RestorePeopleStatistics save and restore the fold state around other screens.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Obbenor.Game.Unity;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Util;

namespace Obbenor.Game.UI
{
    public class PeopleAbilityStatisticsUI : MonoBehaviour
    {
        public GameObject StatisticsUIObject;
        /// <summary>
        /// Gets the "FoldedBTN" trigger when the panel opens while the statistics button reports it
        /// is folded.
        /// </summary>
        public Animator StatistocsAnimator;
        public PeopleManagementButton PeopleAssignedStateUI;
        /// <summary>
        /// Its IsFolded state is read both when the panel opens and when HidePeopleStatistics saves
        /// the fold state.
        /// </summary>
        public PeopleAbilityStatisticsButton PeopleStatisticsButton;
        //Building & Resource / Defense / Attack Units / Quarantine

        //Building & Resource
        public PeopleAbilityStatisticsEntry BuildingHPUI;
        public PeopleAbilityStatisticsEntry ResourceProductionUI;
        public PeopleAbilityStatisticsEntry ResourceCapacityUI;

        //Defense
        public PeopleAbilityStatisticsEntry TowerDamageUI;

        //Attack Units
        public PeopleAbilityStatisticsEntry TruckSeatSpaceUI;
        public PeopleAbilityStatisticsEntry TruckWallDamageUI;
        /// <summary>
        /// This entry and ZLabResearchTimeUI are both filled by UpdateResearchTime, and neither
        /// gets a sub value.
        /// </summary>
        public PeopleAbilityStatisticsEntry GarageResearchTimeUI;
        public PeopleAbilityStatisticsEntry ZLabResearchTimeUI;

        //Quarantine
        public PeopleAbilityStatisticsEntry RefugeeArrivalTimeUI;

        /// <summary>
        /// Filled from the Workshop category with a plain count rather than a percentage.
        /// </summary>
        public PeopleAbilityStatisticsEntry WorkerCountUI;

        /// <summary>
        /// Uses group separators, no decimals and a literal percent sign. For example, 12 gives
        /// "12%" and 1234 gives "1,234%".
        /// </summary>
        const string ValueTextFormat = "{0:#,##0}%";
        /// <summary>
        /// The base is formatted with n0, meaning group separators and zero decimals. The bonus
        /// gets a plus sign inside a rich-text color tag, so base 1000 and bonus 100 give "(1,000
        /// &lt;color…&gt;+100&lt;/color&gt;)".
        /// </summary>
        const string SubValueTextFormat = "({0:n0} <color=#f2b597ff>+{1:#,##0}</color>)";
        /// <summary>
        /// Used only for refugee arrival time. Both arguments arrive as already formatted time
        /// strings, and the second is prefixed with a minus sign instead of a plus.
        /// </summary>
        const string SubValueTextFormatForQS = "({0} <color=#f2b597ff>-{1}</color>)";
        /// <summary>
        /// Written by HidePeopleStatistics and read by RestorePeopleStatistics. It is true only if
        /// the panel was unfolded at the moment it was hidden.
        /// </summary>
        bool savedUIOpenState;
        /// <summary>
        /// Each property below resolves its service through GetInstance on every access and caches
        /// nothing.
        /// </summary>
        static Context context => MainContext.Instance;
        IStaticDataModel staticData => context.GetInstance<IStaticDataModel>();
        /// <summary>
        /// Fetched anew on every access, so each loop reads the local user's current Assignments
        /// list.
        /// </summary>
        UserDataModel userData => context.GetInstance<UserDataManager>().GetLocalUserData();
        AssignmentBonusManager assignmentBonusManager => context.GetInstance<AssignmentBonusManager>();
        HomeSiteUiManager homeSiteUiManager => context.GetInstance<HomeSiteUiManager>();
        TimerManager timerManager => context.GetInstance<TimerManager>();
        AssignmentManager assignmentManager => context.GetInstance<AssignmentManager>();
        UserRefugeeManager userRefugeeManager => context.GetInstance<UserRefugeeManager>();

        /// <summary>
        /// Activates the object first and then sets the trigger, refreshes every stat and
        /// subscribes the two handlers. Each call adds the handlers again, so every DisplayUI must
        /// be matched by a CloseUI or each event will update the panel more than once.
        /// </summary>
        public void DisplayUI()
        {
            StatisticsUIObject.SetActive(true);

            if(PeopleStatisticsButton.IsFolded)
            {
                StatistocsAnimator.SetTrigger("FoldedBTN");
            }

            RefreshAll();

            assignmentManager.OnAssignment += OnAssignmentUpdated;
            userRefugeeManager.OnBanish += OnPopulationChanged;
        }

        /// <summary>
        /// isDisplayUI chooses between fully displaying the assigned-rate widget and only
        /// refreshing its rate. The stat updates run the same way in both cases.
        /// </summary>
        public void RefreshAll(bool isDisplayUI = true)
        {
            if(isDisplayUI)
            {
                PeopleAssignedStateUI.DisplayAssignedRateUI();
            }
            else
            {
                PeopleAssignedStateUI.RefreshAssignedRate();
            }

            // Assignments whose entity has no AssignmentData are skipped. A category with no
            // assignments gets no key, so GetAssignmentUserData returns null for it and that stat
            // shows 0%.
            Dictionary<PeopleAbilityCategory, List<AssignmentUserData>> categoryListDic = new Dictionary<PeopleAbilityCategory, List<AssignmentUserData>>();

            for(int assigmentIndex=0; assigmentIndex < userData.Assignments.Count; assigmentIndex++)
            {
                // Static data is looked up by the assignment's entity. The category lives in that
                // static record, not in the user's assignment data.
                AssignmentData assignmentData = staticData.GetFirstDataComponent<AssignmentData>(userData.Assignments[assigmentIndex].AssignmentEntity);
                if(assignmentData != null)
                {
                    if(categoryListDic.ContainsKey(assignmentData.AssignmentCategory))
                    {
                        categoryListDic[assignmentData.AssignmentCategory].Add(userData.Assignments[assigmentIndex]);
                    }
                    else
                    {
                        List<AssignmentUserData> assignmentUserDatas = new List<AssignmentUserData>();
                        assignmentUserDatas.Add(userData.Assignments[assigmentIndex]);
                        categoryListDic.Add(assignmentData.AssignmentCategory,assignmentUserDatas);
                    }
                }
            }

            //Building & Resource
            UpdateBuildingHP();
            // UpdateBuildingHP, called just before this, takes no list because it scans every
            // assignment regardless of category.
            UpdateResourceProduction(GetAssignmentUserData(PeopleAbilityCategory.Production, categoryListDic));
            UpdateResourceStorage(GetAssignmentUserData(PeopleAbilityCategory.Storage, categoryListDic));

            //Defense
            UpdateTowerDamage(GetAssignmentUserData(PeopleAbilityCategory.Defence, categoryListDic));

            //Attack Units
            UpdateTruckSeatSpace(GetAssignmentUserData(PeopleAbilityCategory.Attack, categoryListDic));
            // The same Attack list feeds both truck stats, seat space and wall damage.
            UpdateTruckWallDamage(GetAssignmentUserData(PeopleAbilityCategory.Attack, categoryListDic));
            UpdateResearchTime(GetAssignmentUserData(PeopleAbilityCategory.Research, categoryListDic));

            //Quarantine
            UpdateRefugeeArrivalTime(GetAssignmentUserData(PeopleAbilityCategory.Quarantine, categoryListDic));

            //Workshop
            UpdateTruckWorkerCount(GetAssignmentUserData(PeopleAbilityCategory.Workshop, categoryListDic));
        }

        /// <summary>
        /// Removes the handlers added in DisplayUI. In C#, removing a handler that was never added
        /// does nothing, so calling this while already closed is harmless.
        /// </summary>
        public void CloseUI()
        {
            StatisticsUIObject.SetActive(false);
            PeopleAssignedStateUI.CloseAssignedRateUI();

            assignmentManager.OnAssignment -= OnAssignmentUpdated;
            userRefugeeManager.OnBanish -= OnPopulationChanged;
        }

        /// <summary>
        /// The state must be saved before folding, because folding changes IsFolded. With the steps
        /// reversed, the saved state would always be false.
        /// </summary>
        public void HidePeopleStatistics()
        {
            savedUIOpenState = !PeopleStatisticsButton.IsFolded;

            if (!PeopleStatisticsButton.IsFolded)
            {
                PeopleStatisticsButton.FoldStatisticsUI();
            }
        }

        /// <summary>
        /// Unfolds only if the panel was open when it was hidden. The saved flag is not cleared, so
        /// a second call repeats the same decision.
        /// </summary>
        public void RestorePeopleStatistics()
        {
            if (savedUIOpenState)
            {
                PeopleStatisticsButton.FoldOutStatisticsUI();
            }
        }

        /// <summary>
        /// The category comes from the changed assignment's static data, and this method requires
        /// that data to exist. The loop gathers every assignment of that category from the event's
        /// userData parameter, which shadows the property. The updaters, however, read the userData
        /// property.
        /// </summary>
        void OnAssignmentUpdated(UserDataModel userData, string refugeeName, string unassignRefugeeName, AssignmentUserData assignmentUserData)
        {
            AssignmentData assignmentData = staticData.GetFirstDataComponent<AssignmentData>(assignmentUserData.AssignmentEntity);
            PeopleAbilityCategory assignmentCategory = assignmentData.AssignmentCategory;
            List<AssignmentUserData> assignmentUserDataList = new List<AssignmentUserData>();
            for (int assigmentIndex = 0; assigmentIndex < userData.Assignments.Count; assigmentIndex++)
            {
                AssignmentData as_data = staticData.GetFirstDataComponent<AssignmentData>(userData.Assignments[assigmentIndex].AssignmentEntity);
                if (as_data != null)
                {
                    if(as_data.AssignmentCategory == assignmentCategory)
                    {
                        assignmentUserDataList.Add(userData.Assignments[assigmentIndex]);
                    }
                }
            }

            UpdateStatisticsUI(assignmentCategory, assignmentUserDataList);
        }

        /// <summary>
        /// The banished refugee's AbilityCategory decides which category is recomputed. All
        /// assignments of that category are then collected the same way as in OnAssignmentUpdated.
        /// </summary>
        void OnPopulationChanged(string refugeeName)
        {
            RefugeeData refugeeData = userRefugeeManager.GetRefugeeData(refugeeName, false);
            PeopleAbilityCategory category = refugeeData.AbilityCategory;
            List<AssignmentUserData> assignmentUserDataList = new List<AssignmentUserData>();
            for (int assigmentIndex = 0; assigmentIndex < userData.Assignments.Count; assigmentIndex++)
            {
                AssignmentData as_data = staticData.GetFirstDataComponent<AssignmentData>(userData.Assignments[assigmentIndex].AssignmentEntity);
                if (as_data != null)
                {
                    if (as_data.AssignmentCategory == category)
                    {
                        assignmentUserDataList.Add(userData.Assignments[assigmentIndex]);
                    }
                }
            }

            UpdateStatisticsUI(category, assignmentUserDataList);
        }

        /// <summary>
        /// Returns null when the category has no key. Every updater that receives the result checks
        /// for null before looping.
        /// </summary>
        List<AssignmentUserData> GetAssignmentUserData(PeopleAbilityCategory category, Dictionary<PeopleAbilityCategory, List<AssignmentUserData>> assignmentUserDataDic)
        {
            List<AssignmentUserData> assignmentUserDataList = null;
            assignmentUserDataDic.TryGetValue(category, out assignmentUserDataList);

            return assignmentUserDataList;
        }

        /// <summary>
        /// The Production, Storage, Defence and Research branches also refresh building HP, because
        /// that total spans all assignments. The Attack, Quarantine and Workshop branches do not. A
        /// category with no case here changes nothing.
        /// </summary>
        void UpdateStatisticsUI(PeopleAbilityCategory category, List<AssignmentUserData> assignmentUserDataList)
        {
            switch (category)
            {
                case PeopleAbilityCategory.Production:
                    UpdateBuildingHP();
                    UpdateResourceProduction(assignmentUserDataList);
                    break;

                case PeopleAbilityCategory.Storage:
                    UpdateBuildingHP();
                    UpdateResourceStorage(assignmentUserDataList);
                    break;

                case PeopleAbilityCategory.Defence:
                    UpdateBuildingHP();
                    UpdateTowerDamage(assignmentUserDataList);
                    break;

                case PeopleAbilityCategory.Attack:
                    UpdateTruckSeatSpace(assignmentUserDataList);
                    UpdateTruckWallDamage(assignmentUserDataList);
                    break;

                case PeopleAbilityCategory.Research:
                    UpdateBuildingHP();
                    UpdateResearchTime(assignmentUserDataList);
                    break;

                case PeopleAbilityCategory.Quarantine:
                    UpdateRefugeeArrivalTime(assignmentUserDataList);
                    break;

                case PeopleAbilityCategory.Workshop:
                    UpdateTruckWorkerCount(assignmentUserDataList);
                    break;
            }
        }

        /// <summary>
        /// Sums base health and bonus HP over all assignments with StructureData, skipping those
        /// tagged AllowsConstruction or QuarantineStation. For example, one building with Health
        /// 1000 and a bonus that comes out as 100 after conversion gives 100/1000 = 0.1, which
        /// shows as "10%" and "(1,000 +100)".
        /// </summary>
        void UpdateBuildingHP()
        {
            float totalHp = 0;
            float newTotalHp = 0;
            for (int assigmentIndex = 0; assigmentIndex < userData.Assignments.Count; assigmentIndex++)
            {
                StructureData structureData = staticData.GetFirstDataComponent<StructureData>(userData.Assignments[assigmentIndex].AssignmentEntity);
                if(structureData != null && !structureData.HasAnyTag(
                    StructureTag.AllowsConstruction, StructureTag.QuarantineStation))
                {
                    totalHp += structureData.Health;
                    // The bonus is a percent, so multiplying by 0.01 turns it into a share of
                    // Health. With Health 1000 and a bonus of 10, this gives 100. The result is
                    // only the added HP, not the boosted total.
                    float newHp = structureData.Health * assignmentBonusManager.GetBuildingHpBonusPct(userData, userData.Assignments[assigmentIndex].Id) * 0.01f;
                    newHp = UiUtil.ConvertDataForDisplay(newHp);
                    newTotalHp += newHp;
                }
            }

            // The zero check avoids dividing by zero when no building qualifies, and the stat then
            // shows 0%.
            float buildingHpValue = totalHp == 0 ? 0 : newTotalHp / totalHp;
            buildingHpValue *= 100;
            // Flooring means 9.99 shows as 9%. The percentage never rounds up.
            buildingHpValue = Mathf.Floor(buildingHpValue);
            string buildingHpStr = string.Format(ValueTextFormat, buildingHpValue);
            // The sub text shows the summed base and the summed bonus, not the base plus the
            // bonus.
            string subBuildingHpStr = string.Format(SubValueTextFormat, totalHp, newTotalHp);

            BuildingHPUI.DisplayUI(buildingHpStr, subBuildingHpStr);
        }

        /// <summary>
        /// Each assignment in the list must have ResourceGenerationData, since it is used without a
        /// null check. The base is the summed ResourcePerHour, and the bonus is the summed increase
        /// amounts after display conversion.
        /// </summary>
        void UpdateResourceProduction(List<AssignmentUserData> assignUserDataList)
        {
            float productionValue = 0;
            float newProductionValue = 0;
            if (assignUserDataList != null)
            {
                for (int assigmentIndex = 0; assigmentIndex < assignUserDataList.Count; assigmentIndex++)
                {
                    ResourceGenerationData resourceGenerationData = staticData.GetFirstDataComponent<ResourceGenerationData>(assignUserDataList[assigmentIndex].AssignmentEntity);
                    productionValue += resourceGenerationData.ResourcePerHour;
                    float newValue = assignmentBonusManager.GetResourceGenerationIncreaseAmount(userData, assignUserDataList[assigmentIndex].Id);
                    newValue = UiUtil.ConvertDataForDisplay(newValue);
                    newProductionValue += newValue;
                }
            }

            // For example, a base of 200 per hour with a bonus of 30 gives 0.15, which shows as
            // "15%". An empty or null list shows 0%.
            float displayValue = productionValue == 0 ? 0 : newProductionValue / productionValue;
            displayValue *= 100;
            displayValue = Mathf.Floor(displayValue);
            string productionStr = string.Format(ValueTextFormat, displayValue);
            string subProductionStr = string.Format(SubValueTextFormat, productionValue, newProductionValue);

            ResourceProductionUI.DisplayUI(productionStr, subProductionStr);
        }

        /// <summary>
        /// Supply and gas capacity are added into one base. The bonuses for each currency are
        /// fetched separately and added into one bonus total. Entities without ResourceStorageData
        /// are skipped.
        /// </summary>
        void UpdateResourceStorage(List<AssignmentUserData> assignUserDataList)
        {
            float storageValue = 0;
            float newStorageValue = 0;
            if (assignUserDataList != null)
            {
                for (int assigmentIndex = 0; assigmentIndex < assignUserDataList.Count; assigmentIndex++)
                {
                    ResourceStorageData resourceStorageData = staticData.GetFirstDataComponent<ResourceStorageData>(assignUserDataList[assigmentIndex].AssignmentEntity);
                    if (resourceStorageData != null)
                    {
                        storageValue += resourceStorageData.SupplyStorage + resourceStorageData.GasStorage;
                        float newValue = assignmentBonusManager.GetResourceStorageIncreaseAmount(userData, assignUserDataList[assigmentIndex].Id, Currency.Supply);
                        newValue = UiUtil.ConvertDataForDisplay(newValue);
                        newStorageValue += newValue;
                        newValue = assignmentBonusManager.GetResourceStorageIncreaseAmount(userData, assignUserDataList[assigmentIndex].Id, Currency.Gas);
                        newValue = UiUtil.ConvertDataForDisplay(newValue);
                        newStorageValue += newValue;
                    }
                }
            }

            float displayValue = storageValue == 0 ? 0 : newStorageValue / storageValue;
            displayValue *= 100;
            displayValue = Mathf.Floor(displayValue);
            string storageStr = string.Format(ValueTextFormat, displayValue);
            string subStorageStr = string.Format(SubValueTextFormat, storageValue, newStorageValue);

            ResourceCapacityUI.DisplayUI(storageStr, subStorageStr);
        }

        /// <summary>
        /// Builds a per-second damage figure for each tower's defence weapon from direct damage
        /// over reload time plus any damage-over-time rate. The bonus is that figure times the
        /// multiplier minus one. For example, Damage 50 with ReloadTime 2 gives 25 per second. A
        /// multiplier of 1.2 then adds 5 before conversion, and 5/25 shows as "20%".
        /// </summary>
        void UpdateTowerDamage(List<AssignmentUserData> assignUserDataList)
        {
            float towerDamage = 0;
            float newTowerDamage = 0;
            if (assignUserDataList != null)
            {
                for (int assigmentIndex = 0; assigmentIndex < assignUserDataList.Count; assigmentIndex++)
                {
                    StructureData structureData = staticData.GetFirstDataComponent<StructureData>(assignUserDataList[assigmentIndex].AssignmentEntity);
                    WeaponData weaponData = staticData.GetFirstDataComponent<WeaponData>(structureData.DefenceWeapon);

                    if (weaponData != null)
                    {
                        bool hasDamageOverTimeCapability = weaponData.PoisonDuration > 0 || weaponData.BurningDuration > 0;
                        // Subtracting 1 turns the multiplier into the added fraction, so a
                        // multiplier of 1.2 becomes 0.2 and a multiplier of 1 adds nothing.
                        float getDefenseDamageBonusPct = assignmentBonusManager.GetDefensiveBuildingDamageMultiplier(userData, assignUserDataList[assigmentIndex].Id) - 1;
                        float damagePerSceondNormal = 0;
                        //Normal Damage
                        if (weaponData.Damage > 1)
                        {
                            // Direct damage counts only when Damage is above 1. A weapon at 1 or
                            // below adds nothing here to either total.
                            damagePerSceondNormal = weaponData.Damage / weaponData.ReloadTime;
                            towerDamage += damagePerSceondNormal;
                            float newDamage = getDefenseDamageBonusPct * damagePerSceondNormal;
                            newDamage = UiUtil.ConvertDamageForDisplay(newDamage);
                            newTowerDamage += newDamage;
                        }

                        //Damage Over Time
                        if (hasDamageOverTimeCapability)
                        {
                            // The variable is reused, so it is reset before the damage-over-time
                            // rate is computed.
                            damagePerSceondNormal = 0;
                            if (weaponData.PoisonDuration > 0)
                            {
                                // Damage per interval times intervals per second gives a rate: 6
                                // damage every 0.5 seconds is 12 per second. If a weapon has both
                                // effects, poison takes priority, so burning is ignored.
                                damagePerSceondNormal = weaponData.PoisonDamagePerInterval * (1/weaponData.PoisonInterval);
                            }
                            else if(weaponData.BurningDuration > 0)
                            {
                                damagePerSceondNormal = weaponData.BurningDamagePerSecond;
                            }
                            
                            towerDamage += damagePerSceondNormal;
                            float newDamage = getDefenseDamageBonusPct * damagePerSceondNormal;
                            newDamage = UiUtil.ConvertDamageForDisplay(newDamage);
                            newTowerDamage += newDamage;
                        }
                    }                    
                }
            }

            // Towers with no WeaponData add nothing. With no damage at all, the stat shows 0%.
            float displayValue = towerDamage == 0 ? 0 : newTowerDamage / towerDamage;
            displayValue *= 100;
            displayValue = Mathf.Floor(displayValue);
            string towerDamageStr = string.Format(ValueTextFormat, displayValue);
            string subTowerDamageStr = string.Format(SubValueTextFormat, towerDamage, newTowerDamage);

            TowerDamageUI.DisplayUI(towerDamageStr, subTowerDamageStr);
        }

        /// <summary>
        /// Seat counts and seat bonuses are whole numbers. Each assignment must have
        /// CargoTruckData, since it is used without a null check.
        /// </summary>
        void UpdateTruckSeatSpace(List<AssignmentUserData> assignUserDataList)
        {
            int seatSpace = 0;
            int newSeatSpace = 0;
            if (assignUserDataList != null)
            {
                for (int assigmentIndex = 0; assigmentIndex < assignUserDataList.Count; assigmentIndex++)
                {
                    CargoTruckData cargoTruckData = staticData.GetFirstDataComponent<CargoTruckData>(assignUserDataList[assigmentIndex].AssignmentEntity);
                    seatSpace += cargoTruckData.SeatCount;
                    newSeatSpace += assignmentBonusManager.GetCargoTruckSeatSpaceIncrease(userData, assignUserDataList[assigmentIndex].Id);
                }
            }

            // The cast prevents integer division. Without it, 3 bonus seats over 20 base seats
            // would give 0 instead of 0.15, which shows as "15%".
            float newValue = seatSpace == 0 ? 0 : newSeatSpace / (float)seatSpace;
            newValue *= 100;
            newValue = Mathf.Floor(newValue);
            string capacityStr = string.Format(ValueTextFormat, newValue);
            string subCapacityStr = string.Format(SubValueTextFormat, seatSpace, newSeatSpace);

            TruckSeatSpaceUI.DisplayUI(capacityStr, subCapacityStr);
        }

        /// <summary>
        /// The base is the damage of each pawn's default weapon, so PawnData and that WeaponData
        /// must both exist. The bonus is a direct amount from the bonus manager, with no display
        /// conversion.
        /// </summary>
        void UpdateTruckWallDamage(List<AssignmentUserData> assignUserDataList)
        {
            float wallDamage = 0;
            float newWallDamage = 0;

            if (assignUserDataList != null)
            {
                for (int assigmentIndex = 0; assigmentIndex < assignUserDataList.Count; assigmentIndex++)
                {
                    PawnData pawnData = staticData.GetFirstDataComponent<PawnData>(assignUserDataList[assigmentIndex].AssignmentEntity);
                    WeaponData weaponData = staticData.GetFirstDataComponent<WeaponData>(pawnData.DefaultWeapon);
                    wallDamage += weaponData.Damage;
                    newWallDamage += assignmentBonusManager.GetCargoTruckWallDamageIncrease(userData, assignUserDataList[assigmentIndex].Id);
                }
            }

            float displayValue = wallDamage == 0 ? 0 : newWallDamage / wallDamage;
            displayValue *= 100;
            displayValue = Mathf.Floor(displayValue);
            string wallDamageStr = string.Format(ValueTextFormat, displayValue);
            string subWallDamageStr = string.Format(SubValueTextFormat, wallDamage, newWallDamage);

            TruckWallDamageUI.DisplayUI(wallDamageStr, subWallDamageStr);
        }

        /// <summary>
        /// Sums research time reduction seconds separately for Armory-tagged and Zlab-tagged
        /// structures. Armory is checked first, so a structure with both tags counts toward the
        /// garage total only. Structures with neither tag, or with no StructureData, add nothing.
        /// </summary>
        void UpdateResearchTime(List<AssignmentUserData> assignUserDataList)
        {
            int oldGarageResearchTimeSec = 0;
            int oldZLabResearchTimeSec = 0;
            if (assignUserDataList != null)
            {
                for (int assigmentIndex = 0; assigmentIndex < assignUserDataList.Count; assigmentIndex++)
                {
                    StructureData structureData = staticData.GetFirstDataComponent<StructureData>(assignUserDataList[assigmentIndex].AssignmentEntity);
                    if (structureData != null)
                    {
                        if (structureData.HasTag(StructureTag.Armory))
                        {
                            oldGarageResearchTimeSec += assignmentBonusManager.GetResearchTimeReductionSec(userData, assignUserDataList[assigmentIndex].Id);
                        }
                        else if (structureData.HasTag(StructureTag.Zlab))
                        {
                            oldZLabResearchTimeSec += assignmentBonusManager.GetResearchTimeReductionSec(userData, assignUserDataList[assigmentIndex].Id);
                        }
                    }
                }
            }


            // The total is negated into a TimeSpan of negative seconds, so a reduction of 90
            // seconds becomes minus 1 minute 30 seconds before UiUtil formats it.
            TimeSpan tempNewtimeSpan = new TimeSpan(0, 0, -oldGarageResearchTimeSec);
            string tempTimeString = UiUtil.GetTimeStringWithStringBuilder(tempNewtimeSpan, false, true);
            GarageResearchTimeUI.DisplayUI(tempTimeString, string.Empty);

            tempNewtimeSpan = new TimeSpan(0, 0, -oldZLabResearchTimeSec);
            tempTimeString = UiUtil.GetTimeStringWithStringBuilder(tempNewtimeSpan, false, true);
            ZLabResearchTimeUI.DisplayUI(tempTimeString, string.Empty);
        }

        /// <summary>
        /// The base is the summed arrival interval, and the "new" figure is the summed time from
        /// the bonus manager. The main value is their difference. For example, a 30-minute interval
        /// gives 1800 seconds. If the bonus manager returns 1500, the main value is a 300-second
        /// span and the sub text is "(base -new)".
        /// </summary>
        void UpdateRefugeeArrivalTime(List<AssignmentUserData> assignUserDataList)
        {
            float refugeeArriveTime = 0;
            float newRefugeeArriveTime = 0;
            if (assignUserDataList != null)
            {
                for (int assigmentIndex = 0; assigmentIndex < assignUserDataList.Count; assigmentIndex++)
                {
                    QuarantineStationData quarantineStationData = staticData.GetFirstDataComponent<QuarantineStationData>(assignUserDataList[assigmentIndex].AssignmentEntity);
                    // Intervals are stored in minutes and converted here to seconds, so they match
                    // the seconds returned by the bonus manager.
                    refugeeArriveTime += quarantineStationData.RefugeeArrivalIntervalMinutes * 60;
                    newRefugeeArriveTime += assignmentBonusManager.GetRefugeeArrivalTimeSec(userData, assignUserDataList[assigmentIndex].Id);
                }
            }

            string strrefugeeArriveTime = UiUtil.GetTimeStringWithStringBuilder(TimeSpan.FromSeconds(refugeeArriveTime), false, false);
            string strNewRefugeeArriveTime = UiUtil.GetTimeStringWithStringBuilder(TimeSpan.FromSeconds(newRefugeeArriveTime), false, false);

            // TimeSpan.FromSeconds takes a double, so the float difference is passed in directly.
            // A negative difference yields a negative span.
            string strToDisplayValue = UiUtil.GetTimeStringWithStringBuilder(TimeSpan.FromSeconds(refugeeArriveTime - newRefugeeArriveTime), false, false);

            string displayValue = strToDisplayValue;

            string subDisplayValue = string.Format(SubValueTextFormatForQS, strrefugeeArriveTime, strNewRefugeeArriveTime);

            RefugeeArrivalTimeUI.DisplayUI(displayValue, subDisplayValue);
        }

        /// <summary>
        /// Counts assigned people plus paid slots across all Workshop assignments. For example, two
        /// assignments with 3 people and 1 paid slot each give 8.
        /// </summary>
        void UpdateTruckWorkerCount(List<AssignmentUserData> assignUserDataList)
        {
            float workerCount = 0;
            if (assignUserDataList != null)
            {
                for (int assigmentIndex = 0; assigmentIndex < assignUserDataList.Count; assigmentIndex++)
                {
                    workerCount += assignUserDataList[assigmentIndex].AssignedPeople.Count + assignUserDataList[assigmentIndex].PaidSlotsCount;
                }
            }

            // The n0 format drops decimals and adds group separators, so 1200 shows as "1,200".
            string workCountStr = workerCount.ToString("n0");

            WorkerCountUI.DisplayUI(workCountStr, string.Empty);

        }
    }
}
