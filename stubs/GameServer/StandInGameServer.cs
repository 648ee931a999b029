// Stands in for the game's server, which is not rebuilt: an HTTP server on loopback that serves the
// CDN files the bootstrap asks for and answers every command URL that the game's command classes
// name with that command's response type (Result 0, the times, and the fields the command's
// Response declares, filled from the request and from the game's own static data). Compressed
// fields use the game's CompressionUtil. It keeps each device's player data (with the buildings
// bought, the refugees taken in, the paid slots unlocked and the name set), its started mission,
// the rivals it hands out, the replays it is sent and which device's player each device is
// attacking, and lists the commands it answered.
// The CDN files include the news images (Data/News); the player data keeps the tutorial flags, push
// token, app rating and page like the player sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Network;
using Obbenor.Game.Util;

namespace Obbenor.GameServer
{
    public class StandInGameServer : IDisposable
    {
        public const int DefaultPort = 17080;
        // Minutes from the stand-in's start to an announced maintenance; unset, none is announced.
        public const string MaintenanceMinutesVariable = "OBBENOR_MAINTENANCE_MINUTES";
        const string OpponentNamePrefix = "Rival";
        // A refugee pack's survivors, and a survivor's highest level.
        const int PackSurvivors = 5;
        const int SurvivorLevelMax = 6;

        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, Type> responseTypes = new Dictionary<string, Type>();
        readonly string dataFolder = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "Data");
        readonly StaticDatabase staticData;
        readonly Dictionary<string, UserDataModel> players = new Dictionary<string, UserDataModel>();
        readonly Dictionary<string, UserDataModel> opponents = new Dictionary<string, UserDataModel>();
        // The device whose player each device was last handed to attack (null for a rival), and
        // the end of the match against each device's player that is under attack.
        readonly Dictionary<string, string> targets = new Dictionary<string, string>();
        readonly Dictionary<string, DateTime> attacks = new Dictionary<string, DateTime>();
        readonly Dictionary<string, JObject> replays = new Dictionary<string, JObject>();
        readonly Dictionary<string, JObject> missions = new Dictionary<string, JObject>();
        readonly Dictionary<string, AdRewardType> adTypes = new Dictionary<string, AdRewardType>();
        readonly List<KeyValuePair<string, JObject>> answered = new List<KeyValuePair<string, JObject>>();
        readonly Random random = new Random();
        readonly object sync = new object();
        readonly DateTime? maintenanceStart;

        public StandInGameServer(int port = DefaultPort)
        {
            int maintenanceMinutes;
            if (int.TryParse(Environment.GetEnvironmentVariable(MaintenanceMinutesVariable), out maintenanceMinutes))
            {
                maintenanceStart = DateTime.Now.AddMinutes(maintenanceMinutes);
            }
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            staticData = StaticDatabase.DeserializeFromText(File.ReadAllText(Path.Combine(dataFolder, "apo_client.json")));

            // Every command class names its URL in a constant; its response type is the second
            // type argument of ServerCommand<,>.
            foreach (Type type in typeof(CommandResponse).Assembly.GetTypes())
            {
                Type baseType = type.BaseType;
                if (baseType == null || !baseType.IsGenericType || baseType.GetGenericTypeDefinition() != typeof(ServerCommand<,>))
                {
                    continue;
                }
                FieldInfo urlField = type.GetField("CommandUrl", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? type.GetField("CommandName", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (urlField != null)
                {
                    responseTypes[(string)urlField.GetRawConstantValue()] = baseType.GetGenericArguments()[1];
                }
            }
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }

        /// <summary>
        /// The payloads of the commands answered at the URL so far, in the order they came.
        /// </summary>
        public List<JObject> Answered(string url)
        {
            lock (sync)
            {
                return answered.Where(command => command.Key == url).Select(command => command.Value).ToList();
            }
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Game server stand-in: " + e);
                    Reply(context, 500, e.Message);
                }
            }
        }

        void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            Type responseType;
            if (context.Request.HttpMethod == "POST" && responseTypes.TryGetValue(path, out responseType))
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JObject payload = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
                JObject response;
                lock (sync)
                {
                    response = Answer(path, payload, responseType);
                    answered.Add(new KeyValuePair<string, JObject>(path, payload));
                }
                Reply(context, 200, response.ToString(Formatting.None));
                return;
            }

            // CDN files: <base>/<environment>/<version>/[folder/]<file>
            string fileName = Path.GetFileName(path);
            if (fileName == "apo_client.json.zip")
            {
                Reply(context, 200, CompressionUtil.CompressString(File.ReadAllText(Path.Combine(dataFolder, "apo_client.json"))));
                return;
            }
            string file = new[] { Path.Combine(dataFolder, fileName), Path.Combine(dataFolder, "Localization", fileName), Path.Combine(dataFolder, "News", fileName) }.FirstOrDefault(File.Exists);
            if (file == null)
            {
                Reply(context, 404, "Not found: " + path);
                return;
            }
            Reply(context, 200, File.ReadAllBytes(file));
        }

        static void Reply(HttpListenerContext context, int status, string text)
        {
            Reply(context, status, Encoding.UTF8.GetBytes(text));
        }

        static void Reply(HttpListenerContext context, int status, byte[] bytes)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        JObject Answer(string url, JObject payload, Type responseType)
        {
            JObject response = JObject.FromObject(Activator.CreateInstance(responseType));
            response["Result"] = 0;
            foreach (string timeField in new[] { "ResultTime", "ServerTime" })
            {
                if (response.ContainsKey(timeField))
                {
                    response[timeField] = DateTime.Now;
                }
            }
            string deviceId = (string)payload["Duid"] ?? string.Empty;

            switch (url)
            {
                case "/user/signin/2":
                    bool created = !players.ContainsKey(deviceId);
                    if (created)
                    {
                        players[deviceId] = NewPlayer(null);
                    }
                    DateTime matchEnd;
                    bool underAttack = attacks.TryGetValue(deviceId, out matchEnd) && matchEnd > DateTime.Now;
                    response["Result"] = (int)(created ? SignInPlayerCommand.Result.Created : underAttack ? SignInPlayerCommand.Result.UnderAttack : SignInPlayerCommand.Result.Success);
                    response["UnderAttackTime"] = underAttack ? (int)(matchEnd - DateTime.Now).TotalSeconds : 0;
                    response["SessionID"] = Guid.NewGuid().ToString();
                    response["CompressedPlayerData"] = CompressionUtil.CompressJsonObject(players[deviceId]);
                    break;
                case "/user/setname/1":
                    players[deviceId].Name = (string)payload["UserName"];
                    break;
                case "/building/buy/1":
                    // The bought building joins the player's base, with the id the game gives it.
                    string entityName = (string)payload["EntityName"];
                    int index = players[deviceId].Buildings.Max(building => int.Parse(building.Id.Substring(building.Id.LastIndexOf('_') + 1))) + 1;
                    players[deviceId].Buildings.Add(new StructureUserData { ObjectName = entityName, Id = entityName + "_" + index, GridPosX = (int)payload["PosX"], GridPosY = (int)payload["PosY"] });
                    break;
                case "/refugee/accept/1":
                    // The accepted refugees leave the station for the player's people and its first home.
                    foreach (string refugee in payload["RefugeeNames"].ToObject<List<string>>())
                    {
                        players[deviceId].RefugeeArrivals.First(arrival => arrival.StationId == (string)payload["StationId"]).CurrentInhabitants.Remove(refugee);
                        players[deviceId].Refugees.Add(refugee);
                        players[deviceId].Accommodations.First().Occupants.Add(refugee);
                    }
                    break;
                case "/g4d/v1.0/unlock/slot":
                    players[deviceId].Assignments.First(assignment => assignment.Id == (string)payload["BuildingId"]).PaidSlotsCount++;
                    break;
                case "/sirm/v1.0/register/player":
                    response["SessionID"] = Guid.NewGuid().ToString();
                    break;
                case "/user/player_info/1":
                    string name = (string)payload["PlayerName"];
                    UserDataModel known = players.Values.Concat(opponents.Values).FirstOrDefault(player => player.Name == name);
                    if (known == null)
                    {
                        response["Result"] = (int)FetchPlayerDataCommand.Result.CouldNotFind;
                        break;
                    }
                    response["CompressedPlayerData"] = CompressionUtil.CompressJsonObject(known);
                    break;
                case "/combat/request_leader_board/1":
                    // Everyone the stand-in keeps, most trophies first.
                    response["Ranking"] = new JArray(players.Values.Concat(opponents.Values).OrderByDescending(player => player.Trophy).Select((player, index) => JObject.FromObject(new LeaderboardUserData
                    {
                        Ranking = index + 1,
                        Name = player.Name,
                        Trophy = player.Trophy,
                        LeagueId = player.LeagueData.LeagueId
                    })));
                    break;
                case "/temporary/load_player_data":
                    response["PlayerData"] = JObject.FromObject(players.ContainsKey(deviceId) ? players[deviceId] : NewPlayer(null));
                    break;
                case "/combat/fetch_pvp_opponent/1":
                    // Another device's player with people where one exists (the scouting waits for
                    // the base's people to go home), otherwise a rival.
                    targets[deviceId] = players.Keys.Where(device => device != deviceId && players[device].Refugees.Count > 0).OrderBy(device => random.Next()).FirstOrDefault();
                    response["CompressedEnemyData"] = CompressionUtil.CompressJsonObject(targets[deviceId] != null ? players[targets[deviceId]] : Opponent());
                    break;
                case "/combat/commit_revenge/1":
                case "/user/fetch_former_opponent_data/1":
                    string opponentDevice;
                    UserDataModel formerOpponent = FormerOpponent((string)payload["BattleLogId"], deviceId, out opponentDevice);
                    if (formerOpponent == null)
                    {
                        response["Result"] = -1;
                        break;
                    }
                    if (url == "/combat/commit_revenge/1")
                    {
                        targets[deviceId] = opponentDevice;
                    }
                    response[url == "/combat/commit_revenge/1" ? "CompressedEnemyData" : "CompressedOpponentData"] = CompressionUtil.CompressJsonObject(formerOpponent);
                    break;
                case "/combat/start_pvp_combat/1":
                    string target = targets.GetValueOrDefault(deviceId);
                    if (target != null)
                    {
                        attacks[target] = DateTime.Now.AddSeconds(Components<FloatConstantData>().First(data => data.ConstantName == "CombatTime").Value);
                    }
                    break;
                case "/combat/end_pvp_combat/1":
                    string battleLogId = Guid.NewGuid().ToString();
                    replays[battleLogId] = payload;
                    response["BattleLogId"] = battleLogId;
                    // The match is over; the attacked player's battle log holds the defence, with
                    // the attacker's replay.
                    string defender = targets.GetValueOrDefault(deviceId);
                    if (defender != null)
                    {
                        attacks.Remove(defender);
                        BattleLogRecord defence = payload.ToObject<BattleLogRecord>();
                        defence.BattleTime = DateTime.Now;
                        defence.AttackerName = players[deviceId].Name;
                        defence.BattleLogId = battleLogId;
                        defence.ReplayAvailable = true;
                        // The record holds what was taken from every building; the storages'
                        // take came out of the stock (a generator's was its produce not collected).
                        List<StoragePlunderedRecord> plunder = payload["PlunderResults"].ToObject<List<StoragePlunderedRecord>>();
                        defence.SupplyPlundered = plunder.Sum(record => record.SupplyTaken);
                        defence.GasPlundered = plunder.Sum(record => record.GasTaken);
                        players[defender].Supply -= plunder.Where(record => !record.IsGenerateBuilding).Sum(record => record.SupplyTaken);
                        players[defender].Gas -= plunder.Where(record => !record.IsGenerateBuilding).Sum(record => record.GasTaken);
                        players[defender].BattleLog.Add(defence);
                    }
                    break;
                case "/combat/fetch_replay_data/1":
                    JObject replay;
                    if (!replays.TryGetValue((string)payload["BattleLogId"] ?? string.Empty, out replay))
                    {
                        response["Result"] = -1;
                        break;
                    }
                    response["StaticDataVersion"] = (string)replay["StaticDataVersion"];
                    response["CompressedReplayData"] = replay["CompressedReplayData"];
                    break;
                case "/refugee/get_arrived/1":
                    response["ArrivedRefugee"] = RefugeeName();
                    break;
                case "/g4d/v1.0/mission/start":
                    missions[deviceId] = payload;
                    break;
                case "/g4d/v1.0/mission/cancel":
                case "/g4d/v1.0/mission/complete":
                    missions.Remove(deviceId);
                    break;
                case "/sirm/v1.0/mission/getreward":
                    JObject mission;
                    if (missions.TryGetValue(deviceId, out mission))
                    {
                        response["RewardPerson"] = MissionReward((string)mission["MissionEntity"], (string)mission["RefugeeEntity"]);
                    }
                    break;
                case "/paid_products/refugee_pack/buy/1":
                    response["RefugeeIDs"] = new JArray(PackRefugees((string)payload["EntityName"], players.ContainsKey(deviceId) ? players[deviceId] : null).ToArray());
                    break;
                case "/siteZombies/nextArrival/1":
                    response["ZombieType"] = ZombieType(players.ContainsKey(deviceId) ? players[deviceId].SiteName : null);
                    break;
                case "/ad/create/1":
                    adTypes[deviceId] = AdReward(players.ContainsKey(deviceId) ? players[deviceId] : null);
                    response["AdType"] = (int)adTypes[deviceId];
                    break;
                case "/ad/start/1":
                    response["Key"] = Guid.NewGuid().ToString();
                    break;
                case "/ad/end/1":
                    // The reward of the ad created for the player: a refugee for a refugee ad,
                    // otherwise the ad type, whose reward the static data gives.
                    AdRewardType adType;
                    adTypes.TryGetValue(deviceId, out adType);
                    response["EntityName"] = adType == AdRewardType.Refugee ? RefugeeName() : adType.ToString();
                    break;
                case "/common/update_tutorial_flags/1":
                    if (players.ContainsKey(deviceId))
                    {
                        string flags = (string)payload["TutorialFlags"];
                        players[deviceId].TutorialFlags = string.IsNullOrEmpty(flags) ? new List<string>() : flags.Split(new[] { UpdateTutorialFlagsCommand.LocalTutorialFlagsSeparator }, StringSplitOptions.None).ToList();
                    }
                    break;
                case "/user/set_device_token/1":
                    if (players.ContainsKey(deviceId))
                    {
                        players[deviceId].DeviceToken = (string)payload["DeviceToken"];
                    }
                    break;
                case "/reward/likeFacebook/1":
                    if (players.ContainsKey(deviceId))
                    {
                        response["Result"] = players[deviceId].FacebookLike ? (int)FacebookLikeCommand.Result.AlreadyLiked : 0;
                        players[deviceId].FacebookLike = true;
                    }
                    break;
                case "/reward/rateAppStore/1":
                    if (players.ContainsKey(deviceId))
                    {
                        players[deviceId].RatingAppStore = true;
                    }
                    break;
                case "/common/keep_connection_alive/1":
                    if (maintenanceStart != null)
                    {
                        response["Maintenance"] = true;
                        response["StartTime"] = maintenanceStart.Value.ToString("o");
                        response["Time"] = (int)Math.Max(0, (maintenanceStart.Value - DateTime.Now).TotalSeconds);
                    }
                    break;
            }
            return response;
        }

        /// <summary>
        /// A new player's data: the static data's starting data on the default site, with its
        /// wall ends and nature, as DataUtil.GetNewPlayerData builds it in the game, and the
        /// records its starting buildings get when the game completes them.
        /// </summary>
        UserDataModel NewPlayer(string name)
        {
            NewUserStartingData starting = Components<NewUserStartingData>().First(data => data.EntityName == "InitialUserData");
            UserDataModel player = JsonConvert.DeserializeObject<UserDataModel>(JsonConvert.SerializeObject(starting.StartingData));
            player.ZombieLastArrivedTime = DateTime.Now;
            // A record of each ad reward type, none watched yet.
            player.ImplementedAd = Enum.GetValues(typeof(AdRewardType)).Cast<AdRewardType>().Select(type => new AdvertisementUserData { AdType = type }).ToList();
            if (name != null)
            {
                player.Name = name;
            }
            player.SiteName = DataUtil.UserSiteName;
            SiteData site = Components<SiteData>().FirstOrDefault(data => data.SiteName == player.SiteName);
            if (site != null)
            {
                player.WestWallEnd = !string.IsNullOrEmpty(site.WestWallEnd?.ObjectName) ? new StructureUserData(site.WestWallEnd) : null;
                player.SouthWallEnd = !string.IsNullOrEmpty(site.SouthWallEnd?.ObjectName) ? new StructureUserData(site.SouthWallEnd) : null;
                player.Nature.Clear();
                if (player.WestWallEnd != null && player.SouthWallEnd != null && !string.IsNullOrEmpty(site.CornerNatureObject))
                {
                    player.Nature.Add(new StructureUserData
                    {
                        ObjectName = site.CornerNatureObject,
                        Id = site.CornerNatureObject,
                        GridPosX = player.WestWallEnd.GridPosX,
                        GridPosY = player.SouthWallEnd.GridPosY,
                        Tags = new List<StructureTag> { StructureTag.Nature }
                    });
                }
                player.Nature.AddRange(site.Nature.Select(nature => new StructureUserData(nature)));
            }
            // The records each starting building gets when first built, as the game's
            // UserSiteManager.CompleteBuildingUpgrade adds them on a reset: a station's arrivals
            // (the first one holding the initial refugees), a home, an assignment.
            foreach (StructureUserData building in player.Buildings)
            {
                StructureData structure = Components<StructureData>().First(data => data.EntityName == building.ObjectName);
                if (structure.HasTag(StructureTag.QuarantineStation))
                {
                    QuarantineStationData station = Components<QuarantineStationData>().First(data => data.EntityName == building.ObjectName);
                    RefugeeArrivalData arrival = new RefugeeArrivalData { StationId = building.Id, StartArrivalTime = DateTime.Now, NextArrivalTime = DateTime.Now.AddMinutes(station.RefugeeArrivalIntervalMinutes) };
                    if (player.RefugeeArrivals.Count == 0)
                    {
                        arrival.CurrentInhabitants.AddRange(Components<StringListData>().First(data => data.EntityName == "DefaultInitialRefugees").Strings);
                    }
                    player.RefugeeArrivals.Add(arrival);
                }
                else if (structure.HasTag(StructureTag.Accommodation) && !player.Accommodations.Any(accommodation => accommodation.StructureId == building.Id))
                {
                    player.Accommodations.Add(new AccommodationData { StructureId = building.Id });
                }
                if (Components<AssignmentData>().Any(data => data.EntityName == building.ObjectName) && !player.Assignments.Any(assignment => assignment.Id == building.Id))
                {
                    player.Assignments.Add(new AssignmentUserData { Id = building.Id, AssignmentEntity = building.ObjectName });
                }
            }
            return player;
        }

        /// <summary>
        /// An opponent: a new player who has taken in its first refugees (the static data's
        /// DefaultInitialRefugees, waiting at its station), who live in its accommodation, and has
        /// built the static data's first defence building. It is kept by its name.
        /// </summary>
        UserDataModel Opponent()
        {
            UserDataModel opponent = NewPlayer(OpponentNamePrefix + random.Next(1000, 10000));
            string defence = Components<StructureData>().First(data => !string.IsNullOrEmpty(data.DefenceWeapon)).EntityName;
            opponent.Buildings.Add(new StructureUserData { ObjectName = defence, Id = defence + "_" + (opponent.Buildings.Count + 1), GridPosX = 15, GridPosY = 15 });
            opponents[opponent.Name] = opponent;
            AccommodationData accommodation = opponent.Accommodations.First();
            foreach (RefugeeArrivalData arrival in opponent.RefugeeArrivals)
            {
                opponent.Refugees.AddRange(arrival.CurrentInhabitants);
                accommodation.Occupants.AddRange(arrival.CurrentInhabitants);
                arrival.CurrentInhabitants.Clear();
            }
            return opponent;
        }

        /// <summary>
        /// The other side of a logged battle for the device asking, and its device if it is a
        /// player's: for the attacker, the player or rival named as the log's opponent; for the
        /// attacked, the attacker's player. Null for an unknown log.
        /// </summary>
        UserDataModel FormerOpponent(string battleLogId, string deviceId, out string device)
        {
            JObject battle;
            device = null;
            if (!replays.TryGetValue(battleLogId ?? string.Empty, out battle))
            {
                return null;
            }
            string name = (string)battle["OpponentUserName"];
            device = (string)battle["Duid"] != deviceId ? (string)battle["Duid"] : players.Keys.FirstOrDefault(key => key != deviceId && players[key].Name == name);
            return device != null ? players[device] : opponents.GetValueOrDefault(name);
        }

        // A refugee's entity name, as the game reads it back (UserRefugeeManager.GetRefugeeData
        // decodes it): of the grade and level given (a level 1 junior by default) and one of the
        // static data's ability categories.
        string RefugeeName(GradeEnum grade = GradeEnum.Junior, int level = 1)
        {
            List<PeopleAbilityCategory> categories = Components<RefugeeAbilitiesByCategory>().SelectMany(list => list.AbilitiesByCategory).Select(entry => entry.Category).ToList();
            return RefugeeStringId.EncodeRefugeeData(level, grade, categories[random.Next(categories.Count)], random.Next(100000));
        }

        // A refugee pack's survivors (five, as the store's pack popup tells the player), each of a
        // grade and level within the pack's range for the player's headquarters level: the lower
        // grade from the range's least level up, the higher one up to its greatest level.
        IEnumerable<string> PackRefugees(string packName, UserDataModel player)
        {
            SurvivorRangeByHqLevelData range = Components<SurvivorRangeByHqLevelData>().First(data => data.EntityName == packName);
            int hqLevel = HeadquartersLevel(player);
            SurvivorRangeByHqLevelData.SurvivorRarity min = range.minByHQLevel[hqLevel - 1];
            SurvivorRangeByHqLevelData.SurvivorRarity max = range.maxByHQLevel[hqLevel - 1];
            for (int i = 0; i < PackSurvivors; i++)
            {
                GradeEnum grade = (GradeEnum)random.Next((int)min.grade, (int)max.grade + 1);
                int lowest = grade == min.grade ? min.level : 1;
                int highest = grade == max.grade ? max.level : SurvivorLevelMax;
                yield return RefugeeName(grade, random.Next(lowest, highest + 1));
            }
        }

        // The level of the player's headquarters (1 for no player).
        int HeadquartersLevel(UserDataModel player)
        {
            StructureUserData headquarters = player == null ? null : player.Buildings.FirstOrDefault(building => Components<StructureData>().Any(data => data.EntityName == building.ObjectName && data.HasTag(StructureTag.Headquarters)));
            return headquarters == null ? 1 : Components<UpgradableComponent>().First(data => data.EntityName == headquarters.ObjectName).EntityLevel.Level;
        }

        // A mission's reward, drawn from the static data's reward table as the game draws it: the
        // row of the mission's reward category and required level and of the scout's level and
        // grade gives each grade's chance; the reward is a refugee of the refugee list of that
        // category and grade at the scout's level. None where the table has no such row.
        string MissionReward(string missionEntity, string scoutName)
        {
            MissionDataComponent mission = Components<MissionDataComponent>().First(data => data.EntityName == missionEntity);
            List<RefugeeData> refugees = Components<RefugeeDataListComponent>().First(data => data.EntityName == DataUtil.GetRefugeeDataListName()).RefugeeDataList;
            RefugeeData scout = refugees.FirstOrDefault(refugee => refugee.DataName == scoutName);
            if (scout == null)
            {
                scout = new RefugeeData();
                PeopleAbilityCategory category = PeopleAbilityCategory.None;
                int internalId = 0, legendaryAbility = -1;
                RefugeeStringId.DecodeRefugeeData(scoutName, ref scout.Level, ref scout.Grade, ref category, ref internalId, ref legendaryAbility);
            }
            MissionScoutGrade row = Components<MissionRewardsDataComponent>().First().GetCategory(mission.RewardCategory)?
                .GetMissionType(mission.RequireRefugeeLevel)?.GetScoutLevel(scout.Level)?.GetScoutGrade(scout.Grade);
            if (row == null)
            {
                return null;
            }
            float[] chances = { row.JuniorChance, row.SeniorChance, row.EliteChance, row.HeroChance };
            double draw = random.NextDouble() * chances.Sum();
            int grade = 0;
            while (grade < chances.Length - 1 && (draw -= chances[grade]) > 0)
            {
                grade++;
            }
            List<RefugeeData> candidates = refugees.FindAll(refugee => refugee.AbilityCategory == mission.RewardCategory && refugee.Grade == (GradeEnum)grade && refugee.Level == scout.Level);
            return candidates.Count > 0 ? candidates[random.Next(candidates.Count)].DataName : null;
        }

        // A zombie of the site's spawn list, drawn by its spawn chance.
        string ZombieType(string siteName)
        {
            SiteZombieData siteZombies = Components<SiteZombieData>().FirstOrDefault(data => data.EntityName == siteName) ?? Components<SiteZombieData>().First();
            double draw = random.NextDouble() * siteZombies.ZombiesToSpawn.Sum(rate => rate.SpawnChance);
            foreach (SiteZombieData.ZombieRate rate in siteZombies.ZombiesToSpawn)
            {
                draw -= rate.SpawnChance;
                if (draw <= 0)
                {
                    return rate.ZombieName;
                }
            }
            return siteZombies.ZombiesToSpawn.Last().ZombieName;
        }

        // The first reward of the ad table's row for the player's headquarters.
        AdRewardType AdReward(UserDataModel player)
        {
            List<AdvertisementElement> rows = Components<AdvertisementData>().First().AdvertisementList;
            AdvertisementElement row = rows.FirstOrDefault(element => player != null && player.Buildings.Any(building => building.ObjectName == element.HeadQuarterName)) ?? rows.First();
            return row.RewardList.First().AdType;
        }

        IEnumerable<T> Components<T>() where T : StaticDataComponent
        {
            return staticData.Components.OfType<T>();
        }
    }
}
