/*
 * Keeps the local player's user data model and the rules that act on it: loading and saving it as
 * JSON under the app's persistent data path, rebuilding fresh starting data when no readable save
 * exists, and post-processing every loaded, reset or copied model. It also tracks shield timing
 * and the survivor-bonus star cycle, which a task-manager update hook polls every tick. Small
 * PlayerPrefs stores hold news-popup suppression, a queue of newcomer names and a first-sign-in
 * flag. Each service is fetched from the main context on every access rather than cached. Until
 * BootstrapLoadLocalUserData or ResetUserData has run, localUserData is null, so accessors that
 * read it fail.
 */
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Obbenor.Game.Core
{
    public class UserDataManager : ISingleton
    {
        /// <summary>
        /// The model that the parameterless accessors, name handling and save paths act on;
        /// LoadLocalUserData, ResetUserData and SetLocalUserData replace it.
        /// </summary>
        private UserDataModel localUserData;

        public const string UserDataPersistentFileName = "UserData.json";
        private const string FirstSignInKey = "FirstSignIn";
        /// <summary>
        /// Stores how many newcomer names are queued; each name itself lives under
        /// NewComersStringKey plus its zero-based index.
        /// </summary>
        private const string NewComersCountKey = "NEW_COMERS_COUNT_KEY_";
        private const string NewComersStringKey = "NEW_COMERS_STRING_KEY_";

        /// <summary>
        /// Public delegate fields rather than events: every invoke below checks them for null
        /// first, and any subscriber can overwrite the whole list with a plain assignment.
        /// </summary>
        public Action OnShieldUpdated;
        public Action<UserDataModel> OnSurvivorBonusCompleted;
        public Action OnSurvivorBonusReady;
        public Action OnNameSet;

        // Battle Log
        List<BattleLogRecord> newBattleLogEntries = new List<BattleLogRecord>();

        // Under Attack
        public UnderAttackData UnderAttackState;

        // Upgraded HQ
        public bool HQUpgraded;
        /// <summary>
        /// InitializeHQUpgrade clears this name and the HQUpgraded flag; nothing else in this class
        /// reads or sets them.
        /// </summary>
        public string UpgradedHQName;

        /// <summary>
        /// Set when the star target is reached and cleared only once CompleteSurvivorBonus pays
        /// out; while it is set, the update loop raises no ready notice.
        /// </summary>
        private bool mCompletedSurvivorBonus;
        /// <summary>
        /// Starts true, so if the bonus is already active at startup no ready notice fires until a
        /// cooldown has passed and activation is crossed again.
        /// </summary>
        private bool mSurvivorBonusUpdated = true;

        /// <summary>
        /// This and the service properties below resolve through MainContext on each access, so
        /// they always return whatever instance is registered at call time.
        /// </summary>
        private static Context context
        {
            get
            {
                return MainContext.Instance;
            }
        }

        private ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<ILoggerHandler>();
            }
        }

        private LockManager lockManager
        {
            get
            {
                return context.GetInstance<LockManager>();
            }
        }

        private TimerManager timerManager
        {
            get
            {
                return context.GetInstance<TimerManager>();
            }
        }

        private IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>();
            }
        }

        private UserRefugeeManager userRefugeeManager
        {
            get
            {
                return context.GetInstance<UserRefugeeManager>();
            }
        }

        private UserSiteManager userSiteManager
        {
            get
            {
                return context.GetInstance<UserSiteManager>();
            }
        }

        private CurrencyManager currencyManager
        {
            get
            {
                return context.GetInstance<CurrencyManager>();
            }
        }

        private ApoRandom apoRandom
        {
            get
            {
                return context.GetInstance<ApoRandom>();
            }
        }

        private ITimeSource timeSource
        {
            get
            {
                return context.GetInstance<ITimeSource>();
            }
        }

        private TaskManager taskManager
        {
            get
            {
                return context.GetInstance<TaskManager>();
            }
        }

        /// <summary>
        /// Set to true only by ResetUserData; a save that loads successfully leaves it false.
        /// </summary>
        public bool IsCreated { get; private set; }

        /// <summary>
        /// Hooked onto the task manager's update event by BootstrapLoadLocalUserData and called
        /// with whatever model that event passes in.
        /// </summary>
        private void Update(UserDataModel userData)
        {
            UpdateSurvivorBonus(userData);
        }

        public string GetName()
        {
            return localUserData.Name;
        }

        /// <summary>
        /// A result of 0 is treated as success. With skipServerCommand no command is sent and the
        /// callbacks run at once with result 0.
        /// </summary>
        public void SetName(string name, Action<string, int> callback = null, bool skipServerCommand = false)
        {
            // Delegate combination puts the internal handler first, so local data already carries
            // the new name when the caller's callback runs; a null caller callback leaves only the
            // internal one.
            callback = OnSetNameCallback + callback;

            if (!skipServerCommand)
            {
                SetNameCommand command = new SetNameCommand(name, callback);
                command.Send();
            }
            else
            {
                callback(name, 0);
            }
        }

        /// <summary>
        /// Runs before localUserData.Name changes, because each battle-log match compares against
        /// the old name; on a nonzero result nothing changes.
        /// </summary>
        private void OnSetNameCallback(string newName, int result)
        {
            if (result == 0)
            {
                // When one record has the old name as both attacker and opponent, only the
                // attacker is renamed, because of the else-if.
                for (int i = 0; i < localUserData.BattleLog.Count; i++)
                {
                    if (localUserData.BattleLog[i].AttackerName == localUserData.Name)
                    {
                        localUserData.BattleLog[i].AttackerName = newName;
                    }
                    else if (localUserData.BattleLog[i].OpponentUserName == localUserData.Name)
                    {
                        localUserData.BattleLog[i].OpponentUserName = newName;
                    }
                }

                localUserData.Name = newName;

                if (OnNameSet != null)
                {
                    OnNameSet();
                }
            }
        }

        public bool CheckDefaultUserName()
        {
            return CheckDefaultUserName(localUserData.Name);
        }

        /// <summary>
        /// Returns false when no starting data is found under "InitialUserData", so a missing table
        /// reads as "not the default name".
        /// </summary>
        public bool CheckDefaultUserName(string userName)
        {
            NewUserStartingData startingData = staticData.GetFirstDataComponent<NewUserStartingData>("InitialUserData", false);

            if (startingData == null)
            {
                return false;
            }

            return (userName == startingData.StartingData.Name);
        }

        /// <summary>
        /// Returns false when the name contains a space and true otherwise, so true means
        /// acceptable despite the method's name.
        /// </summary>
        public bool CheckInvalidUserName(string userName)
        {
            bool isValid = true;

            if (userName.Contains(" "))
            {
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Must run once during bootstrap. Both branches end in NotifyBootstrapStepComplete: the
        /// reset branch reaches it through OnUserDataReset after the new data is saved.
        /// </summary>
        public void BootstrapLoadLocalUserData()
        {
            taskManager.OnUpdate += Update;

            // A save that loads but has an empty name is treated as missing, and fresh starting
            // data replaces it.
            if(!LoadLocalUserData(UserDataPersistentFileName) || string.IsNullOrEmpty(localUserData.Name))
            {
                // Load new user data
                ResetUserData(OnUserDataReset);
            }
            else
            {
                // Complete Bootstrap
                MainContext.Instance.GetInstance<BootstrapManager>().NotifyBootstrapStepComplete();
            }
        }

        private void OnUserDataReset()
        {
            MainContext.Instance.GetInstance<BootstrapManager>().NotifyBootstrapStepComplete();
        }

        public bool UserDataFileExists(string fileName)
        {
			string filePath = GetUserDataPersistentPath() + fileName;

            return File.Exists(filePath);
        }

        /// <summary>
        /// Returns true only after the file is read, deserialized and post-processed. A missing
        /// file returns false and leaves localUserData as it was.
        /// </summary>
        public bool LoadLocalUserData(string fileName = "")
        {
			string filePath = GetUserDataPersistentPath() + fileName;

            if (File.Exists(filePath))
            {
                // We have some local user data that we can load.

                try
                {
                    string json = File.ReadAllText(filePath);
                    // localUserData is assigned before post-processing, so if PostProcessUserData
                    // throws, the new model stays in place even though the method returns false.
                    localUserData = GetDataModelFromJson(json);
                    PostProcessUserData(localUserData);
                    return true;
                }
                catch(Exception e)
                {
                    // Any failure reading or processing the file deletes it, so the next bootstrap
                    // falls back to fresh starting data.
                    logger.LogError("Exception while loading local user data: " + e.Message);

                    // If we can't deserialize the file then delete for this version;
                    File.Delete(filePath);
                    
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Populates a newly constructed model, so fields absent from the JSON keep the values that
        /// UserDataModel's constructor gives them.
        /// </summary>
        public UserDataModel GetDataModelFromJson(string json)
        {
            UserDataModel outPutData = new UserDataModel();

            JsonConvert.PopulateObject(json, outPutData, GetJsonSettings()); 

            // Old-format saves have neither wall end but do have buildings; a save with no
            // buildings is never migrated.
            if (outPutData.SouthWallEnd == null && outPutData.WestWallEnd == null && outPutData.Buildings.Count > 0)
            {
                MigrateUserDataToTwoWallSystem(outPutData);
            }

            return outPutData;
        }

        public void SetLocalUserData(UserDataModel userData)
        {
            localUserData = userData;
        }

        public string GetUserDataJson(UserDataModel userDataModel)
        {
            // Writes with the same type-name settings that GetDataModelFromJson reads with, so
            // saved files round-trip their concrete object types.
            return JsonConvert.SerializeObject(userDataModel, Formatting.Indented, GetJsonSettings());
        }

        public void SaveLocalUserData()
        {
            SaveLocalUserData(UserDataPersistentFileName);
        }

        public void SaveLocalUserData(string fileName)
        {
            string json = GetUserDataJson(localUserData);

            string filePath = GetUserDataPersistentPath() + fileName;

            // Overwrites the whole file each time; nothing else is kept alongside it.
            File.WriteAllText(filePath, json);
        }

        /// <summary>
        /// Order matters: station cache cleared, new player data built, every starting building's
        /// upgrade completed at the current game time, post-processing, then the save to disk and
        /// finally the optional callback.
        /// </summary>
        public void ResetUserData(Action OnDataReset = null)
        {
            userRefugeeManager.ClearCachedStationData();
            IsCreated = true;

            localUserData = DataUtil.GetNewPlayerData();

            // Completes each building's upgrade through the site manager at the current game time,
            // with its last argument set to true.
            for (int i= 0; i < localUserData.Buildings.Count; i++)
            {
                userSiteManager.CompleteBuildingUpgrade(localUserData.Buildings[i].Id, localUserData.Buildings[i].ObjectName, GlobalManager.Instance.GetTime(), true);
            }

            PostProcessUserData(localUserData);
            
            // Save User Data to Init.
            SaveLocalUserData();

            if(OnDataReset != null)
            {
                OnDataReset();
            }
        }

        public string GetUserDataPersistentPath()
        {
            return Application.persistentDataPath + "/";
        }

        private JsonSerializerSettings GetJsonSettings()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();

            // Objects carry a type name in the JSON, which lets derived types be rebuilt on load;
            // both save and load need this same setting.
            settings.TypeNameHandling = TypeNameHandling.Objects;

            return settings;
        }

        /// <summary>
        /// The attack count goes up before SetShield runs. If the shield has already expired,
        /// SetShield resets the count to 0, so this increment is lost.
        /// </summary>
        public void SetShieldPenalty(UserDataModel userData, TimeSpan penaltyTime)
        {
            userData.Shield.AttackCount++;

            SetShield(userData, penaltyTime);
        }

        /// <summary>
        /// An active shield is extended from its current end, for example expiry at now+1h plus 2h
        /// gives now+3h; an expired one starts from now and clears the attack count.
        /// </summary>
        public void SetShield(UserDataModel userData, TimeSpan duration)
        {
            if (userData.Shield.ExpirationTime > GlobalManager.Instance.GetTime())
            {
                userData.Shield.ExpirationTime = userData.Shield.ExpirationTime + duration;
            }
            else
            {
                userData.Shield.AttackCount = 0; // Reset Attack count because our shield is over.
                userData.Shield.ExpirationTime = GlobalManager.Instance.GetTime() + duration;
            }

            // The server command carries only the added duration, not the expiry time computed
            // locally.
            ChangeShieldCommand command = new ChangeShieldCommand(duration);
            command.Send();

            if (OnShieldUpdated != null)
            {
                OnShieldUpdated();
            }
        }

        /// <summary>
        /// The comparison is strict, so a shield that expires exactly at the current time counts as
        /// off.
        /// </summary>
        public bool CheckShield(UserDataModel userData)
        {
            if (userData.Shield.ExpirationTime > GlobalManager.Instance.GetTime())
            {
                return true;
            }

            return false;
        }

        public DateTime GetShieldExpirationDate(UserDataModel userData)
        {
            return userData.Shield.ExpirationTime;
        }

        /// <summary>
        /// GetBunkerUserData returns null when no bunker has this structure id, since List.Find
        /// yields the default value on no match.
        /// </summary>
        public void SetBunkerApplyTime(UserDataModel userData, string structureId, TimeSpan timeAmount)
        {
            BunkerUserData bunkerUserData = GetBunkerUserData(userData, structureId);
            bunkerUserData.AppliedTime = bunkerUserData.AppliedTime + timeAmount;
        }

        /// <summary>
        /// Clears all nature objects, applies the "PlayerDefault" site settings, then moves the
        /// quarantine station to the west wall end's grid position and logs a warning naming the
        /// user.
        /// </summary>
        public void MigrateUserDataToTwoWallSystem(UserDataModel userData)
        {
            // Remove trees
            userData.Nature.Clear();

            // Set user site defaults
            DataUtil.SetUserInSite(userData, "PlayerDefault");

            // Convert old map data
            StructureUserData quarantineStation = userData.Buildings.Find(building => building.HasTag(StructureTag.QuarantineStation));
            quarantineStation.GridPosX = userData.WestWallEnd.GridPosX;
            quarantineStation.GridPosY = userData.WestWallEnd.GridPosY;

            logger.LogWarning(string.Format("Data for user {0} was migrated from old version", userData.Name));
        }

        /// <summary>
        /// Returns the number of people assigned to the construction building, or 0 when there is
        /// no matching assignment.
        /// </summary>
        public int GetArchitectsAssignedCount(UserDataModel userData)
        {
            int assignedArchitects = 0;
            string architectBuildingId = string.Empty;

            // Scans every structure and keeps the last one tagged AllowsConstruction. With no such
            // structure the id stays empty, so only an assignment with an empty Id could match.
            foreach (StructureUserData structureData in userData.GetAllStructures())
            {
                if (structureData.HasTag(StructureTag.AllowsConstruction))
                {
                    architectBuildingId = structureData.Id;
                }
            }

            // Does not stop at a match, so if several assignments share the id, the last one's
            // count wins.
            for (int i = 0; i < userData.Assignments.Count; i++)
            {
                AssignmentUserData assignmentUserData = userData.Assignments[i];

                if (assignmentUserData.Id == architectBuildingId)
                {
                    assignedArchitects = assignmentUserData.AssignedPeople.Count;
                }
            }

            return assignedArchitects;
        }

        /// <summary>
        /// Returns the live in-memory list, not a copy; it is never saved to disk and is emptied
        /// only by ClearNewBattleLogEntries.
        /// </summary>
        public List<BattleLogRecord> GetNewBattleLogEntries()
        {
            return newBattleLogEntries;
        }

        public void ClearNewBattleLogEntries()
        {
            newBattleLogEntries.Clear();
        }

        public void AddNewBattleLogEntry(BattleLogRecord logEntry)
        {
            newBattleLogEntries.Add(logEntry);
        }

        /// <summary>
        /// Returns true only when the key was present and has now been removed; the key's value is
        /// never read.
        /// </summary>
        public bool FakeFirstSignIn()
        {
            if (PlayerPrefs.HasKey(FirstSignInKey))
            {
                PlayerPrefs.DeleteKey(FirstSignInKey);
                PlayerPrefs.Save();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the key only when it is absent, so repeated calls have no further effect.
        /// </summary>
        public void NextFakeFirstSignIn()
        {
            if (PlayerPrefs.HasKey(FirstSignInKey))
                return;

            PlayerPrefs.SetInt(FirstSignInKey, 0);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Returns 0 when the count key has never been written.
        /// </summary>
        private int GetNewComersCount()
        {
            int newComersCount = 0;

            if (PlayerPrefs.HasKey(NewComersCountKey))
            {
                newComersCount = PlayerPrefs.GetInt(NewComersCountKey);
            }

            return newComersCount;
        }

        /// <summary>
        /// Appends at the current count: with a count of 2 the name goes under index 2 and the
        /// count becomes 3.
        /// </summary>
        public void SetNewComer(string newComer)
        {
            int newComersCount = GetNewComersCount();
            string comerKey   = NewComersStringKey + newComersCount.ToString();
            PlayerPrefs.SetString(comerKey, newComer);
            PlayerPrefs.SetInt(NewComersCountKey, newComersCount + 1);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Appends each name at the next index and stores the count once at the end; for example a
        /// count of 2 and two names fill indexes 2 and 3 and leave a count of 4.
        /// </summary>
        public void SetNewComers(List<string> newComers)
        {
            int newComersCount = GetNewComersCount();

            for (int i = 0; i < newComers.Count; ++i)
            {
                string comerKey = NewComersStringKey + newComersCount.ToString();
                PlayerPrefs.SetString(comerKey, newComers[i]);
                ++newComersCount;
            }
            PlayerPrefs.SetInt(NewComersCountKey, newComersCount);
            PlayerPrefs.Save();
        }
            
        /// <summary>
        /// Reading drains the queue: every indexed key is deleted and the count is reset to 0, so a
        /// second call returns an empty list.
        /// </summary>
        public List<string> GetNewComers()
        {
            int newComersCount = GetNewComersCount();

            List<string> result = new List<string>();
            for (int i = 0; i < newComersCount; ++i )
            {
                string comerKey = NewComersStringKey + i.ToString();
                result.Add(PlayerPrefs.GetString(comerKey));
                PlayerPrefs.DeleteKey(comerKey);
            }
            PlayerPrefs.SetInt(NewComersCountKey, 0);
            PlayerPrefs.Save();

            return result;
        }

        public void InitializeHQUpgrade()
        {
            UpgradedHQName = null;
            HQUpgraded = false;
        }

        public UserDataModel GetLocalUserData()
        {
            return localUserData;
        }

        /// <summary>
        /// Works on a deep clone, so the post-processing below never touches the source model.
        /// </summary>
        public UserDataModel CopyUserData(UserDataModel userData)
        {
            UserDataModel newData = DataUtil.DeepClone(userData);

            // A wall end or active mission with an empty name is treated as absent and set to
            // null, which is the null check the other methods use.
            if (newData.WestWallEnd != null && string.IsNullOrEmpty(newData.WestWallEnd.ObjectName))
            {
                newData.WestWallEnd = null;
            }

            if (newData.SouthWallEnd != null && string.IsNullOrEmpty(newData.SouthWallEnd.ObjectName))
            {
                newData.SouthWallEnd = null;
            }

            if (newData.ActiveMission != null && string.IsNullOrEmpty(newData.ActiveMission.MissionEntity))
            {
                newData.ActiveMission = null;
            }

            PostProcessUserData(newData);

            return newData;
        }

        /// <summary>
        /// Refreshes tags from static data on buildings, nature and both wall ends, so tag lists
        /// stored in the saved JSON are replaced wherever a static entry is found.
        /// </summary>
        public void AddStructureTags(UserDataModel userData)
        {
            for (int i = 0; i < userData.Buildings.Count; i++)
            {
                AddTagsToStructure(userData.Buildings[i]);
            }

            for (int i = 0; i < userData.Nature.Count; i++)
            {
                AddTagsToStructure(userData.Nature[i]);
            }

            if (userData.WestWallEnd != null)
            {
                AddTagsToStructure(userData.WestWallEnd);
            }

            if (userData.SouthWallEnd != null)
            {
                AddTagsToStructure(userData.SouthWallEnd);
            }
        }

        void AddTagsToStructure(StructureUserData structure)
        {
            if( structure == null )
                    return;
            StructureData structureData = staticData.GetFirstDataComponent<StructureData>(structure.ObjectName, true);

            if (structureData != null)
            {
                // The tags are copied into a new list, so later edits to a structure's tags do not
                // change the static data's own list.
                structure.Tags = new List<StructureTag>(structureData.Tags);
            }
            else
            {
                logger.LogWarning("StructureData is null.");
            }
        }

        /// <summary>
        /// Falls back to the local model when userData is null. A missing id triggers one cache
        /// rebuild before the method gives up and returns null.
        /// </summary>
        public string GetBuildingNameFromId(string structureId, bool errorOnFail = true, UserDataModel userData = null)
        {
            UserDataModel useData = null;

            if(userData != null)
            {
                useData = userData;
            }
            else
            {
                useData = GetLocalUserData();
            }

            Dictionary<string, StructureUserData> structures = useData.GetStructuresByIdCache();

            // Force a rebuild of the cache if it doesn't contain this structure... might have been outdated
            if (!structures.ContainsKey(structureId))
            {
                useData.UpdateStructureByIdCache();
                structures = useData.GetStructuresByIdCache();
            }

            // A cache miss after the rebuild returns null, and logs an error only when errorOnFail
            // is true.
            if (structures.ContainsKey(structureId))
            {
                return structures[structureId].ObjectName;
            }
            else if(errorOnFail)
            {
                logger.LogError("No user site data for structure with ID: " + structureId);
            }

            return null;
        }

        /// <summary>
        /// Scans the trucks in order and returns the first one whose id matches, or null after an
        /// optional error log.
        /// </summary>
        public string GetTruckNameFromId(string truckId, bool errorOnFail = true, UserDataModel userData = null)
        {
            UserDataModel useData = null;

            if (userData != null)
            {
                useData = userData;
            }
            else
            {
                useData = GetLocalUserData();
            }


            List<CargoTruckUserData>.Enumerator cargoTruckEnumerator = useData.CargoTrucks.GetEnumerator();
            while(cargoTruckEnumerator.MoveNext())
            {
                if(cargoTruckEnumerator.Current.Id == truckId)
                {
                    return cargoTruckEnumerator.Current.TruckName;
                }
            }

            if (errorOnFail)
            {
                logger.LogError("No user site data for truck with ID: " + truckId);
            }

            return null;
        }

        /// <summary>
        /// Only existing wall ends are compared; a null end never matches.
        /// </summary>
        public bool IsWallId(string buildingId, UserDataModel userData)
        {
            return (userData.WestWallEnd != null && buildingId == userData.WestWallEnd.Id) ||
                (userData.SouthWallEnd != null && buildingId == userData.SouthWallEnd.Id);
        }

        public BunkerUserData GetBunkerUserData(UserDataModel userData, string structureId)
        {
            return userData.BunkersUserData.Find(item => item.BuildingId == structureId);
        }

        public BunkerUserData GetBunkerUserData(string structureId)
        {
            return GetBunkerUserData(localUserData, structureId);
        }

        /// <summary>
        /// Order matters: assignments are pruned first, then tags are refreshed, and then the
        /// war-truck step looks for the Armory tag.
        /// </summary>
        public void PostProcessUserData(UserDataModel userData)
        {
            DeleteAssignmentUserDataOfOnCreationBuildings(userData);
            AddStructureTags(userData);
            UpdateWarTruckEntityName(userData);
        }

        /// <summary>
        /// A timer event whose target has level 1 in its static data marks a building still under
        /// first construction, and that building's assignment entry is removed.
        /// </summary>
        private void DeleteAssignmentUserDataOfOnCreationBuildings(UserDataModel userData)
        {
            List<string> onCreationBuildings = new List<string>();

            // Find onCreationBuildings
            for (int i = 0; i < userData.TimerEvents.Count; i++)
            {
                // A target with no upgradable static data is logged and skipped, so it never
                // removes an assignment.
                UpgradableComponent buildingData = staticData.GetFirstDataComponent<UpgradableComponent>(userData.TimerEvents[i].TargetOfEvent, false);

                if (buildingData == null)
                {
                    logger.LogError("There is a attempt to upgrade not-exist building: " + userData.TimerEvents[i].TargetOfEvent);
                }
                else if (buildingData.EntityLevel.Level == 1)
                {
                    onCreationBuildings.Add(userData.TimerEvents[i].BuildingOrTruckId);
                }
            }

            // The break removes only the first assignment with a given id, and it also avoids
            // using k after RemoveAt has shifted the list.
            for (int i = 0; i < onCreationBuildings.Count; i++)
            {
                for (int k = 0; k < userData.Assignments.Count; k++)
                {
                    if (userData.Assignments[k].Id == onCreationBuildings[i])
                    {
                        userData.Assignments.RemoveAt(k);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only the first Armory building found is used; with none, level 1 is assumed.
        /// </summary>
        private void UpdateWarTruckEntityName(UserDataModel userData)
        {
            int armoryLv = 1;

            for (int p = 0; p < userData.Buildings.Count; p++)
            {

                if (userData.Buildings[p].HasTag(StructureTag.Armory))
                {
                    armoryLv = lockManager.GetEntityLevel(userData.Buildings[p].ObjectName);
                    break;
                }
            }

            // The war-truck entity name is looked up from the "WarTruck_L1" level data at the
            // armory's level.
            StaticLevelData warTruckData = lockManager.GetEntityLevelData("WarTruck_L1");
            string warTruckEntityName = lockManager.GetLevelEntityName(warTruckData, armoryLv);
            userData.WarTruck = warTruckEntityName;
        }

        /// <summary>
        /// Records the current league and HQ level, then marks the bonus as updated so the update
        /// loop stops raising the ready notice.
        /// </summary>
        private void UpdateSurvivorBonusElement(UserDataModel userData)
        {
            userData.SurvivorBonusData.LeagueStatus = userData.LeagueData.LeagueId;

            userData.SurvivorBonusData.HQStatus = this.userSiteManager.GetHqLevel();
            mSurvivorBonusUpdated = true;
        }

        /// <summary>
        /// Stars are accepted only once the game time is strictly past NextActivatedTime, so during
        /// cooldown this returns false.
        /// </summary>
        public bool IsSurvivorActivated(UserDataModel userData)
        {
            return timeSource.GetTime() > userData.SurvivorBonusData.NextActivatedTime;
        }

        /// <summary>
        /// Adds stars while the bonus is active. When the target is reached it starts the cooldown,
        /// sets the stars back to 0 and leaves a reward waiting for CompleteSurvivorBonus.
        /// </summary>
        public void AddSurvivorBonusStar(UserDataModel userData, int acquiredStars)
        {
            SurvivorBonusData survivorStaticData = staticData.GetFirstDataComponent<SurvivorBonusData>(DataUtil.GetSurvivorDataName(), false);

            if (survivorStaticData != null && IsSurvivorActivated(userData))
            {
                SurvivorBonusUserData userSurvivorData = userData.SurvivorBonusData;

                userSurvivorData.CurrentStar += acquiredStars;
                // The clamp keeps the stars at or below RequireStars, so the check below matches
                // only exactly at the target.
                userSurvivorData.CurrentStar = Math.Min(userSurvivorData.CurrentStar, survivorStaticData.RequireStars);

                if (userSurvivorData.CurrentStar >= survivorStaticData.RequireStars)
                {
                    // The cooldown in seconds becomes hours, for example 7200 seconds gives 2.0.
                    double cooldownHours = (double)survivorStaticData.CooldownSeconds / 3600;
                    DateTime nextActivatedTimeComparer = userSurvivorData.NextActivatedTime.AddHours(cooldownHours);
                    DateTime currentTime = timeSource.GetTime();

                    // The next activation is the old one plus the cooldown when that is still
                    // ahead, otherwise now plus the cooldown. With a 2h cooldown and an old
                    // activation of 10:00, a completion at 11:00 gives 12:00 and one at 13:00
                    // gives 15:00.
                    if (currentTime < nextActivatedTimeComparer)
                    {
                        userSurvivorData.NextActivatedTime = nextActivatedTimeComparer;
                    }
                    else
                    {
                        userSurvivorData.NextActivatedTime = currentTime.AddHours(cooldownHours);
                    }

                    userSurvivorData.CurrentStar = 0;
                    mSurvivorBonusUpdated = false;
                    mCompletedSurvivorBonus = true;
                }
            }
        }

        /// <summary>
        /// Returns only the manager-wide completed flag; the userData argument is not read.
        /// </summary>
        public bool CheckSurvivorBonusStar(UserDataModel userData)
        {
            return mCompletedSurvivorBonus;
        }

        /// <summary>
        /// Does nothing unless a completed bonus is waiting. It pays supply, gas and diamonds,
        /// resets stars, records league and HQ level, clears the flag and then notifies
        /// subscribers.
        /// </summary>
        public void CompleteSurvivorBonus(UserDataModel userData)
        {
            SurvivorBonusData survivorStaticData = staticData.GetFirstDataComponent<SurvivorBonusData>(DataUtil.GetSurvivorDataName(), false);
            SurvivorBonusUserData userSurvivorData = userData.SurvivorBonusData;

            if (mCompletedSurvivorBonus)
            {
                int supplyReward = 0;
                int gasReward = 0;
                int diamondReward = 0;

                DataUtil.GetSurvivorBonusRewardAmount(survivorStaticData, userData, out diamondReward, out supplyReward, out gasReward);

                this.currencyManager.Receive(userData, Currency.Supply, supplyReward, false, false);
                this.currencyManager.Receive(userData, Currency.Gas, gasReward , false, false);
                this.currencyManager.Receive(userData, Currency.Diamond, diamondReward, false, false);

                userSurvivorData.CurrentStar = 0;
                userSurvivorData.LeagueStatus = userData.LeagueData.LeagueId;
                userSurvivorData.HQStatus = this.userSiteManager.GetHqLevel();
                mCompletedSurvivorBonus = false;

                if (OnSurvivorBonusCompleted != null)
                {
                    OnSurvivorBonusCompleted(userData);
                }
            }
        }

        /// <summary>
        /// Called each tick. During cooldown it clears the updated flag; once the bonus is active
        /// again it snapshots status and raises the ready notice once, unless a completed reward is
        /// still unclaimed.
        /// </summary>
        private void UpdateSurvivorBonus(UserDataModel userData)
        {
            bool isSurvivorActivated = IsSurvivorActivated(userData);

            if (!isSurvivorActivated)
            {
                mSurvivorBonusUpdated = false;
                return;
            }

            if (!mSurvivorBonusUpdated && !mCompletedSurvivorBonus)
            {
                UpdateSurvivorBonusElement(userData);

                if (OnSurvivorBonusReady != null)
                {
                    OnSurvivorBonusReady();
                }
            }
        }
         
        /// <summary>
        /// Returns null while a don't-show mark is less than two days old. Otherwise it prunes
        /// saved news, drops news hidden for good and picks one of the rest at random, weighted by
        /// priority.
        /// </summary>
        public NewsPopupData CheckOutNews()
        {
            bool dontShowToday = false;
    
            if ( PlayerPrefs.HasKey("NewsDontShowToday") )
            {
                string lastDontShow = PlayerPrefs.GetString("NewsDontShowToday");
                DateTime lastDontShowTime;
                // A timestamp that fails to parse leaves the key in place but does not hide the
                // news.
                if ( DateTime.TryParse( lastDontShow, out lastDontShowTime ) )
                {
                    DateTime nowTime = GlobalManager.Instance.GetTime();
                    // A later year adds 365 to today's day number. For example, a mark on day 364
                    // and today being day 1 of the next year give 366 - 364 = 2, so the news shows
                    // again.
                    int yearDiff = nowTime.Year > lastDontShowTime.Year ? nowTime.DayOfYear + 365 : nowTime.DayOfYear;
                    int dayDiff = yearDiff - lastDontShowTime.DayOfYear;
                    if (dayDiff >= 2) // 2days passed => Remove dontShowToday Key => show news popup
                    {
                        PlayerPrefs.DeleteKey( "NewsDontShowToday" );
                    }
                    else
                    {
                        dontShowToday = true;
                    }
                }
            }

            if ( dontShowToday ) return null;
    
            // Saved news names that no longer match any static news lose their PlayerPrefs keys
            // and are dropped from the list.
            List<string> savedNewsList = GetSavedNewsList();

            List<NewsPopupData> newsDataList = staticData.GetAllDataComponents<NewsPopupData>();
            int totalPriority = 0;

            // ALWAYS CALL PlayerPrefs.Save() after set or delete data.
            StringBuilder newsListStringBuilder = new StringBuilder();
            bool saveNewsList = false;
            // Walks backwards so RemoveAt keeps the indexes still to visit valid; the builder
            // collects the remaining names in reverse order.
            for ( int i = savedNewsList.Count - 1; i >= 0; --i )
            {
                string savedNews = savedNewsList[i];
                NewsPopupData foundNews = newsDataList.Find(item => item.EntityName == savedNews);

                if ( foundNews != null )
                {
                    if ( newsListStringBuilder.Length != 0 )
                    {
                        newsListStringBuilder.Append(",");
                    }
                    newsListStringBuilder.Append( savedNews );
                }
                else
                {
                    PlayerPrefs.DeleteKey( savedNews );
                    savedNewsList.RemoveAt( i );
                    saveNewsList = true;
                }
            }

            // NewsList is rewritten only when at least one name was removed.
            if ( saveNewsList )
            {
                PlayerPrefs.SetString( "NewsList", newsListStringBuilder.ToString() );
            }

            // News with a forever-hidden key is removed, and the rest add their priority to the
            // total used for the draw.
            for ( int i = newsDataList.Count - 1; i >= 0 ; --i )
            {
                if ( PlayerPrefs.HasKey( newsDataList[ i ].EntityName ) )
                {
                    newsDataList.RemoveAt(i);
                }
                else
                {
                    totalPriority += (int)newsDataList[ i ].Prioirty;
                }
            }
            PlayerPrefs.Save();

            // With no candidates or a zero total priority there is nothing to draw.
            if ( newsDataList.Count == 0 || totalPriority == 0 ) return null;

            // Subtracts priorities from the end until the value goes negative. For example,
            // priorities 3, 1, 2 (total 6) and a draw of 4 go 4-2=2, 2-1=1, 1-3=-2, which picks
            // index 0.
            int randValue = ( apoRandom.Next() % totalPriority );
            int result = newsDataList.Count;
            do
            {
                --result;
                randValue -= (int)newsDataList[ result ].Prioirty;
            }
            while ( randValue >= 0 && result > 0 );

            // A drawn entry of type NoPopup suppresses the popup for this check.
            if (newsDataList[result].NewsType == NewsPopupType.NoPopup )
            {
                return null;
            }
            else
            {
                return newsDataList[ result ];
            }
        }

        /// <summary>
        /// Always sets the daily don't-show mark. With forever it also stores the news name as a
        /// key and adds it to NewsList, so CheckOutNews excludes that news for good.
        /// </summary>
        public void SaveDontShowNewsState( string newsDataName, bool forever )
        {
            DateTime gameTime = GlobalManager.Instance.GetTime();
            string gameTimeString = gameTime.ToString();
            if ( forever )
            {
                // Save News to user data.
                PlayerPrefs.SetString( newsDataName, gameTimeString );
                AddNewsList( newsDataName );
            }

            PlayerPrefs.SetString( "NewsDontShowToday", gameTimeString );
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Keeps a comma-separated list of names; nothing here removes duplicates.
        /// </summary>
        private void AddNewsList( string newsDataName )
        {
            string savedNewsList = PlayerPrefs.GetString("NewsList");
            if ( string.IsNullOrEmpty( savedNewsList ) )
            {
                savedNewsList = newsDataName;
            }
            else
            {
                savedNewsList += "," + newsDataName;
            }
            PlayerPrefs.SetString( "NewsList", savedNewsList );
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Splits the stored comma list; a missing or empty value gives an empty list.
        /// </summary>
        private List<string> GetSavedNewsList()
        {
            string listString = PlayerPrefs.GetString("NewsList");
            if ( string.IsNullOrEmpty( listString ) )
            {
                return new List<string>(); // empty list;
            }

            string[] newsList = listString.Split(',');
            return new List<string>( newsList );
        }

        /// <summary>
        /// Removes every forever-hidden news key, the list itself and the daily mark, so all news
        /// can show again.
        /// </summary>
        public void ClearAllNewsList()
        {
            List<string> savedNews = GetSavedNewsList();
            for ( int i = 0; i < savedNews.Count; ++i )
            {
                PlayerPrefs.DeleteKey(savedNews[i]);
            }
            PlayerPrefs.DeleteKey("NewsList");
            PlayerPrefs.DeleteKey("NewsDontShowToday");
        }

        /// <summary>
        /// Returns the largest numeric part of the building ids, or 0 when the list is empty or no
        /// number is above 0.
        /// </summary>
        public int GetBiggestNumberOfBuildingId(UserDataModel userData)
        {
            int biggestNumber = 0;

            for(int i = 0; i < userData.Buildings.Count; i++)
            {
                int id = DataUtil.GetBuildingIdNumber(userData.Buildings[i].Id);

                if(id > biggestNumber)
                {
                    biggestNumber = id;
                }
            }

            return biggestNumber;
        }

        /// <summary>
        /// Applies the same building-id parsing to nature ids, returning 0 for an empty list.
        /// </summary>
        public int GetBiggestNumberOfNatureId(UserDataModel userData)
        {
            int biggestNumber = 0;

            for (int i = 0; i < userData.Nature.Count; i++)
            {
                int id = DataUtil.GetBuildingIdNumber(userData.Nature[i].Id);

                if (id > biggestNumber)
                {
                    biggestNumber = id;
                }
            }

            return biggestNumber;
        }

        /// <summary>
        /// Uses the cargo-truck id parser; with no trucks the result is 0.
        /// </summary>
        public int GetBiggestNumberOfCargoTruckId(UserDataModel userData)
        {
            int biggestNumber = 0;

            for (int i = 0; i < userData.CargoTrucks.Count; i++)
            {
                int id = DataUtil.GetCargoTruckIdNumber(userData.CargoTrucks[i].Id);

                if (id > biggestNumber)
                {
                    biggestNumber = id;
                }
            }

            return biggestNumber;
        }

        /// <summary>
        /// Appends locally without checking for duplicates, then sends the action's integer value
        /// to the server.
        /// </summary>
        public void AddAccompolishedAction(UserDataModel userData, AccomplishedActionData.AccomplishedActionType eventType)
        {
            userData.AccomplishedActions.Add(eventType);

            AccompolishedActionCommand command = new AccompolishedActionCommand((int)eventType);
            command.Send();
        }
    }
}
