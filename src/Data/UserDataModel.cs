/*
 * The full saved state of one player: resources, structures, timers, refugees, trucks, battle log,
 * missions, ads and more, serialized with Json.NET. DecompressUserData builds it from compressed
 * JSON and attaches separately compressed site recovery data, falling back to empty recovery data.
 * GetAllStructures walks buildings, nature objects and the two wall ends together and feeds a
 * lazily built id lookup; assignments have their own lazy lookup. Both lookups are built on first
 * request and do not follow later list changes until their Update method runs again.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class UserDataModel
    {
        public string Name;
        public string Language;
        public string DeviceToken;
        public int Supply;
        public int Gas;
        public int Diamond;
        public int ZChemical;
        public int Trophy;
        public ShieldUserData Shield;
        /// <summary>
        /// Buildings and Nature start empty; together with the wall ends they make up what
        /// GetAllStructures yields.
        /// </summary>
        public List<StructureUserData> Buildings = new List<StructureUserData>();
        public List<StructureUserData> Nature = new List<StructureUserData>();
        /// <summary>
        /// Either wall end may be null; GetAllStructures skips it then.
        /// </summary>
        public StructureUserData WestWallEnd;
        public StructureUserData SouthWallEnd;
        public string SiteName;
        public List<TimerEvent> TimerEvents = new List<TimerEvent>();
        public List<string> Abilities = new List<string>();
        public List<string> Zombies = new List<string>();
        public List<CollectionRecord> CollectionRecords = new List<CollectionRecord>();

        public List<string> Refugees = new List<string>();
        public List<RefugeeArrivalData> RefugeeArrivals = new List<RefugeeArrivalData>();
        public List<AssignmentUserData> Assignments = new List<AssignmentUserData>();

        public List<CargoTruckUserData> CargoTrucks = new List<CargoTruckUserData>();
        public List<AccommodationData> Accommodations = new List<AccommodationData>();

        public List<CompletionRecord> Completions = new List<CompletionRecord>();
        public List<BattleLogRecord> BattleLog = new List<BattleLogRecord>();

        public List<BunkerUserData> BunkersUserData = new List<BunkerUserData>();

        public List<SiteZombie> ZombiesOnSite = new List<SiteZombie>();
        public List<AchievementRecord> AchievementData = new List<AchievementRecord>();

        public int ZombieRewardIndex;
        public DateTime ZombieLastArrivedTime;

        public int InsideObstaclesRemoved;
        public MissionUserData ActiveMission;

        public List<string> TutorialFlags = new List<string>();

        public List<AdvertisementUserData> ImplementedAd = new List<AdvertisementUserData>();

        public AdvertisementInfoUserData AdInfoUserData = new AdvertisementInfoUserData();

        public bool FacebookLike;
        public bool IsFacebookConnected;

        public bool RatingAppStore;

        public bool HasMadeCashPurchase;

        /// <summary>
        /// JsonIgnore keeps WarTruck out of the saved JSON, so it is null after DecompressUserData.
        /// </summary>
        [JsonIgnore]
        public string WarTruck;

        /// <summary>
        /// Kept out of the user JSON; DecompressUserData fills it from its own compressed string.
        /// </summary>
        [JsonIgnore]
        public SiteRecoveryData RecoveryData;

        public LeagueData LeagueData;

        public SurvivorBonusUserData SurvivorBonusData;

        public List<GuideMissionUserData> GuideMissionData = new List<GuideMissionUserData>();

        public List<AccomplishedActionData.AccomplishedActionType> AccomplishedActions = new List<AccomplishedActionData.AccomplishedActionType>();

        /// <summary>
        /// Lookups derived from the lists above, null until first requested.
        /// </summary>
        private Dictionary<string, StructureUserData> allStructuresById;
        private Dictionary<string, AssignmentUserData> assignmentsById;

        public UserDataModel()
        {
            this.LeagueData = new LeagueData();
            this.SurvivorBonusData = new SurvivorBonusUserData();
        }

        private static Context context { get { return MainContext.Instance; } }
        /// <summary>
        /// Instance property that resolves the logger from the main context on each use.
        /// </summary>
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }

        /// <summary>
        /// Errors while decoding compressedUserData are not caught here, while a null, empty or
        /// unreadable recovery string only leaves empty recovery data.
        /// </summary>
        public static UserDataModel DecompressUserData(string compressedUserData, string compressedSiteRecoveryData = null)
        {
            var userData = CompressionUtil.DecompressJsonObject<UserDataModel>(compressedUserData);

            // Default used when no recovery string is given or it cannot be read.
            var siteRecoveryData = new SiteRecoveryData();
            if (!string.IsNullOrEmpty(compressedSiteRecoveryData))
            {
                try
                {
                    var loadedRecoveryData = CompressionUtil.DecompressJsonObject<SiteRecoveryData>(compressedSiteRecoveryData);
                    if (loadedRecoveryData != null)
                    {
                        // Loaded recovery data may hold null lists; they become empty before use.
                        loadedRecoveryData.InitNullFields();
                        siteRecoveryData = loadedRecoveryData;
                    }
                }
                catch (Exception)
                {
                    // keep the empty recovery data in the case of any error
                }
            }
            // RecoveryData is JsonIgnore'd, so it is set here after deserialization rather than
            // read from the user JSON.
            userData.RecoveryData = siteRecoveryData;

            return userData;
        }

        /// <summary>
        /// <para>Returns all structures (buildings, nature objects and walls) in a straight-forward
        /// enumerable.</para>
        /// </summary>
        public IEnumerable<StructureUserData> GetAllStructures()
        {
            // Order is all buildings, then all nature, then the west and south wall ends when
            // present; 3 buildings, 2 nature objects and one wall end yield 6 items.
            for (var i = 0; i < Buildings.Count; ++i)
            {
                yield return Buildings[i];
            }

            for (var i = 0; i < Nature.Count; ++i)
            {
                yield return Nature[i];
            }

            if (WestWallEnd != null)
                yield return WestWallEnd;

            if (SouthWallEnd != null)
                yield return SouthWallEnd;
        }

        /// <summary>
        /// Counts obstacles already removed plus those still being removed, one per ObjectRemoval
        /// timer; 4 removed and 2 pending removals give 6.
        /// </summary>
        public int GetRemovedObstaclesCount()
        {
            var result = this.InsideObstaclesRemoved;
            for (int i=0; i<this.TimerEvents.Count; i++)
            {
                result += this.TimerEvents[i].Type == TimerEvent.EventType.ObjectRemoval ? 1 : 0;
            }
            return result;
        }

        /// <summary>
        /// Builds the cache only when it has never been built; later changes to the structure lists
        /// show up only after UpdateStructureByIdCache runs.
        /// </summary>
        public Dictionary<string, StructureUserData> GetStructuresByIdCache()
        {
            if (this.allStructuresById == null)
            {
                UpdateStructureByIdCache();
            }

            return this.allStructuresById;
        }

        /// <summary>
        /// <para>Build or rebuild the structures by ID dictionary, which is used to
        /// reference structures by their unique IDs.</para>
        /// </summary>
        public void UpdateStructureByIdCache()
        {
            // A fresh dictionary each time, so structures removed since the last build drop out.
            this.allStructuresById = new Dictionary<string, StructureUserData>();
            foreach (var structure in this.GetAllStructures())
            {
                // On a repeated id the first structure in enumeration order wins and later ones
                // are only logged; a building and a nature object sharing an id map to the
                // building.
                if (!this.allStructuresById.ContainsKey(structure.Id))
                {
                    this.allStructuresById.Add(structure.Id, structure);
                }
                else
                {
                    this.logger.LogWarning("Repeated structure ID: " + structure.Id);
                }
            }
        }

        /// <summary>
        /// Built lazily like the structure cache and equally stale after Assignments changes until
        /// UpdateAssignmentsByIdCache runs.
        /// </summary>
        public Dictionary<string, AssignmentUserData> GetAssignmentsById()
        {
            if (this.assignmentsById == null)
            {
                UpdateAssignmentsByIdCache();
            }

            return this.assignmentsById;
        }

        public void UpdateAssignmentsByIdCache()
        {
            this.assignmentsById = new Dictionary<string, AssignmentUserData>();
            for (int i = 0; i < this.Assignments.Count; ++i)
            {
                // Unlike the structure cache, duplicates are not skipped: Add throws
                // ArgumentException on a repeated Id and ArgumentNullException on a null one,
                // leaving the cache partly filled.
                this.assignmentsById.Add(this.Assignments[i].Id, this.Assignments[i]);
            }
        }
    }
}
