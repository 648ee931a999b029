using System.Collections;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Core;

namespace Obbenor.Game.Util
{
    public class GameAnalyticsManager : MonoBehaviour
    {
        public static GameAnalyticsManager Instance;
        public GameObject GameAnalyticsObject;

        private struct DesignEventDataStructure
        {
            public string EventId;
            public bool HasValue;
            public float Value;

            public DesignEventDataStructure(string envetId, bool hasValue = false, float value = 0.0f)
            {
                EventId = envetId;
                HasValue = hasValue;
                Value = value;
            }
        }

        private class GameAnalyticsEventName
        {
            #region DeisngEvent
            public const string Tutorial = "Tutorial";
            public const string PvECombatResult = "PvECombatResult";
            public const string CountOfHasZombieWhenPvECombatStart = "CountOfHasZombieWhenPvECombatStart";
            public const string NumberOfUsedZombieWhenPvECombatComplete = "NumberOfUsedZombieWhenPvECombatComplete";
            public const string RefugeeAccept = "RefugeeAccept";
            public const string RefugeeReject = "RefugeeReject";
            public const string RefugeeBanish = "RefugeeBanish";
            public const string DayAssignedStatus = "DayAssignedStatus";
            public const string ResourceGain = "ResourceGain";
            public const string ResourceUsed = "ResourceUsed";
            public const string DayBuildingInfo = "DayBuildingInfo";
            public const string Revenue = "Revenue";
            public const string DiamondSpent = "DiamondSpent";
            public const string PeopleManagementStatus = "PeopleManagementStatus";
            public const string PvPCombatStart = "PvPCombatStart";
            public const string PvPCombatComplete = "PvPCombatComplete";
            public const string PvPDamageResult = "PvPDamageResult";
            public const string RevengeCombatStart = "RevengeCombatStart";
            public const string RevengeCombatComplete = "RevengeCombatComplete";
            public const string RevengeDamageResult = "RevengeDamageResult";
            public const string AdPerformance = "AdPerformance";
            public const string Scout = "Scout";
            public const string ResourceSpent = "ResourceSpent";
            public const string Replay = "Replay";
            public const string PvEReward = "PvEReward";
            public const string Rating = "Rating";
            public const string UIClick = "UIClick";
            public const string AdRewardPerformance = "AdRewardPerformance";
            public const string TutorialCheckpoint = "TutorialCheckpoint";
            public const string NumberOfUsedZombieWhenPvPCombatComplete = "NumberOfUsedZombieWhenPvPCombatComplete";
            public const string NumberOfUsedAbilitiesWhenPvPCombatComplete = "NumberOfUsedAbilitiesWhenPvPCombatComplete";
            public const string NumberOfRefugeePackagePurchased = "NumberOfRefugeePackagePurchased";
            public const string NewsPopupImpression = "NewsPopupImp";
            public const string NewsPopup = "NewsPopup";
            public const string PVERetry = "PVERetry";
            public const string PVERetryPromotion = "PVERetryPromoted";
            public const string GuideMissionComplete = "GMComplete";
            public const string GuideMissionBubbleClick = "GMBubbleClick";
            public const string RewardMissionBubbleClick = "RMBubbleClick";
            public const string GuideMissionBubbleFirstClick = "GMBubbleFirstClick";
            public const string RewardMissionBubbleFirstClick = "RMBubbleFirstClick";
            public const string GuideMissionBubbleFirstDisplay = "GMBubbleFirstDisplay";
            public const string RewardMissionBubbleFirstDisplay = "RMBubbleFirstDisplay";
            public const string SurvivorBonusReceive = "SVBonusReceive";
            public const string AutoAssignUsed = "AutoAssignUsed";
            public const string PvPAttackWon = "PvPAttackWon";
            public const string PvPAttackLost = "PvPAttackLost";
            public const string ZombieReinforced = "ZBReinforce";
            #endregion DeisngEvent
        }

        #region DesignEvent Data
        private class GameAnalyticsData
        {
            public abstract class DesignEventData
            {
                public abstract List<DesignEventDataStructure> GetDataList(string evnetName, Dictionary<string, object> datas);

                public string GetId(params object[] ids)
                {
                    StringBuilder eventId = new StringBuilder();

                    for (int i = 0; i < ids.Length; ++i)
                    {
                        eventId.Append(ids[i]);

                        if (i < ids.Length - 1)
                        {
                            eventId.Append(":");
                        }
                    }

                    return eventId.ToString();
                }

                public string GetAllSubCategory(object categoryName)
                {
                    return string.Format(subCategoryFormat, categoryName, all);
                }

                public string GetHQLevelSubCategory(object categoryName, object currentHQLevel)
                {
                    return string.Format(subCategoryFormat, categoryName, currentHQLevel);
                }
            }

            private const string hqLevel = "HQ Level";
            private const string win = "Win";
            private const string lose = "Lose";
            private const string all = "All";
            private const string balancingVersion = "Balancing Version";
            private const string subCategoryFormat = "{0} - {1}";

            private const string strGetParameterName = "GetParameterName";

            private static string ConvertName(Type type, string eventName, FieldInfo parameterInfo, string methodName)
            {
                const BindingFlags getFieldFlag = BindingFlags.CreateInstance | BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                const BindingFlags invokeMethodFlag = BindingFlags.InvokeMethod | BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

                object instance = type.InvokeMember(null, getFieldFlag, null, null, null);
                string convertedName = parameterInfo.GetValue(instance).ToString();

                if (type.GetMethod(methodName) != null)
                {
                    convertedName = (string)type.InvokeMember(methodName, invokeMethodFlag, null, instance, new[] { eventName, convertedName });
                }

                return convertedName;
            }

            public static string GetParameterName(Type type, string eventName, FieldInfo parameterInfo)
            {
                return ConvertName(type, eventName, parameterInfo, strGetParameterName);
            }

            #region DesignEvent
            public class TutorialData : DesignEventData
            {
                public string TutorialSequence = "Tutorial Sequence";
                public string TutorialStep = "Tutorial Step";
                public string Duration = "Tutorial Duration";
                public string TutorialVersion = "Tutorial Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string subCategory = string.Format(subCategoryFormat, datas[TutorialSequence], datas[TutorialStep]);
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[TutorialVersion], all, subCategory), true, (float)Convert.ChangeType(datas[Duration], typeof(float))));

                    return eventDataList;
                }
            }

            public class PvECombatResultData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string StageNumber = "Stage Number";
                public string CombatResultStarCount = "Combat Result Star Count";
                public string CombatResultStatus = "Combat Result Status";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string combatResult = (bool)datas[CombatResultStatus] == true ? win : lose;
                    string subCategory = string.Format(subCategoryFormat, datas[StageNumber], combatResult);
                    string subCategory2 = string.Format(subCategoryFormat, datas[StageNumber], datas[CombatResultStarCount]);

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(CombatResultStatus), subCategory)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(CombatResultStatus, datas[HQLevel]), subCategory)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(CombatResultStarCount), subCategory2), true, (float)Convert.ChangeType(datas[CombatResultStarCount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(CombatResultStarCount, datas[HQLevel]), subCategory2), true, (float)Convert.ChangeType(datas[CombatResultStarCount], typeof(float))));

                    return eventDataList;
                }
            }

            public class CountOfHasZombieWhenPvECombatStartData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string StageNumber = "Stage Number";
                public string ZombieKind = "Zombie Kind";
                public string CombatStartZombieLevel = "Combat Start Zombie Level";
                public string CombatStartZombieAmount = "Combat Start Zombie Amount";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string subCategory = string.Format(subCategoryFormat, datas[ZombieKind], datas[CombatStartZombieLevel]);
                    string subCategory2 = string.Format(subCategoryFormat, datas[StageNumber], subCategory);

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(CombatStartZombieAmount), subCategory), true, (float)Convert.ChangeType(datas[CombatStartZombieAmount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(CombatStartZombieAmount, datas[HQLevel]), subCategory), true, (float)Convert.ChangeType(datas[CombatStartZombieAmount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetStageCategory(CombatStartZombieAmount), subCategory2), true, (float)Convert.ChangeType(datas[CombatStartZombieAmount], typeof(float))));

                    return eventDataList;
                }

                private string GetStageCategory(string categoryName)
                {
                    return string.Format(subCategoryFormat, categoryName, StageNumber);
                }
            }

            public class NumberOfUsedZombieWhenPvECombatCompleteData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string StageNumber = "Stage Number";
                public string ZombieKind = "Zombie Kind";
                public string UsedZombieLevel = "Used Zombie Level";
                public string UsedZombieAmount = "Used Zombie Amount";
                public string ZombieDataStarCount = "Zombie Data Star Count";
                public string ZombieDataResultStatus = "Zombie Data Result Status";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string status = (bool)datas[ZombieDataResultStatus] == true ? win : lose;
                    string subCategory = string.Format(subCategoryFormat, datas[ZombieKind], datas[UsedZombieLevel]);
                    string subCategory2 = string.Format(subCategoryFormat, datas[StageNumber], subCategory);

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(UsedZombieAmount), subCategory), true, (float)Convert.ChangeType(datas[UsedZombieAmount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(UsedZombieAmount, datas[HQLevel]), subCategory), true, (float)Convert.ChangeType(datas[UsedZombieAmount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetStageNumberCategory(UsedZombieAmount), subCategory2), true, (float)Convert.ChangeType(datas[UsedZombieAmount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(ZombieDataStarCount), subCategory), true, (float)Convert.ChangeType(datas[ZombieDataStarCount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(ZombieDataStarCount, datas[HQLevel]), subCategory), true, (float)Convert.ChangeType(datas[ZombieDataStarCount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetStageNumberCategory(ZombieDataStarCount), subCategory2), true, (float)Convert.ChangeType(datas[ZombieDataStarCount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(ZombieDataResultStatus), GetResultData(subCategory, status))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(ZombieDataResultStatus, datas[HQLevel]), GetResultData(subCategory, status))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetStageNumberCategory(ZombieDataResultStatus), GetResultData(subCategory2, status))));

                    return eventDataList;
                }

                private string GetStageNumberCategory(string categoryName)
                {
                    return string.Format(subCategoryFormat, categoryName, StageNumber);
                }

                private string GetResultData(string id, string resultData)
                {
                    return string.Format(subCategoryFormat, id, resultData);
                }
            }

            public class RefugeeStatusData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string RefugeeCount = "Refugee Count";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>
                    {
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(RefugeeCount)), true, (float)Convert.ChangeType(datas[RefugeeCount], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(RefugeeCount, datas[HQLevel])), true, (float)Convert.ChangeType(datas[RefugeeCount], typeof(float)))
                    };
                }
            }

            public class AssignedStatusData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string JobClass = "Job Class";
                public string Capacity = "Capacity";
                public string CapacityRate = "Capacity Rate";
                public string PeopleInTown = "People in Town";
                public string PeopleInTownRate = "People in Town Rate";
                public string PeopleAssigned = "People Assigned";
                public string PeopleAssignedRate = "People Assigned Rate";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>
                    {
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(Capacity), datas[JobClass]), true, (float)Convert.ChangeType(datas[Capacity], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(Capacity, HQLevel), datas[HQLevel], datas[JobClass]), true, (float)Convert.ChangeType(datas[Capacity], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(CapacityRate), datas[JobClass]), true, (float)Convert.ChangeType(datas[CapacityRate], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(CapacityRate, HQLevel), datas[HQLevel], datas[JobClass]), true, (float)Convert.ChangeType(datas[CapacityRate], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(PeopleInTown), datas[JobClass]), true, (float)Convert.ChangeType(datas[PeopleInTown], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(PeopleInTown, HQLevel), datas[HQLevel], datas[JobClass]), true, (float)Convert.ChangeType(datas[PeopleInTown], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(PeopleInTownRate), datas[JobClass]), true, (float)Convert.ChangeType(datas[PeopleInTownRate], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(PeopleInTownRate, HQLevel), datas[HQLevel], datas[JobClass]), true, (float)Convert.ChangeType(datas[PeopleInTownRate], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(PeopleAssigned), datas[JobClass]), true, (float)Convert.ChangeType(datas[PeopleAssigned], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(PeopleAssigned, HQLevel), datas[HQLevel], datas[JobClass]), true, (float)Convert.ChangeType(datas[PeopleAssigned], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(PeopleAssignedRate), datas[JobClass]), true, (float)Convert.ChangeType(datas[PeopleAssignedRate], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(PeopleAssignedRate, HQLevel), datas[HQLevel], datas[JobClass]), true, (float)Convert.ChangeType(datas[PeopleAssignedRate], typeof(float))),
                    };
                }
            }

            public class ResourceStatusData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string ResourceKind = "Resource Kind";
                public string ResourceAmount = "Resource Amount";
                public string ResourceSource = "Resource Source";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string subCategory = string.Format(subCategoryFormat, datas[ResourceKind], datas[ResourceSource]);

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(ResourceAmount), subCategory), true, (float)Convert.ChangeType(datas[ResourceAmount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(ResourceAmount, datas[HQLevel]), subCategory), true, (float)Convert.ChangeType(datas[ResourceAmount], typeof(float))));

                    return eventDataList;
                }
            }

            public class BuildingInfoData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string BuildingKind = "Building Kind";
                public string BuildingTotalLevel = "Building Total Level";
                public string BuildingTotalAmount = "Building Total Amount";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>
                    {
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(BuildingTotalLevel), datas[BuildingKind]), true, (float)Convert.ChangeType(datas[BuildingTotalLevel], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(BuildingTotalLevel, datas[HQLevel]), datas[BuildingKind]), true, (float)Convert.ChangeType(datas[BuildingTotalLevel], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(BuildingTotalAmount), datas[BuildingKind]), true, (float)Convert.ChangeType(datas[BuildingTotalAmount], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(BuildingTotalAmount, datas[HQLevel]), datas[BuildingKind]), true, (float)Convert.ChangeType(datas[BuildingTotalAmount], typeof(float))),
                    };
                }
            }

            public class RevenueData : DesignEventData
            {
                public string PurchaseItemName = "Purchase Item Name";
                public string PurchaseProductId = "Purchase Product Id";
                public string PurchasePrice = "Purchase Price";
                public string PurchaseCurrencyCode = "currency_code";
                public string PurchaseReciptid = "Pruchase Receipt Id";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    return null;
                }
            }

            public class DiamondSpentData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string DimaondSource = "Where used for Diamond";
                public string DiamondAmount = "Diamond Amount";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>
                    {
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory("Diamond Total Amount")), true, (float)Convert.ChangeType(datas[DiamondAmount], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory("Diamond Total Amount", datas[HQLevel])), true, (float)Convert.ChangeType(datas[DiamondAmount], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(DiamondAmount), datas[DimaondSource]), true, (float)Convert.ChangeType(datas[DiamondAmount], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(DiamondAmount, datas[HQLevel]), datas[DimaondSource]), true, (float)Convert.ChangeType(datas[DiamondAmount], typeof(float))),
                    };
                }
            }

            public class PeopleManagementStatusData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string PeopleManagementStatus = "People Management Status";
                public string PeopleLevel = "People Level";
                public string PeopleJob = "People Job";
                public string PeopleGrade = "People Grade";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string peopleGradeCategory = string.Format(subCategoryFormat, datas[PeopleGrade], datas[PeopleManagementStatus]);
                    string peopleJobCategory = string.Format(subCategoryFormat, datas[PeopleJob], datas[PeopleManagementStatus]);
                    string peopleGradeLevel = string.Format("{0} - Lv {1} - {2}", datas[PeopleGrade], datas[PeopleLevel], datas[PeopleManagementStatus]);
                    string peopleJobLevel = string.Format("{0} - Lv {1} - {2}", datas[PeopleJob], datas[PeopleLevel], datas[PeopleManagementStatus]);

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(PeopleManagementStatus), datas[PeopleManagementStatus])));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(PeopleGrade), peopleGradeCategory)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(PeopleJob), peopleJobCategory)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(PeopleGrade, datas[HQLevel]), peopleGradeCategory)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(PeopleJob, datas[HQLevel]), peopleJobCategory)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(PeopleLevel), PeopleGrade, peopleGradeLevel)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(PeopleLevel), PeopleJob, peopleJobLevel)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(PeopleLevel, datas[HQLevel]), PeopleGrade, peopleGradeLevel)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(PeopleLevel, datas[HQLevel]), PeopleJob, peopleJobLevel)));

                    return eventDataList;
                }
            }

            public class PvPCombatStartData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string DefenderHQLevel = "Defender HQ Level";
                public string ScoutCount = "Scout Count";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>
                    {
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory("PvP Comabat Start"))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory("PvP Comabat Start", datas[HQLevel]))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(ScoutCount)), true, (float)Convert.ChangeType(datas[ScoutCount], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(ScoutCount, datas[HQLevel])), true, (float)Convert.ChangeType(datas[ScoutCount], typeof(float))),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(DefenderHQLevel), datas[DefenderHQLevel])),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(DefenderHQLevel, datas[HQLevel]), datas[DefenderHQLevel])),
                    };
                }
            }

            public class PvPCombatCompleteData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string DefenderHQLevel = "Defender HQ Level";
                public string PvPLevelGap = "PvP Level Gap";
                public string PvPResultStatus = "PvP Result Status";
                public string PvPResultStar = "PvP Result Star";
                public string BalancingVersion = "Balancing Version";


                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string pvpResult = (int)datas[PvPResultStar] > 0 ? win : lose;

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory("PvP Comabat Complete"))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory("PvP Comabat Complete", datas[HQLevel]))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory("PvP Result"), pvpResult)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory("PvP Result", datas[HQLevel]), pvpResult)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(PvPLevelGap)), true, (float)Convert.ChangeType(datas[PvPLevelGap], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(PvPLevelGap, datas[HQLevel])), true, (float)Convert.ChangeType(datas[PvPLevelGap], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(PvPResultStatus), datas[PvPResultStatus])));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(PvPResultStatus, datas[HQLevel]), datas[PvPResultStatus])));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(PvPResultStar), datas[PvPResultStar])));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(PvPResultStar, datas[HQLevel]), datas[PvPResultStar])));

                    return eventDataList;
                }
            }

            public class PvPDamageResult : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string PvPUnitKind = "PvP Unit Kind";
                public string PvPUnitDamange = "PvP Unit Damage";
                public string PvPResultStar = "PvP Result Star";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string subCategory = string.Format(subCategoryFormat, datas[PvPUnitKind], datas[PvPResultStar]);

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(PvPUnitDamange), datas[PvPUnitKind]), true, (float)Convert.ChangeType(datas[PvPUnitDamange], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(PvPUnitDamange, datas[HQLevel]), datas[PvPUnitKind]), true, (float)Convert.ChangeType(datas[PvPUnitDamange], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(PvPResultStar), subCategory)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(PvPResultStar, datas[HQLevel]), subCategory)));

                    return eventDataList;
                }
            }

            public class RevengeCombatStartData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string DefenderHQLevel = "Defender HQ Level";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>
                    {
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(DefenderHQLevel), datas[DefenderHQLevel])),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(DefenderHQLevel, datas[HQLevel]), datas[DefenderHQLevel])),
                    };
                }
            }

            public class RevengeCombatCompleteData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string DefenderHQLevel = "Defender HQ Level";
                public string RevengeLevelGap = "Revenge Level Gap";
                public string RevengeResultStatus = "Revenge Result Status";
                public string RevengeResultStar = "Revenge Result Star";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string revengeResult = (int)datas[RevengeResultStar] > 0 ? win : lose;

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory("Revenge Result"), revengeResult)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory("Revenge Result", datas[HQLevel]), revengeResult)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(RevengeLevelGap)), true, (float)Convert.ChangeType(datas[RevengeLevelGap], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(RevengeLevelGap, datas[HQLevel])), true, (float)Convert.ChangeType(datas[RevengeLevelGap], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(RevengeResultStatus), datas[RevengeResultStatus])));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(RevengeResultStatus, datas[HQLevel]), datas[RevengeResultStatus])));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(RevengeResultStar), datas[RevengeResultStar])));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(RevengeResultStar, datas[HQLevel]), datas[RevengeResultStar])));

                    return eventDataList;
                }
            }

            public class RevengeDamageResult : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string RevengeUnitKind = "Revenge Unit Kind";
                public string RevengeUnitDamange = "Revenge Unit Damage";
                public string RevengeResultStar = "Revenge Result Star";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string subCategory = string.Format(subCategoryFormat, datas[RevengeUnitKind], datas[RevengeResultStar]);

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(RevengeUnitDamange), datas[RevengeUnitKind]), true, (float)Convert.ChangeType(datas[RevengeUnitDamange], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(RevengeUnitDamange, datas[HQLevel]), datas[RevengeUnitKind]), true, (float)Convert.ChangeType(datas[RevengeUnitDamange], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(RevengeResultStar), subCategory)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(RevengeResultStar, datas[HQLevel]), subCategory)));

                    return eventDataList;
                }
            }

            public class AdPerformanceData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string AdEventType = "Ad Event Type";
                public string AdUserAction = "Ad User Action";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string subCategory = string.Format(subCategoryFormat, datas[AdEventType], datas[AdUserAction]);

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], all, subCategory)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], datas[HQLevel], subCategory)));

                    return eventDataList;
                }
            }

            public class ScoutData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string ScoutCategory = "Scout Category";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>
                    {
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], all, datas[ScoutCategory])),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], datas[HQLevel], datas[ScoutCategory])),
                    };
                }
            }

            public class ResourceSpentData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string ResourceKind = "Resource Kind";
                public string ResourceAmount = "Resource Amount";
                public string ResourceLocation = "Location";
                public string IsGain = "Is Gain";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string subCategory = string.Format(subCategoryFormat, datas[ResourceKind], datas[ResourceLocation]);
                    string category = string.Format((bool)datas[IsGain] ? "Gain" : "Use");

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], category, GetAllSubCategory(datas[ResourceKind])), true, (float)Convert.ChangeType(datas[ResourceAmount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], category, GetHQLevelSubCategory(datas[ResourceKind], datas[HQLevel])), true, (float)Convert.ChangeType(datas[ResourceAmount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], category, all, subCategory), true, (float)Convert.ChangeType(datas[ResourceAmount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], category, datas[HQLevel], subCategory), true, (float)Convert.ChangeType(datas[ResourceAmount], typeof(float))));

                    return eventDataList;
                }
            }

            public class ReplayTrackingData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string LogType = "Log Type";
                public string StartReplay = "Start Replay";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string startReplay = (bool)datas[StartReplay] ? "Start" : "End";

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], startReplay, all, datas[LogType])));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], startReplay, datas[HQLevel], datas[LogType])));

                    return eventDataList;
                }
            }

            public class PvERewardData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string StageNumber = "Stage Number";
                public string RewardType = "PvE Combat Reward Type";
                public string RewardAmount = "PvE Combat Reward Amount";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string subCategory = string.Format(subCategoryFormat, datas[StageNumber], datas[RewardType]);

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(RewardAmount), subCategory), true, (float)Convert.ChangeType(datas[RewardAmount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(RewardAmount, datas[HQLevel]), subCategory), true, (float)Convert.ChangeType(datas[RewardAmount], typeof(float))));

                    return eventDataList;
                }
            }

            public class RatingData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string OpenTrigger = "Open Trigger";
                public string UserAction = "User Action";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string subCategory = string.Format(subCategoryFormat, datas[OpenTrigger], datas[UserAction]);

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], all, subCategory)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], datas[HQLevel], subCategory)));

                    return eventDataList;
                }
            }

            public class UIClickData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string UIPath = "UI Path";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>
                    {
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], all, datas[UIPath])),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], datas[HQLevel], datas[UIPath])),
                    };
                }
            }

            public class AdPerformanceRewardData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string AdRewardKind = "Ad Reward Kind";
                public string AdRewardAction = "Ad Reward Action";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string subCategory = string.Format(subCategoryFormat, datas[AdRewardKind], datas[AdRewardAction]);

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(AdRewardKind), datas[AdRewardKind])));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(AdRewardKind, datas[HQLevel]), datas[AdRewardKind])));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(AdRewardAction), datas[AdRewardAction])));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(AdRewardAction, datas[HQLevel]), datas[AdRewardAction])));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory("Ad Reward Data"), subCategory)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory("Ad Reward Data", datas[HQLevel]), subCategory)));

                    return eventDataList;
                }
            }

            public class TutorialCheckPointData : DesignEventData
            {
                public string TutorialSequence = "Tutorial Sequence";
                public string TutorialStep = "Tutorial Step";
                public string TutorialCheckpoint = "Tutorial Checkpoint";
                public string TutorialVersion = "Tutorial Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string subCategory = string.Format("{0} - {1} - {2}", datas[TutorialCheckpoint], datas[TutorialSequence], datas[TutorialStep]);
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[TutorialVersion], subCategory)));

                    return eventDataList;
                }
            }

            public class NumberOfUsedZombieWhenPvPCombatCompleteData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string ZombieKind = "Zombie Kind";
                public string ZombieLevel = "Zombie Level";
                public string UsedZombieAmount = "Used Zombie Amount";
                public string ZombieDataResultStatus = "Zombie Data Result Status";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string resultStatus = (bool)datas[ZombieDataResultStatus] ? win : lose;
                    string subCategory = string.Format(subCategoryFormat, datas[ZombieKind], datas[ZombieLevel]);
                    string subCategory2 = string.Format("{0} - {1} - {2}", datas[ZombieKind], datas[ZombieLevel], resultStatus);

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(UsedZombieAmount), subCategory), true, (float)Convert.ChangeType(datas[UsedZombieAmount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(UsedZombieAmount, datas[HQLevel]), subCategory), true, (float)Convert.ChangeType(datas[UsedZombieAmount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(ZombieDataResultStatus), subCategory2)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(ZombieDataResultStatus, datas[HQLevel]), subCategory2)));

                    return eventDataList;
                }
            }

            public class NumberOfUsedAbilitiesWhenPvPCombatCompleteData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string AbilityKind = "Ability Kind";
                public string AbilityLevel = "Ability Level";
                public string UsedAbilityAmount = "Used Ability Amount";
                public string AbilitiesDataResultStatus = "Abilities Data Result Status";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string resultStatus = (bool)datas[AbilitiesDataResultStatus] ? win : lose;
                    string subCategory = string.Format(subCategoryFormat, datas[AbilityKind], datas[AbilityLevel]);
                    string subCategory2 = string.Format("{0} - {1} - {2}", datas[AbilityKind], datas[AbilityLevel], resultStatus);

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(UsedAbilityAmount), subCategory), true, (float)Convert.ChangeType(datas[UsedAbilityAmount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(UsedAbilityAmount, datas[HQLevel]), subCategory), true, (float)Convert.ChangeType(datas[UsedAbilityAmount], typeof(float))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(AbilitiesDataResultStatus), subCategory2)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(AbilitiesDataResultStatus, datas[HQLevel]), subCategory2)));

                    return eventDataList;
                }
            }

            public class NumberOfRefugeePackagePurchasedData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string ProductKind = "Product Kind";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>
                    {
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(ProductKind), datas[ProductKind])),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(ProductKind, datas[HQLevel]), datas[ProductKind]))
                    };
                }
            }

            public class NewsPopupImpressionData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string NewsPopupID = string.Empty;
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>
                    {
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], all, datas[NewsPopupID])),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], datas[HQLevel], datas[NewsPopupID]))
                    };
                }
            }

            public class NewsPopupTrackingData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string NewsPopupID = string.Empty;
                public string NewsPopupAction = "Action";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string subCategory = string.Format(subCategoryFormat, datas[NewsPopupID], datas[NewsPopupAction]);
                    string type = "Data";

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(NewsPopupAction), datas[NewsPopupAction])));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(NewsPopupAction, datas[HQLevel]), datas[NewsPopupAction])));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(type), subCategory)));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(type, datas[HQLevel]), subCategory)));

                    return eventDataList;
                }
            }

            public class PVERetryTrackingData : DesignEventData
            {
                public string PVEMapName = "Map";
                public string HQLevel = "HQ Level";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    string action = "Pressed";
                    List<DesignEventDataStructure> eventDataList = new List<DesignEventDataStructure>();
                    string subCategory = string.Format(subCategoryFormat, PVEMapName, datas[PVEMapName]);

                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetAllSubCategory(action))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], GetHQLevelSubCategory(action, datas[HQLevel]))));
                    eventDataList.Add(new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], subCategory)));

                    return eventDataList;
                }
            }

            public class PVERetryPromotionTrackingData : DesignEventData
            {
                public string TrackID = "TrackID";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>
                    {
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], datas[TrackID]))
                    };
                }
            }

            public class GuideMissionCompleteData : DesignEventData
            {
                public string MainQuestID = "MainQuestID";
                public string MissionID = "MissionID";
                public string HQLevel = "HQ Level";
                public string WasActiveMission = "WasActiveMission";
                public string Diamonds = "Diamonds";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>
                    {
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], datas[MainQuestID])),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], datas[MissionID])),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], datas[HQLevel])),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], datas[WasActiveMission])),
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], datas[Diamonds]))
                    };
                }
            }

            public class BubbleClickData : DesignEventData
            {
                public string HQLevel = "HQ Level";
                public string BalancingVersion = "Balancing Version";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>
                    {
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], datas[HQLevel]))
                    };
                }
            }

            public class SurvivorBonusData : DesignEventData
            {
                public string BalancingVersion = "Balancing Version";
                public string SiteName = "Site Name";

                public override List<DesignEventDataStructure> GetDataList(string eventName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>()
                    {
                        new DesignEventDataStructure(GetId(eventName, datas[BalancingVersion], datas[SiteName]))
                    };
                }
            }

            public class AutoAssignUsedData : DesignEventData
            {
                public string BalancingVersion = "Balancing Version";
                public string SiteName = "Site Name";

                public override List<DesignEventDataStructure> GetDataList(string evnetName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>()
                    {
                        new DesignEventDataStructure(GetId(evnetName, datas[BalancingVersion], datas[SiteName]))
                    };
                }
            }

            public class PvPAttackData : DesignEventData
            {
                public string BalancingVersion = "Balancing Version";
                public string SiteName = "Site Name";
                public string HQLevel = "HQ Level";

                public override List<DesignEventDataStructure> GetDataList(string evnetName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>()
                    {
                        new DesignEventDataStructure(GetId(evnetName, datas[BalancingVersion], datas[SiteName])),
                        new DesignEventDataStructure(GetId(evnetName, datas[BalancingVersion], datas[HQLevel]))
                    };
                }
            }

            public class ZombieReinforceData : DesignEventData
            {
                public string BalancingVersion = "Balancing Version";
                public string SiteName = "Site Name";
                public string HQLevel = "HQ Level";
                public string zombieUnit = "ZombieUnit";

                public override List<DesignEventDataStructure> GetDataList(string evnetName, Dictionary<string, object> datas)
                {
                    return new List<DesignEventDataStructure>()
                    {
                        new DesignEventDataStructure(GetId(evnetName, datas[BalancingVersion], datas[HQLevel], datas[SiteName], datas[zombieUnit]))
                    };
                }
            }
            #endregion DesignEvent
        }
        #endregion DesignEvent Data

        private static Context context
        {
            get
            {
                return UnityContext.Instance;
            }
        }

        private ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<ILoggerHandler>(true);
            }
        }

        private BootstrapManager bootstrapManager
        {
            get
            {
                return context.GetInstance<BootstrapManager>(true);
            }
        }

        private NetworkManager networkManager
        {
            get
            {
                return context.GetInstance<NetworkManager>(true);
            }
        }

        private TrackingEventListener trackingEventListener
        {
            get
            {
                return TrackingEventListener.Instance;
            }
        }

        private Dictionary<string, Type> dataTypes = new Dictionary<string, Type>();
        private Dictionary<string, GameAnalyticsData.DesignEventData> designEventDatas = new Dictionary<string, GameAnalyticsData.DesignEventData>();

        private bool isUsedAnalytics = true;
        private string gameKey = "YOUR_GAME_KEY";
        private string secretKey = "YOUR_SECRET_KEY";

        private const string purchaseItemType = "Diamond";
        private const string purchaseCartType = "Shop";

        private const int hundredCent = 100;

        private const string productionGameKey = "YOUR_PRODUCTION_GAME_KEY";
        private const string productionSecretKey = "YOUR_PRODUCTION_SECRET_KEY";

        void Start()
        {
            networkManager.AddtionalDataCallback += SetUsedAnalyticsFlag;
            bootstrapManager.OnBootstrapComplete += Initialize;
        }

        private void SetUsedAnalyticsFlag(Dictionary<string, string> additionalData)
        {
            if (additionalData.ContainsKey("AnalyticsUse"))
            {
                bool.TryParse(additionalData["AnalyticsUse"], out isUsedAnalytics);
            }
        }

        private void Initialize()
        {
            if (IsEditor())
            {
                return;
            }

            StartCoroutine(InitializeDelay());
        }

        private IEnumerator InitializeDelay()
        {
            if (Instance != null)
            {
                yield return null;
            }

            Instance = this;

            SetDataType();
            SetDesignEventData();
            RegisterAllEvent();

            CreateObject();
        }

        private void KeySetting()
        {
            if (isUsedAnalytics)
            {
                gameKey = productionGameKey;
                secretKey = productionSecretKey;
            }
        }

        private void GameAnalyticsSetting()
        {
            int index = GameAnalyticsSDK.GameAnalytics.SettingsGA.Platforms.IndexOf(Application.platform);

            GameAnalyticsSDK.GameAnalytics.SettingsGA.UpdateGameKey(index, gameKey);
            GameAnalyticsSDK.GameAnalytics.SettingsGA.UpdateSecretKey(index, secretKey);
            GameAnalyticsSDK.GameAnalytics.SettingsGA.Build.Insert(index, Application.version);
        }

        private void CreateObject()
        {
            if (GameAnalyticsObject != null && transform.Find(GameAnalyticsObject.name))
            {
                return;
            }

            if (GameAnalyticsObject != null)
            {
                var gameAnalyticsGO = Instantiate(GameAnalyticsObject);
                gameAnalyticsGO.name = GameAnalyticsObject.name;
                gameAnalyticsGO.transform.SetParent(transform);
                gameAnalyticsGO.SetActive(true);
            }
        }

        private void SetDataType()
        {
            dataTypes.Add(GameAnalyticsEventName.Tutorial, typeof(GameAnalyticsData.TutorialData));
            dataTypes.Add(GameAnalyticsEventName.PvECombatResult, typeof(GameAnalyticsData.PvECombatResultData));
            dataTypes.Add(GameAnalyticsEventName.CountOfHasZombieWhenPvECombatStart, typeof(GameAnalyticsData.CountOfHasZombieWhenPvECombatStartData));
            dataTypes.Add(GameAnalyticsEventName.NumberOfUsedZombieWhenPvECombatComplete, typeof(GameAnalyticsData.NumberOfUsedZombieWhenPvECombatCompleteData));
            dataTypes.Add(GameAnalyticsEventName.RefugeeAccept, typeof(GameAnalyticsData.RefugeeStatusData));
            dataTypes.Add(GameAnalyticsEventName.RefugeeReject, typeof(GameAnalyticsData.RefugeeStatusData));
            dataTypes.Add(GameAnalyticsEventName.RefugeeBanish, typeof(GameAnalyticsData.RefugeeStatusData));
            dataTypes.Add(GameAnalyticsEventName.DayAssignedStatus, typeof(GameAnalyticsData.AssignedStatusData));
            dataTypes.Add(GameAnalyticsEventName.ResourceGain, typeof(GameAnalyticsData.ResourceStatusData));
            dataTypes.Add(GameAnalyticsEventName.ResourceUsed, typeof(GameAnalyticsData.ResourceStatusData));
            dataTypes.Add(GameAnalyticsEventName.DayBuildingInfo, typeof(GameAnalyticsData.BuildingInfoData));
            dataTypes.Add(GameAnalyticsEventName.Revenue, typeof(GameAnalyticsData.RevenueData));
            dataTypes.Add(GameAnalyticsEventName.DiamondSpent, typeof(GameAnalyticsData.DiamondSpentData));
            dataTypes.Add(GameAnalyticsEventName.PeopleManagementStatus, typeof(GameAnalyticsData.PeopleManagementStatusData));
            dataTypes.Add(GameAnalyticsEventName.PvPCombatStart, typeof(GameAnalyticsData.PvPCombatStartData));
            dataTypes.Add(GameAnalyticsEventName.PvPCombatComplete, typeof(GameAnalyticsData.PvPCombatCompleteData));
            dataTypes.Add(GameAnalyticsEventName.PvPDamageResult, typeof(GameAnalyticsData.PvPDamageResult));
            dataTypes.Add(GameAnalyticsEventName.RevengeCombatStart, typeof(GameAnalyticsData.RevengeCombatStartData));
            dataTypes.Add(GameAnalyticsEventName.RevengeCombatComplete, typeof(GameAnalyticsData.RevengeCombatCompleteData));
            dataTypes.Add(GameAnalyticsEventName.RevengeDamageResult, typeof(GameAnalyticsData.RevengeDamageResult));
            dataTypes.Add(GameAnalyticsEventName.AdPerformance, typeof(GameAnalyticsData.AdPerformanceData));
            dataTypes.Add(GameAnalyticsEventName.Scout, typeof(GameAnalyticsData.ScoutData));
            dataTypes.Add(GameAnalyticsEventName.ResourceSpent, typeof(GameAnalyticsData.ResourceSpentData));
            dataTypes.Add(GameAnalyticsEventName.Replay, typeof(GameAnalyticsData.ReplayTrackingData));
            dataTypes.Add(GameAnalyticsEventName.PvEReward, typeof(GameAnalyticsData.PvERewardData));
            dataTypes.Add(GameAnalyticsEventName.Rating, typeof(GameAnalyticsData.RatingData));
            dataTypes.Add(GameAnalyticsEventName.UIClick, typeof(GameAnalyticsData.UIClickData));
            dataTypes.Add(GameAnalyticsEventName.AdRewardPerformance, typeof(GameAnalyticsData.AdPerformanceRewardData));
            dataTypes.Add(GameAnalyticsEventName.TutorialCheckpoint, typeof(GameAnalyticsData.TutorialCheckPointData));
            dataTypes.Add(GameAnalyticsEventName.NumberOfUsedZombieWhenPvPCombatComplete, typeof(GameAnalyticsData.NumberOfUsedZombieWhenPvPCombatCompleteData));
            dataTypes.Add(GameAnalyticsEventName.NumberOfUsedAbilitiesWhenPvPCombatComplete, typeof(GameAnalyticsData.NumberOfUsedAbilitiesWhenPvPCombatCompleteData));
            dataTypes.Add(GameAnalyticsEventName.NumberOfRefugeePackagePurchased, typeof(GameAnalyticsData.NumberOfRefugeePackagePurchasedData));
            dataTypes.Add(GameAnalyticsEventName.NewsPopup, typeof(GameAnalyticsData.NewsPopupTrackingData));
            dataTypes.Add(GameAnalyticsEventName.NewsPopupImpression, typeof(GameAnalyticsData.NewsPopupImpressionData));
            dataTypes.Add(GameAnalyticsEventName.PVERetry, typeof(GameAnalyticsData.PVERetryTrackingData));
            dataTypes.Add(GameAnalyticsEventName.PVERetryPromotion, typeof(GameAnalyticsData.PVERetryPromotionTrackingData));
            dataTypes.Add(GameAnalyticsEventName.GuideMissionComplete, typeof(GameAnalyticsData.GuideMissionCompleteData));
            dataTypes.Add(GameAnalyticsEventName.GuideMissionBubbleClick, typeof(GameAnalyticsData.BubbleClickData));
            dataTypes.Add(GameAnalyticsEventName.RewardMissionBubbleClick, typeof(GameAnalyticsData.BubbleClickData));
            dataTypes.Add(GameAnalyticsEventName.GuideMissionBubbleFirstClick, typeof(GameAnalyticsData.BubbleClickData));
            dataTypes.Add(GameAnalyticsEventName.RewardMissionBubbleFirstClick, typeof(GameAnalyticsData.BubbleClickData));
            dataTypes.Add(GameAnalyticsEventName.GuideMissionBubbleFirstDisplay, typeof(GameAnalyticsData.BubbleClickData));
            dataTypes.Add(GameAnalyticsEventName.RewardMissionBubbleFirstDisplay, typeof(GameAnalyticsData.BubbleClickData));
            dataTypes.Add(GameAnalyticsEventName.SurvivorBonusReceive, typeof(GameAnalyticsData.SurvivorBonusData));
            dataTypes.Add(GameAnalyticsEventName.AutoAssignUsed, typeof(GameAnalyticsData.AutoAssignUsedData));
            dataTypes.Add(GameAnalyticsEventName.PvPAttackWon, typeof(GameAnalyticsData.PvPAttackData));
            dataTypes.Add(GameAnalyticsEventName.PvPAttackLost, typeof(GameAnalyticsData.PvPAttackData));
            dataTypes.Add(GameAnalyticsEventName.ZombieReinforced, typeof(GameAnalyticsData.ZombieReinforceData));
        }

        private void SetDesignEventData()
        {
            designEventDatas.Add(GameAnalyticsEventName.Tutorial, new GameAnalyticsData.TutorialData());
            designEventDatas.Add(GameAnalyticsEventName.PvECombatResult, new GameAnalyticsData.PvECombatResultData());
            designEventDatas.Add(GameAnalyticsEventName.CountOfHasZombieWhenPvECombatStart, new GameAnalyticsData.CountOfHasZombieWhenPvECombatStartData());
            designEventDatas.Add(GameAnalyticsEventName.NumberOfUsedZombieWhenPvECombatComplete, new GameAnalyticsData.NumberOfUsedZombieWhenPvECombatCompleteData());
            designEventDatas.Add(GameAnalyticsEventName.RefugeeAccept, new GameAnalyticsData.RefugeeStatusData());
            designEventDatas.Add(GameAnalyticsEventName.RefugeeReject, new GameAnalyticsData.RefugeeStatusData());
            designEventDatas.Add(GameAnalyticsEventName.RefugeeBanish, new GameAnalyticsData.RefugeeStatusData());
            designEventDatas.Add(GameAnalyticsEventName.DayAssignedStatus, new GameAnalyticsData.AssignedStatusData());
            designEventDatas.Add(GameAnalyticsEventName.ResourceGain, new GameAnalyticsData.ResourceStatusData());
            designEventDatas.Add(GameAnalyticsEventName.ResourceUsed, new GameAnalyticsData.ResourceStatusData());
            designEventDatas.Add(GameAnalyticsEventName.DayBuildingInfo, new GameAnalyticsData.BuildingInfoData());
            designEventDatas.Add(GameAnalyticsEventName.Revenue, new GameAnalyticsData.RevenueData());
            designEventDatas.Add(GameAnalyticsEventName.DiamondSpent, new GameAnalyticsData.DiamondSpentData());
            designEventDatas.Add(GameAnalyticsEventName.PeopleManagementStatus, new GameAnalyticsData.PeopleManagementStatusData());
            designEventDatas.Add(GameAnalyticsEventName.PvPCombatStart, new GameAnalyticsData.PvPCombatStartData());
            designEventDatas.Add(GameAnalyticsEventName.PvPCombatComplete, new GameAnalyticsData.PvPCombatCompleteData());
            designEventDatas.Add(GameAnalyticsEventName.PvPDamageResult, new GameAnalyticsData.PvPDamageResult());
            designEventDatas.Add(GameAnalyticsEventName.RevengeCombatStart, new GameAnalyticsData.RevengeCombatStartData());
            designEventDatas.Add(GameAnalyticsEventName.RevengeCombatComplete, new GameAnalyticsData.RevengeCombatCompleteData());
            designEventDatas.Add(GameAnalyticsEventName.RevengeDamageResult, new GameAnalyticsData.RevengeDamageResult());
            designEventDatas.Add(GameAnalyticsEventName.AdPerformance, new GameAnalyticsData.AdPerformanceData());
            designEventDatas.Add(GameAnalyticsEventName.Scout, new GameAnalyticsData.ScoutData());
            designEventDatas.Add(GameAnalyticsEventName.ResourceSpent, new GameAnalyticsData.ResourceSpentData());
            designEventDatas.Add(GameAnalyticsEventName.Replay, new GameAnalyticsData.ReplayTrackingData());
            designEventDatas.Add(GameAnalyticsEventName.PvEReward, new GameAnalyticsData.PvERewardData());
            designEventDatas.Add(GameAnalyticsEventName.Rating, new GameAnalyticsData.RatingData());
            designEventDatas.Add(GameAnalyticsEventName.UIClick, new GameAnalyticsData.UIClickData());
            designEventDatas.Add(GameAnalyticsEventName.AdRewardPerformance, new GameAnalyticsData.AdPerformanceRewardData());
            designEventDatas.Add(GameAnalyticsEventName.TutorialCheckpoint, new GameAnalyticsData.TutorialCheckPointData());
            designEventDatas.Add(GameAnalyticsEventName.NumberOfUsedZombieWhenPvPCombatComplete, new GameAnalyticsData.NumberOfUsedZombieWhenPvPCombatCompleteData());
            designEventDatas.Add(GameAnalyticsEventName.NumberOfUsedAbilitiesWhenPvPCombatComplete, new GameAnalyticsData.NumberOfUsedAbilitiesWhenPvPCombatCompleteData());
            designEventDatas.Add(GameAnalyticsEventName.NumberOfRefugeePackagePurchased, new GameAnalyticsData.NumberOfRefugeePackagePurchasedData());
            designEventDatas.Add(GameAnalyticsEventName.NewsPopup, new GameAnalyticsData.NewsPopupTrackingData());
            designEventDatas.Add(GameAnalyticsEventName.NewsPopupImpression, new GameAnalyticsData.NewsPopupImpressionData());
            designEventDatas.Add(GameAnalyticsEventName.PVERetry, new GameAnalyticsData.PVERetryTrackingData());
            designEventDatas.Add(GameAnalyticsEventName.PVERetryPromotion, new GameAnalyticsData.PVERetryPromotionTrackingData());
            designEventDatas.Add(GameAnalyticsEventName.GuideMissionComplete, new GameAnalyticsData.GuideMissionCompleteData());
            designEventDatas.Add(GameAnalyticsEventName.GuideMissionBubbleClick, new GameAnalyticsData.BubbleClickData());
            designEventDatas.Add(GameAnalyticsEventName.RewardMissionBubbleClick, new GameAnalyticsData.BubbleClickData());
            designEventDatas.Add(GameAnalyticsEventName.GuideMissionBubbleFirstClick, new GameAnalyticsData.BubbleClickData());
            designEventDatas.Add(GameAnalyticsEventName.RewardMissionBubbleFirstClick, new GameAnalyticsData.BubbleClickData());
            designEventDatas.Add(GameAnalyticsEventName.GuideMissionBubbleFirstDisplay, new GameAnalyticsData.BubbleClickData());
            designEventDatas.Add(GameAnalyticsEventName.RewardMissionBubbleFirstDisplay, new GameAnalyticsData.BubbleClickData());
            designEventDatas.Add(GameAnalyticsEventName.SurvivorBonusReceive, new GameAnalyticsData.SurvivorBonusData());
            designEventDatas.Add(GameAnalyticsEventName.AutoAssignUsed, new GameAnalyticsData.AutoAssignUsedData());
            designEventDatas.Add(GameAnalyticsEventName.PvPAttackWon, new GameAnalyticsData.PvPAttackData());
            designEventDatas.Add(GameAnalyticsEventName.PvPAttackLost, new GameAnalyticsData.PvPAttackData());
            designEventDatas.Add(GameAnalyticsEventName.ZombieReinforced, new GameAnalyticsData.ZombieReinforceData());
        }

        private void RegisterAllEvent(bool isRegister = true)
        {
            RegisterEvent(TrackingEventType.OnTutorialStep, GameAnalyticsEventName.Tutorial, isRegister);
            RegisterEvent(TrackingEventType.OnPveCombatResult, GameAnalyticsEventName.PvECombatResult, isRegister);
            RegisterEvent(TrackingEventType.OnZombieCorpsCountForCombatStart, GameAnalyticsEventName.CountOfHasZombieWhenPvECombatStart, isRegister);
            RegisterEvent(TrackingEventType.OnNumberOfUsedZombies, GameAnalyticsEventName.NumberOfUsedZombieWhenPvECombatComplete, isRegister);
            RegisterEvent(TrackingEventType.OnRefugeeAccept, GameAnalyticsEventName.RefugeeAccept, isRegister);
            RegisterEvent(TrackingEventType.OnRefugeeReject, GameAnalyticsEventName.RefugeeReject, isRegister);
            RegisterEvent(TrackingEventType.OnRefugeeBanish, GameAnalyticsEventName.RefugeeBanish, isRegister);
            RegisterEvent(TrackingEventType.OnDayAssignedStatus, GameAnalyticsEventName.DayAssignedStatus, isRegister);
            RegisterEvent(TrackingEventType.OnResourceGain, GameAnalyticsEventName.ResourceGain, isRegister);
            RegisterEvent(TrackingEventType.OnResourceUsed, GameAnalyticsEventName.ResourceUsed, isRegister);
            RegisterEvent(TrackingEventType.OnDayBuildingInfo, GameAnalyticsEventName.DayBuildingInfo, isRegister);
            RegisterEvent(TrackingEventType.OnInAppPurchase, GameAnalyticsEventName.Revenue, isRegister);
            RegisterEvent(TrackingEventType.OnDiamondSpent, GameAnalyticsEventName.DiamondSpent, isRegister);
            RegisterEvent(TrackingEventType.OnPeopleManagementStatus, GameAnalyticsEventName.PeopleManagementStatus, isRegister);
            RegisterEvent(TrackingEventType.OnPvPCombatStart, GameAnalyticsEventName.PvPCombatStart, isRegister);
            RegisterEvent(TrackingEventType.OnPvPCombatComplete, GameAnalyticsEventName.PvPCombatComplete, isRegister);
            RegisterEvent(TrackingEventType.OnPvPDamageResult, GameAnalyticsEventName.PvPDamageResult, isRegister);
            RegisterEvent(TrackingEventType.OnRevengeCombatStart, GameAnalyticsEventName.RevengeCombatStart, isRegister);
            RegisterEvent(TrackingEventType.OnRevengeCombatComplete, GameAnalyticsEventName.RevengeCombatComplete, isRegister);
            RegisterEvent(TrackingEventType.OnRevengeDamageResult, GameAnalyticsEventName.RevengeDamageResult, isRegister);
            RegisterEvent(TrackingEventType.OnAdPerformance, GameAnalyticsEventName.AdPerformance, isRegister);
            RegisterEvent(TrackingEventType.OnScout, GameAnalyticsEventName.Scout, isRegister);
            RegisterEvent(TrackingEventType.OnResourceSpent, GameAnalyticsEventName.ResourceSpent, isRegister);
            RegisterEvent(TrackingEventType.OnReplay, GameAnalyticsEventName.Replay, isRegister);
            RegisterEvent(TrackingEventType.OnPvEReward, GameAnalyticsEventName.PvEReward, isRegister);
            RegisterEvent(TrackingEventType.OnRating, GameAnalyticsEventName.Rating, isRegister);
            RegisterEvent(TrackingEventType.OnUIClick, GameAnalyticsEventName.UIClick, isRegister);
            RegisterEvent(TrackingEventType.OnAdRewardPerformance, GameAnalyticsEventName.AdRewardPerformance, isRegister);
            RegisterEvent(TrackingEventType.OnTutorialCheckpoint, GameAnalyticsEventName.TutorialCheckpoint, isRegister);
            RegisterEvent(TrackingEventType.OnNumberOfUsedZombieWhenPvPCombatComplete, GameAnalyticsEventName.NumberOfUsedZombieWhenPvPCombatComplete, isRegister);
            RegisterEvent(TrackingEventType.OnNumberOfUsedAbilitiesWhenPvPCombatComplete, GameAnalyticsEventName.NumberOfUsedAbilitiesWhenPvPCombatComplete, isRegister);
            RegisterEvent(TrackingEventType.OnNumberOfRefugeePackagePurchased, GameAnalyticsEventName.NumberOfRefugeePackagePurchased, isRegister);
            RegisterEvent(TrackingEventType.OnNewsPopup, GameAnalyticsEventName.NewsPopup, isRegister);
            RegisterEvent(TrackingEventType.OnNewsPopupImp, GameAnalyticsEventName.NewsPopupImpression, isRegister);
            RegisterEvent(TrackingEventType.OnPVERetryButton, GameAnalyticsEventName.PVERetry, isRegister);
            RegisterEvent(TrackingEventType.OnPVERetryPromotion, GameAnalyticsEventName.PVERetryPromotion, isRegister);
            RegisterEvent(TrackingEventType.OnGuideMissionComplete, GameAnalyticsEventName.GuideMissionComplete, isRegister);
            RegisterEvent(TrackingEventType.OnGuideMissionBubbleClick, GameAnalyticsEventName.GuideMissionBubbleClick, isRegister);
            RegisterEvent(TrackingEventType.OnRewardMissionBubbleClick, GameAnalyticsEventName.RewardMissionBubbleClick, isRegister);
            RegisterEvent(TrackingEventType.OnGuideMissionBubbleFirstClick, GameAnalyticsEventName.GuideMissionBubbleFirstClick, isRegister);
            RegisterEvent(TrackingEventType.OnRewardMissionBubbleFirstClick, GameAnalyticsEventName.RewardMissionBubbleFirstClick, isRegister);
            RegisterEvent(TrackingEventType.OnGuideMissionBubbleFirstDisplay, GameAnalyticsEventName.GuideMissionBubbleFirstDisplay, isRegister);
            RegisterEvent(TrackingEventType.OnRewardMissionBubbleFirstDisplay, GameAnalyticsEventName.RewardMissionBubbleFirstDisplay, isRegister);
            RegisterEvent(TrackingEventType.OnSurvivorBonusReceive, GameAnalyticsEventName.SurvivorBonusReceive, isRegister);
            RegisterEvent(TrackingEventType.OnAutoAssignUsed, GameAnalyticsEventName.AutoAssignUsed, isRegister);
            RegisterEvent(TrackingEventType.OnPvPAttackWon, GameAnalyticsEventName.PvPAttackWon, isRegister);
            RegisterEvent(TrackingEventType.OnPvPAttackLost, GameAnalyticsEventName.PvPAttackLost, isRegister);
            RegisterEvent(TrackingEventType.OnZombieReinforced, GameAnalyticsEventName.ZombieReinforced, isRegister);
        }

        private void RegisterEvent(TrackingEventType eventType, string eventName, bool isRegister)
        {
            if (isRegister)
            {
                trackingEventListener.AddTrackingEvent(eventType, GetEventAction(eventName));
            }
            else
            {
                trackingEventListener.RemoveTrackingEvent(eventType, GetEventAction(eventName));
            }
        }

        private Action<object[]> GetEventAction(string eventName)
        {
            Action<object[]> currentAction = null;

            switch (eventName)
            {
                case GameAnalyticsEventName.Revenue:
                    {
                        currentAction = (parameters) =>
                        {
                            PushBusinessEvent(eventName, parameters);
                        };
                    }
                    break;
                default:
                    {
                        currentAction = (parameters) =>
                        {
                            PushDesignEvent(eventName, parameters);
                        };
                    }
                    break;
            }

            return currentAction;
        }

        private void PushBusinessEvent(string eventName, object[] parameters)
        {
            var dataParameters = GetParameters(eventName, parameters);

            if (dataParameters == null)
            {
                return;
            }

            switch (eventName)
            {
                case GameAnalyticsEventName.Revenue:
                    {
                        GameAnalyticsData.RevenueData revenueData = (GameAnalyticsData.RevenueData)designEventDatas[eventName];
                        break;
                    }
            }
        }

        private void PushDesignEvent(string eventName, object[] parameters)
        {
            var dataParameters = GetParameters(eventName, parameters);
            GameAnalyticsData.DesignEventData eventData = designEventDatas[eventName];
            var eventDataList = eventData.GetDataList(eventName, dataParameters);

            if (eventDataList == null)
            {
                return;
            }

            for (int i = 0; i < eventDataList.Count; ++i)
            {
            }
        }

        private Dictionary<string, object> GetParameters(string eventName, object[] parameters)
        {
            Dictionary<string, object> callParameters = new Dictionary<string, object>();
            Type dataType = dataTypes[eventName];

            if (dataType != null)
            {
                var dataFields = dataType.GetFields();

                for (int i = 0; i < dataFields.Length; ++i)
                {
                    string convertedKey = GameAnalyticsData.GetParameterName(dataType, eventName, dataFields[i]);
                    callParameters.Add(convertedKey, parameters[i]);
                }
            }

            return callParameters;
        }

        private int ConvertDollarToCent(float dollar)
        {
            dollar = dollar * hundredCent;
            return DataUtil.CastFloatToInt(dollar);
        }

        private bool IsEditor()
        {
#if UNITY_EDITOR
            return true;
#else
            return false;
#endif
        }
    }
}
