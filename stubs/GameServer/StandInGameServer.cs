// Stands in for the game's server, which is not rebuilt: an HTTP server on loopback that serves the
// CDN files the bootstrap asks for and answers every command URL that the game's command classes
// name with that command's response type (Result 0, the times, and the fields the command's
// Response declares, filled from the request and from the game's own static data). Compressed
// fields use the game's CompressionUtil. It keeps each device's player data and the replays it is sent,
// and lists the commands it answered.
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
        const string OpponentNamePrefix = "Rival";

        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, Type> responseTypes = new Dictionary<string, Type>();
        readonly string dataFolder = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "Data");
        readonly StaticDatabase staticData;
        readonly Dictionary<string, UserDataModel> players = new Dictionary<string, UserDataModel>();
        readonly Dictionary<string, JObject> replays = new Dictionary<string, JObject>();
        readonly List<KeyValuePair<string, JObject>> answered = new List<KeyValuePair<string, JObject>>();
        readonly Random random = new Random();
        readonly object sync = new object();

        public StandInGameServer(int port = DefaultPort)
        {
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
            string file = new[] { Path.Combine(dataFolder, fileName), Path.Combine(dataFolder, "Localization", fileName) }.FirstOrDefault(File.Exists);
            if (file == null)
            {
                Reply(context, 404, "Not found: " + path);
                return;
            }
            Reply(context, 200, File.ReadAllText(file));
        }

        static void Reply(HttpListenerContext context, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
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
                    response["Result"] = (int)(created ? SignInPlayerCommand.Result.Created : SignInPlayerCommand.Result.Success);
                    response["SessionID"] = Guid.NewGuid().ToString();
                    response["CompressedPlayerData"] = CompressionUtil.CompressJsonObject(players[deviceId]);
                    break;
                case "/sirm/v1.0/register/player":
                    response["SessionID"] = Guid.NewGuid().ToString();
                    break;
                case "/user/player_info/1":
                    string name = (string)payload["UserName"] ?? (string)payload["Name"];
                    UserDataModel known = players.Values.FirstOrDefault(player => player.Name == name);
                    response["CompressedPlayerData"] = CompressionUtil.CompressJsonObject(known ?? NewPlayer(name));
                    break;
                case "/temporary/load_player_data":
                    response["PlayerData"] = JObject.FromObject(players.ContainsKey(deviceId) ? players[deviceId] : NewPlayer(null));
                    break;
                case "/combat/fetch_pvp_opponent/1":
                case "/combat/commit_revenge/1":
                    response["CompressedEnemyData"] = CompressionUtil.CompressJsonObject(Opponent());
                    break;
                case "/user/fetch_former_opponent_data/1":
                    response["CompressedOpponentData"] = CompressionUtil.CompressJsonObject(NewPlayer(OpponentNamePrefix + random.Next(1000, 10000)));
                    break;
                case "/combat/end_pvp_combat/1":
                    string battleLogId = Guid.NewGuid().ToString();
                    replays[battleLogId] = payload;
                    response["BattleLogId"] = battleLogId;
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
                case "/sirm/v1.0/mission/getreward":
                    response[url == "/refugee/get_arrived/1" ? "ArrivedRefugee" : "RewardPerson"] = RefugeeName();
                    break;
                case "/paid_products/refugee_pack/buy/1":
                    response["RefugeeIDs"] = new JArray(RefugeeName());
                    break;
                case "/siteZombies/nextArrival/1":
                    response["ZombieType"] = ZombieType(players.ContainsKey(deviceId) ? players[deviceId].SiteName : null);
                    break;
                case "/ad/create/1":
                    response["AdType"] = (int)AdReward(players.ContainsKey(deviceId) ? players[deviceId] : null);
                    break;
                case "/ad/start/1":
                    response["Key"] = Guid.NewGuid().ToString();
                    break;
                case "/ad/end/1":
                    response["EntityName"] = (string)payload["Key"];
                    break;
                case "/common/update_tutorial_flags/1":
                    // Kept for the player's next sign-in.
                    if (players.ContainsKey(deviceId))
                    {
                        players[deviceId].TutorialFlags = ((string)payload["TutorialFlags"]).Split(new[] { UpdateTutorialFlagsCommand.LocalTutorialFlagsSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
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
        /// DefaultInitialRefugees, waiting at its station), who live in its accommodation.
        /// </summary>
        UserDataModel Opponent()
        {
            UserDataModel opponent = NewPlayer(OpponentNamePrefix + random.Next(1000, 10000));
            AccommodationData accommodation = opponent.Accommodations.First();
            foreach (RefugeeArrivalData arrival in opponent.RefugeeArrivals)
            {
                opponent.Refugees.AddRange(arrival.CurrentInhabitants);
                accommodation.Occupants.AddRange(arrival.CurrentInhabitants);
                arrival.CurrentInhabitants.Clear();
            }
            return opponent;
        }

        // A refugee's entity name, as the game reads it back (UserRefugeeManager.GetRefugeeData
        // decodes it): a level 1 junior of one of the static data's ability categories.
        string RefugeeName()
        {
            List<PeopleAbilityCategory> categories = Components<RefugeeAbilitiesByCategory>().SelectMany(list => list.AbilitiesByCategory).Select(entry => entry.Category).ToList();
            return RefugeeStringId.EncodeRefugeeData(1, GradeEnum.Junior, categories[random.Next(categories.Count)], random.Next(100000));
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
