/*
 * Starts the client's network side and sends queued server commands. FetchServerAddress asks a
 * gateway for the command (GWAS) and CDN base URLs. When OBBENOR_LOCAL_SERVER is 1 it uses a fixed
 * local address instead. CheckStaticDataFileVersion compares embedded, persisted and CDN
 * static-data versions and downloads newer data, SignIn installs player data from the server's
 * reply, and DownloadExtraFiles fetches missing language and news files. Most of these paths end
 * by calling NotifyBootstrapStepComplete, failures included. SendCommand prefixes paths with
 * GwasBaseUrl, so it depends on the endpoint fetch, and one coroutine posts queued JSON in order,
 * retrying timeouts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obbenor.Game.UI;
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using Newtonsoft.Json;
using System.Collections;
using UnityEngine;
using System.Text;

namespace Obbenor.Game.Network
{
    /// <summary>
    /// Its dependencies are resolved through the static and instance properties below on every
    /// access, not stored in fields.
    /// </summary>
    public class NetworkManager : ISingleton
    {
        /// <summary>
        /// Root of the endpoint lookup; GetGatewayUrl appends the protocol version, service name,
        /// environment and app version to it.
        /// </summary>
        private const string GatewayBaseUrl = "http://gateway.server.example:17091/api";
        /// <summary>
        /// These segments make up the gateway path, and Environment is also part of every CDN path
        /// built by GetCdnUrl.
        /// </summary>
        private const string ProtocolVersion = "1001";
        private const string ServiceName = "APO";
        private const string Environment = "PRODUCTION";
        /// <summary>
        /// All popup constants are localization keys passed to LocalizationManager.GetString, not
        /// the displayed text.
        /// </summary>
        private const string ServerErrorPopupTitle = "server_error_popup_title";
        private const string ServerErrorPopupText = "server_error_popup_text";
        private const string UpdatePopupTitle = "update_popup_title";
        private const string UpdatePopupText = "update_popup_text";
        private const string UpdatePopupButton = "update_popup_button";
        private const string MaintenanceBreakPopupTitle = "maintenance_break_popup_title";
        private const string MaintenanceBreakPopupText = "maintenance_break_popup_text";

        /// <summary>
        /// Shown by OnSignedIn when the sign-in result is 100.
        /// </summary>
        private const string BannedUserMessage = "banned_notice_popup_message";//用户被禁言

        /// <summary>
        /// Read once when the instance is created; when true, FetchServerAddress skips the gateway
        /// and points both GWAS and CDN at LocalServerBaseUrl.
        /// </summary>
        private bool useLocalServer = System.Environment.GetEnvironmentVariable("OBBENOR_LOCAL_SERVER") == "1";//默认使用外部服务器; OBBENOR_LOCAL_SERVER=1 uses the local server
        private const string LocalServerBaseUrl = "http://localhost:17080";//用于连接本地代码服务器

        private const string KeyChainUserName = "PaleLandsUser";
        private string deviceId;

        public static string DuidOverride = string.Empty;

        /// <summary>
        /// When set, ProcessRequests logs each outgoing URL and payload and each response body.
        /// </summary>
        public static bool PrintServerCommunication;
        /// <summary>
        /// When set, OnServerError drops errors instead of forwarding them to ServerEventCallback;
        /// the error popups still appear.
        /// </summary>
        public static bool IgnoreServerErrors;

        /// <summary>
        /// Timeouts are checked against DateTime.Now each frame. 8000 ms covers commands, version
        /// and static data fetches, and 60000 ms covers image downloads in the extra-file pass.
        /// </summary>
        private const float CommandTimeoutTimeMillis = 8000;
        private const float ImageDownloadTimeoutTimeMillis = 60000;

        /// <summary>
        /// A timed-out request is sent at most three times: attempts 1 to 3 send, and on attempt 4
        /// a server error popup replaces the send.
        /// </summary>
        private const int MaxSendAttempts = 3;

        /// <summary>
        /// Read in the constructor, so networkStats exists only if this is true then;
        /// ProcessRequests and GetNetworkStatsCsv check it before touching the dictionary.
        /// </summary>
        private static bool recordStats = false;

        /// <summary>
        /// FIFO of pending posts, each left at the head until its response has been handled.
        /// </summary>
        private Queue<CommandRequest> commandRequests;
        /// <summary>
        /// Guards against starting a second ProcessRequests coroutine, so commands go out one at a
        /// time in enqueue order.
        /// </summary>
        private bool requestTaskRunning;

        /// <summary>
        /// Receives the error text when a server error popup's confirm action runs OnServerError.
        /// </summary>
        public Action<string> ServerEventCallback;
        /// <summary>
        /// Receives the endpoint response's additional map after a successful endpoint fetch.
        /// </summary>
        public Action<Dictionary<string, string>> AddtionalDataCallback;

        /// <summary>
        /// Newest static data version known locally and sent with sign-in; it is raised to the CDN
        /// version once a newer file is being downloaded.
        /// </summary>
        private int localStaticDataVersion;

        private Dictionary<string, CommandNetworkStats> networkStats;

        /// <summary>
        /// Used to encode payloads and to decode every downloaded body as UTF-8.
        /// </summary>
        private UTF8Encoding encoding = new UTF8Encoding();

        /// <summary>
        /// TimeSpan form of CommandTimeoutTimeMillis, used by ProcessRequests.
        /// </summary>
        private TimeSpan CommandTimeoutTime = TimeSpan.FromMilliseconds(CommandTimeoutTimeMillis);

        // needed to update apo_ver and apo properly
        private bool usingEmbeddedData = true;

        /// <summary>
        /// AuthorizedSuccess starts true, and only an UpdateRequired or MaintenanceBreak endpoint
        /// result clears it.
        /// </summary>
        public NetworkManager()
        {
            commandRequests = new Queue<CommandRequest>();

            UseLocalUserData = false;
            AuthorizedSuccess = true;

            // The device id is read once here and reused for every sign-in.
            SetDeviceId();

            if (recordStats)
            {
                networkStats = new Dictionary<string, CommandNetworkStats>();
            }
        }

        /// <summary>
        /// Each accessor resolves through MainContext when called, so it returns whichever instance
        /// is registered at that moment.
        /// </summary>
        private static IOC.Context context
        {
            get
            {
                return MainContext.Instance;
            }
        }

        private static ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<ILoggerHandler>(true);
            }
        }

        private static TaskManager taskManager
        {
            get
            {
                return context.GetInstance<TaskManager>(true);
            }
        }

        private static UserDataModel userDataModel
        {
            get
            {
                // Reads the local user data at call time, so after SetLocalUserData in
                // OnLoadPlayerData it returns the newly loaded object.
                return context.GetInstance<UserDataManager>(true).GetLocalUserData();
            }
        }

        private static UserDataManager userDataManager
        {
            get
            {
                return context.GetInstance<UserDataManager>(true);
            }
        }

        /// <summary>
        /// Unlike the other accessors, this one uses GlobalManager's own instance rather than the
        /// context.
        /// </summary>
        private GlobalManager globalManager
        {
            get
            {
                return GlobalManager.Instance;
            }
        }

        private static LocalizationManager localizationManager
        {
            get
            {
                return context.GetInstance<LocalizationManager>(true);
            }
        }

        private IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>(true);
            }
        }

        private ITimeSource timeSource
        {
            get
            {
                return context.GetInstance<ITimeSource>(true);
            }
        }

        public string GwasBaseUrl { get; private set; }

        public string CdnBaseUrl { get; private set; }

        /// <summary>
        /// Optional extra path segment that GetCdnUrl appends only when it is non-empty.
        /// </summary>
        public string CdnFolderName { get; private set; }

        public string DeviceId
        {
            get { return deviceId; }
        }

        public string CurrentSessionId { get; set; }

        /// <summary>
        /// When true, SendCommand calls the callback with null at once and sends nothing.
        /// </summary>
        public bool UseLocalUserData { get; set; }

        public bool AuthorizedSuccess { get; private set; }

        /// <summary>
        /// Cast from the numeric result in the sign-in response; it is set to 1 when
        /// FakeFirstSignIn returns true.
        /// </summary>
        public SignInPlayerCommand.Result LastSignInResult { get; private set; }

        /// <summary>
        /// In gateway mode the step finishes asynchronously, and OnServerEndpointFetched or the
        /// failure delegate reports it. In local mode it completes at once.
        /// </summary>
        public void FetchServerAddress()
        {
            if (!useLocalServer)
            {
                string url = GetGatewayUrl();
                logger.Log("Requesting endpoint from " + url);
                // On timeout or transport error the step is still reported complete so bootstrap
                // goes on, with the base URLs left unset.
                IEnumerator request = FetchResponseFromUrl(url, OnServerEndpointFetched, delegate ()
                {
                    logger.LogError("Could not fetch server endpoint");
                    context.GetInstance<BootstrapManager>(true).NotifyBootstrapStepComplete();
                });
                taskManager.StartCoroutine(request);
            }
            else
            {
                GwasBaseUrl = LocalServerBaseUrl;
                CdnBaseUrl = LocalServerBaseUrl;
                context.GetInstance<BootstrapManager>(true).NotifyBootstrapStepComplete();
            }
        }

        /// <summary>
        /// Sends localStaticDataVersion, which CheckStaticDataFileVersion sets, so the version
        /// check has to run first; OnSignedIn handles the reply.
        /// </summary>
        public void SignIn()
        {
            SignInPlayerCommand command = new SignInPlayerCommand(localStaticDataVersion, deviceId, OnSignedIn);
            command.Send();
        }

        /// <summary>
        /// For example, with embedded version 12 and persisted 15 with the data file present,
        /// version becomes 15 and usingEmbeddedData false. With persisted 10, the persisted files
        /// are deleted and 12 is kept.
        /// </summary>
        public void CheckStaticDataFileVersion()
        {
            int version;
            string hash;
            // If no embedded version can be read, the step is reported complete and no remote
            // check is made.
            if (!StaticDataUtil.GetEmbeddedStaticDataVersionAndHash(out version, out hash))
            {
                context.GetInstance<BootstrapManager>(true).NotifyBootstrapStepComplete();
                return;
            }
            logger.Log("Embedded static data version: " + version);

            int persistentVersion;
            string persistentHash;
            if (StaticDataUtil.GetPersistentStaticDataVersionAndHash(out persistentVersion, out persistentHash))
            {
                logger.Log("Persistent static data version: " + persistentVersion);
                // The persisted copy must be strictly newer and its data file must exist; equal
                // versions fall through and the persisted files are deleted.
                if (persistentVersion > version && File.Exists(StaticDataUtil.GetPersistentStaticDataFilePath()))
                {
                    version = persistentVersion;
                    // needed to update apo_ver and apo properly
                    usingEmbeddedData = false;
                }
                else
                {
                    logger.Log("Persistent static data out of date or missing");
                    StaticDataUtil.DeletePersistentVersionFile();//删除apo_client_ver数据文件 从服务器重新下载最新数据
                    StaticDataUtil.DeletePersistentStaticData();//删除apo_client文件 从服务器重新下载最新数据
                }
            }
            else
            {
                // With no readable persistent version file, any leftover persistent data is
                // removed.
                StaticDataUtil.DeletePersistentStaticData();
            }

            localStaticDataVersion = version;

            // The CDN URL depends on CdnBaseUrl, so this needs FetchServerAddress to have
            // finished.
            string url = GetCdnUrl() + "/apo_client_ver.json";
            logger.Log("Requesting static data version from " + url);
            IEnumerator request = FetchResponseFromUrl(url, OnStaticDataVersionFileDownloaded, delegate ()
            {
                logger.LogError("Could not compare server static data version");
                context.GetInstance<BootstrapManager>(true).NotifyBootstrapStepComplete();
            });
            taskManager.StartCoroutine(request);
        }

        /// <summary>
        /// url is relative to GwasBaseUrl. The callback runs later from ProcessRequests with the
        /// response body, and any exception it throws is logged and discarded.
        /// </summary>
        public void SendCommand(string url, string payloadJson, Action<string> responseCallback)
        {
            if (UseLocalUserData)
            {
                responseCallback(null);
                return;
            }

            string fullUrl = GwasBaseUrl + url;
            CommandRequest request = new CommandRequest { Url = fullUrl, PayloadJson = payloadJson, ResponseCallback = responseCallback };

            commandRequests.Enqueue(request);
            // If the loop is already running, this call only enqueues, and the running coroutine
            // picks up the new request.
            if (!requestTaskRunning)
            {
                requestTaskRunning = true;
                taskManager.StartCoroutine(ProcessRequests());
            }
        }

        public int GetStaticDataVersion()
        {
            return localStaticDataVersion;
        }

        public bool IsUsingEmbeddedData()
        {
            return usingEmbeddedData;
        }

        /// <summary>
        /// Called through the confirm action of the server error popups built in ProcessRequests.
        /// </summary>
        public void OnServerError(string errorMessage)
        {
            if (!IgnoreServerErrors && ServerEventCallback != null)
            {
                ServerEventCallback(errorMessage);
            }
        }

        public static Guid GenerateCommandID()
        {
            return Guid.NewGuid();
        }

        /// <summary>
        /// Callback for SignInPlayerCommand; it stores the result and time, loads player data when
        /// allowed, then completes the bootstrap step.
        /// </summary>
        private void OnSignedIn(string sessionId, SignInPlayerCommand.Response response, UnderAttackData underAttackState)
        {
            // Result 100 shows the banned popup without buttons and returns before anything else,
            // including the bootstrap notification.
            if (response.Result == 100)
            {
                AlertPopup alert = globalManager.CreateAlertPopup();
                alert.InitializeWithoutButtons(localizationManager.GetString(BannedUserMessage));
                return;
            }

            if (userDataManager.FakeFirstSignIn())
            {
                response.Result = 1;
            }

            LastSignInResult = (SignInPlayerCommand.Result)response.Result;

            userDataManager.UnderAttackState = underAttackState;

            // Passes the server time together with the local clock reading taken now.
            Obbenor.Game.Core.GlobalManager.Instance.SetTime(response.ServerTime, DateTime.Now);

            // Under-attack results skip loading player data; only UnderAttackState is stored, and
            // bootstrap still completes.
            if (LastSignInResult != SignInPlayerCommand.Result.UnderAttack && LastSignInResult != SignInPlayerCommand.Result.WillUnderAttackSoon)
            {
                UserDataModel playerData = UserDataModel.DecompressUserData(response.CompressedPlayerData, response.CompressedHomeSiteRecoveryData);
                OnLoadPlayerData(playerData);
            }

            context.GetInstance<BootstrapManager>(true).NotifyBootstrapStepComplete();
        }

        private void OnLoadPlayerData(UserDataModel playerData)
        {
            // Post-processing runs before the comparison below, so change records are built from
            // the processed data.
            userDataManager.PostProcessUserData(playerData);

            // order trucks
            playerData.CargoTrucks.Sort((truckA, truckB) => truckA.Id.CompareTo(truckB.Id));

            // update difference in inventories in order to play asset delivery notifications
            UserDataModel oldData = userDataManager.GetLocalUserData();
            // Must run before SetLocalUserData, since GetLocalUserData still returns the previous
            // data here.
            DataUtil.RecordUserDataChanges(oldData, playerData);

            userDataManager.SetLocalUserData(playerData);

            KeepConnectionAlive.StartKeepAliveSequence();//开始连接定时

            // userDataModel now returns the data set just above, so the flag goes onto the loaded
            // model and is then sent to the server.
            if (userDataModel.TutorialFlags.Contains("_TUTORIAL_DONE")
                && !userDataModel.TutorialFlags.Contains("_FIRST_REFUGEE_ARRIVED")
                && playerData.RefugeeArrivals.Count > 0)
            {
                // Fake tutorial flag to mark user had FR arrived at start of gameplay
                userDataModel.TutorialFlags.Add("_FIRST_REFUGEE_ARRIVED");

                UpdateTutorialFlagsCommand updateFlagsCommand = new UpdateTutorialFlagsCommand(userDataModel.TutorialFlags);
                updateFlagsCommand.Send();
            }
        }

        /// <summary>
        /// The persistent file is deleted before the request, and only OnStaticDataDownloaded
        /// writes it again.
        /// </summary>
        private void DownloadLatestStaticData()
        {
            StaticDataUtil.DeletePersistentStaticData();
            string url = GetCdnUrl() + "/apo_client.json.zip";
            logger.Log("Requesting static data from " + url);
            IEnumerator request = FetchResponseFromUrl(url, OnStaticDataDownloaded, delegate ()
            {
                logger.LogError("Static data is out of date, but failed to download latest static data from server");
                context.GetInstance<BootstrapManager>(true).NotifyBootstrapStepComplete();
            }
            , CommandTimeoutTimeMillis);
            taskManager.StartCoroutine(request);
        }

        public void DownloadExtraFiles()
        {
            taskManager.StartCoroutine(DownloadExtraFilesCoroutine());
        }

        /// <summary>
        /// Builds a list of news image URLs from the current news items and all news popups, hands
        /// it to the helper with the language list, and then fetches missing files one at a time.
        /// </summary>
        private IEnumerator DownloadExtraFilesCoroutine()
        {
            LanguageList languageList = LocalizationDataUtil.LoadLanguageList();
            CurrentNewsData newsData = staticData.GetFirstDataComponent<CurrentNewsData>("CurrentNews", false);
            List<NewsPopupData> allNewsPopups = staticData.GetAllDataComponents<NewsPopupData>();
            List<string> newsUrls = new List<string>();
            // When the localise flag is set, NewsImageUrl is a localization key and its translated
            // value is used as the URL.
            for (int i = 0; i < newsData.NewsItems.Count; i++)
            {
                string url = (newsData.NewsItems[i].LocaliseImageUrl) ?
                    localizationManager.GetString(newsData.NewsItems[i].NewsImageUrl) :
                    newsData.NewsItems[i].NewsImageUrl;

                newsUrls.Add(url);
            }

            for (int i = 0; i < allNewsPopups.Count; i++)
            {
                string url = (allNewsPopups[i].LocalizeImage) ?
                    localizationManager.GetString(allNewsPopups[i].ImageUrl) :
                    allNewsPopups[i].ImageUrl;

                // A popup's URL is added only if it is not already listed, so an image shared with
                // a news item is requested once.
                if (!newsUrls.Contains(url))
                {
                    newsUrls.Add(url);
                }
            }

            ExtraFileDownloadHelper helper = new ExtraFileDownloadHelper(languageList, newsUrls);

            // loop until we've checked all files
            while (helper.State != ExtraFileDownloadHelper.HelperState.DONE)
            {
                // continue to next file if we already have a persistent copy of a file
                string downloadFilePath = ExtraFileDownloadHelper.GetPersistentExtraFilePath(helper.GetCurrentDownloadFile());
                // A file already on disk is not fetched again; the helper just moves to the next
                // one.
                if (File.Exists(downloadFilePath))
                {
                    helper.PrepareForNextDownload();
                    continue;
                }

                // first get the URL from the full path (some extra files are localised so we need to retrieve
                // the localised url first)
                string url = localizationManager.GetString(helper.GetCurrentDownloadFile());
                // The URL is taken relative to the same CDN folder used for static data.
                url = GetCdnUrl() + "/" + url;

                // prepare helper to wait for callback
                helper.WaitForResponse();
                // WaitForResponse has to be called before the request starts, so the loop below
                // sees WAITING_FOR_RESPONSE until one of the helper's callbacks changes the state.
                IEnumerator request = FetchResponseFromUrl(url, helper.OnResponse, helper.OnNoResponse,
                    helper.GetCurrentDownloadIsImage() ? ImageDownloadTimeoutTimeMillis : CommandTimeoutTimeMillis);
                taskManager.StartCoroutine(request);
                // Yields frame by frame, so downloads run one after another rather than in
                // parallel.
                while (helper.State == ExtraFileDownloadHelper.HelperState.WAITING_FOR_RESPONSE)
                {
                    yield return null;
                }

                // A failed file is only logged; the pass moves on and still completes the
                // bootstrap step at the end.
                if (!helper.LastDownloadSuccessful)
                {
                    logger.LogError("Failed to download latest file " + helper.GetCurrentDownloadFile());
                }

                helper.PrepareForNextDownload();
            }

            // extra files downloaded! Move on
            context.GetInstance<BootstrapManager>(true).NotifyBootstrapStepComplete();
        }

        /// <summary>
        /// Sends a GET and polls each frame. Exactly one callback runs: OnNoResponse on timeout or
        /// error, otherwise OnResponse with the raw bytes and the downloaded count.
        /// </summary>
        private IEnumerator FetchResponseFromUrl(string url, Action<byte[], int> OnResponse, Action OnNoResponse, float timeoutTimeMillis = CommandTimeoutTimeMillis)
        {
            bool timedOut = false;
            DateTime requestSentTime = DateTime.Now;
            using (WWW www = new WWW(url))
            {
                // The loop ends on completion, on a non-null error, or once the elapsed time
                // passes the timeout.
                while (!www.isDone && www.error == null)
                {
                    if (DateTime.Now > requestSentTime + TimeSpan.FromMilliseconds(timeoutTimeMillis))
                    {
                        timedOut = true;
                        break;
                    }
                    yield return null;
                }

                if (timedOut || !string.IsNullOrEmpty(www.error))
                {
                    OnNoResponse();
                    yield break;
                }

                // Callers decode only the first bytesDownloaded bytes of the array.
                OnResponse(www.bytes, www.bytesDownloaded);
            }
        }

        /// <summary>
        /// Sends queued commands one at a time. Because the head is only peeked, a retry resends
        /// the same request.
        /// </summary>
        private IEnumerator ProcessRequests()
        {
            int attempt = 0;
            while (commandRequests.Count > 0)
            {
                CommandRequest currentRequest = commandRequests.Peek();

                attempt++;
                // The waiting-signal UI is shown from the second attempt on and hidden on a first
                // attempt.
                if (attempt > 1)
                {
                    GlobalManager.Instance.ShowWaitingSignalUI();
                }
                else
                {
                    GlobalManager.Instance.HideWaitingSignalUI();
                }
                if (attempt > MaxSendAttempts)
                {
                    string error = "Maximum attempt limit reached for network time-outs.";//到达网络延迟的极限 -- 服务器断开 重新连接

                    GlobalManager.Instance.CreateSystemPopup().CreateConfirmPopup(
                        localizationManager.GetString(ServerErrorPopupTitle),
                        localizationManager.GetString(ServerErrorPopupText),
                        localizationManager.GetString("try_again"),
                        true,
                        () => OnServerError(error)
                    );

                    GlobalManager.Instance.HideWaitingSignalUI();
                    // Clearing the flag lets the next SendCommand start a new loop; the failed
                    // request stays at the head and is sent first then.
                    requestTaskRunning = false;
                    yield break;
                }
                if (PrintServerCommunication)
                {
                    logger.Log(string.Format("Sending command to URL {0} with payload\n{1} ", currentRequest.Url, currentRequest.PayloadJson));
                }
                // Each command is posted as a UTF-8 JSON body.
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Content-Type", "application/json");
                byte[] payloadBytes = encoding.GetBytes(currentRequest.PayloadJson);
                DateTime commandSentTime = DateTime.Now;
                bool timedOut = false;
                using (WWW www = new WWW(currentRequest.Url, payloadBytes, headers))
                {
                    while (!www.isDone && www.error == null)
                    {
                        if (DateTime.Now > commandSentTime + CommandTimeoutTime)
                        {
                            timedOut = true;
                            break;
                        }
                        yield return null;
                    }

                    if (timedOut)
                    {
                        logger.LogError(string.Format("Server communication timed out.\nCommand URL: {0}\nContents: {1}", currentRequest.Url, currentRequest.PayloadJson));
                        // Jumps back to the loop check with the same head and a higher attempt
                        // count; leaving the using block disposes this WWW first.
                        continue;
                    }

                    // Transport errors are not retried: a popup is shown and processing stops with
                    // the request still queued.
                    if (!string.IsNullOrEmpty(www.error))
                    {
                        string error = string.Format("Communication error with server.\nCommand URL: {0}\nContents: {1}\nError message: {2}", currentRequest.Url, currentRequest.PayloadJson, www.error);
                        logger.LogError(error);

                        GlobalManager.Instance.CreateSystemPopup().CreateConfirmPopup(
                           localizationManager.GetString(ServerErrorPopupTitle),
                           localizationManager.GetString(ServerErrorPopupText),
                           localizationManager.GetString("try_again"),
                           true,
                           () => OnServerError(error)
                        );

                        requestTaskRunning = false;
                        yield break;
                    }

                    // Counts are kept per full command URL, including the GWAS base.
                    if (recordStats)
                    {
                        CommandNetworkStats stat;
                        if (networkStats.ContainsKey(currentRequest.Url))
                        {
                            stat = networkStats[currentRequest.Url];
                        }
                        else
                        {
                            stat = new CommandNetworkStats { CommandUrl = currentRequest.Url };
                            networkStats.Add(currentRequest.Url, stat);
                        }
                        stat.SentCommandCount++;
                        stat.SentTotalBytes += payloadBytes.Length;
                        stat.ResponseTotalBytes += www.bytesDownloaded;
                    }

                    string response = encoding.GetString(www.bytes, 0, www.bytesDownloaded);

                    // An empty body is treated like a lost connection rather than passed to the
                    // callback.
                    if (string.IsNullOrEmpty(response))
                    {
                        string error = "Empty response from server. Network may be disconnected.";

                        GlobalManager.Instance.CreateSystemPopup().CreateConfirmPopup(
                            localizationManager.GetString(ServerErrorPopupTitle),
                            localizationManager.GetString("connection_error_popup_text"),
                            localizationManager.GetString("try_again"),
                            true,
                            () => OnServerError(error)
                        );

                        GlobalManager.Instance.HideWaitingSignalUI();
                        requestTaskRunning = false;
                        yield break;
                    }
                    if (PrintServerCommunication)
                    {
                        logger.Log("Response from server:\n" + response);
                    }


                    // The callback runs before Dequeue, so a SendCommand made inside it only
                    // enqueues because requestTaskRunning is still true.
                    HandleRequestResponse(currentRequest, response);

                    commandRequests.Dequeue();
                    // Resetting attempt gives the next request its own three sends.
                    attempt = 0;
                }
            }

            // The queue is empty here; clearing the flag lets the next SendCommand start a fresh
            // loop.
            GlobalManager.Instance.HideWaitingSignalUI();
            requestTaskRunning = false;
        }

        /// <summary>
        /// Catching here keeps one failing handler from stopping the queue or skipping the Dequeue.
        /// </summary>
        private void HandleRequestResponse(CommandRequest request, string response)
        {
            try
            {
                request.ResponseCallback(response);
            }
            catch (Exception ex)
            {
                logger.LogError("Exception during command callback: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        private void OnServerEndpointFetched(byte[] responseBytes, int bytesDownloaded)
        {
            string json = encoding.GetString(responseBytes, 0, bytesDownloaded);
            // An empty or null JSON body gives null, which counts as failure; missing fields keep
            // the constructor defaults, so an object without result counts as Success.
            EndpointResponse response = JsonConvert.DeserializeObject<EndpointResponse>(json);
            if (response != null && response.result == (int)EndpointResult.Success)
            {
                GwasBaseUrl = "http://" + response.gwas;
                CdnBaseUrl = "http://" + response.cdn;
                CdnFolderName = response.folderName;

                if (AddtionalDataCallback != null)
                {
                    AddtionalDataCallback(response.additional);
                }

                logger.Log(string.Format("Endpoint fetched. GWAS: {0} CDN: {1} Folder name: {2}", GwasBaseUrl, CdnBaseUrl, response.folderName));
            }
            else
            {
                // UpdateRequired and MaintenanceBreak return before the bootstrap notification
                // below, leaving the popup as the next step.
                if (response != null && response.result == (int)EndpointResult.UpdateRequired)
                {
                    AuthorizedSuccess = false;
                    ShowUpdateGamePopup();
                    return;
                }

                if (response != null && response.result == (int)EndpointResult.MaintenanceBreak)
                {
                    AuthorizedSuccess = false;
                    ShowMaintenanceBreakPopup();
                    return;
                }
                // Any other result, including Fail, is logged and bootstrap goes on with the URLs
                // unchanged.
                logger.LogError("Problem encountered when fetching endpoint. Response:\n" + json);

            }

            context.GetInstance<BootstrapManager>(true).NotifyBootstrapStepComplete();
        }

        /// <summary>
        /// Returns one CSV row per command URL, then a line with whole seconds since startup.
        /// </summary>
        public string GetNetworkStatsCsv()
        {
            if (!recordStats)
            {
                return "Not recording stats";
            }
            List<string> keys = new List<string>(networkStats.Keys);
            StringBuilder sb = new StringBuilder();
            sb.Append("Command, Sent count, Total bytes up, Total bytes down\n");
            for (int i = 0; i < keys.Count; i++)
            {
                sb.Append(networkStats[keys[i]].GetCsvString()).Append("\n");
            }
            sb.Append("\n");
            sb.Append("Total seconds runtime,").Append(((int)Time.realtimeSinceStartup).ToString()).Append("\n");

            return sb.ToString();
        }

        /// <summary>
        /// Reloads translations, then reports the bootstrap step complete.
        /// </summary>
        private void OnExtraFilesDownloaded()
        {
            localizationManager.LoadTranslation();
            context.GetInstance<BootstrapManager>(true).NotifyBootstrapStepComplete();
        }

        /// <summary>
        /// Confirming opens the app's market details URL.
        /// </summary>
        public static void ShowUpdateGamePopup()
        {
            GlobalManager.Instance.CreateSystemPopup().CreateConfirmPopup(
                localizationManager.GetString(UpdatePopupTitle),
                localizationManager.GetString(UpdatePopupText),
                localizationManager.GetString(UpdatePopupButton),
                false,
                () => Application.OpenURL("market://details?id=com.obbenor.apo")
            );
        }

        /// <summary>
        /// Confirming calls RestartGame.
        /// </summary>
        public static void ShowMaintenanceBreakPopup()
        {
            GlobalManager.Instance.CreateSystemPopup().CreateConfirmPopup(
                localizationManager.GetString(MaintenanceBreakPopupTitle),
                localizationManager.GetString(MaintenanceBreakPopupText),
                localizationManager.GetString("try_again"),
                true,
                        () => GlobalManager.Instance.RestartGame()
            );
        }

        /// <summary>
        /// For example, with local 12 and remote 15, all persistent JSON except user data is
        /// deleted, the version file is written, the version is set to 15 and a download starts. If
        /// remote is 12 or unparseable, the step completes.
        /// </summary>
        private void OnStaticDataVersionFileDownloaded(byte[] responseBytes, int bytesDownloaded)
        {
            string json = encoding.GetString(responseBytes, 0, bytesDownloaded);

            int version;
            string hash;
            if (StaticDataUtil.GetFileVersionFromVersionInfoJson("apo_client.json", json, out version, out hash) && version > localStaticDataVersion)//如果服务器上的数据版本比本地新 则重新下载
            {
                StaticDataUtil.DeleteAllPersistentJsonDataExceptUserData();
                StaticDataUtil.WritePersistentVersionFile(json);
                logger.Log("Static data is out of date with remote. Downloading latest version.");
                localStaticDataVersion = version;
                // needed to update apo_ver and apo properly
                usingEmbeddedData = false;
                DownloadLatestStaticData();
            }
            else
            {
                logger.Log("Static data is up to date");
                context.GetInstance<BootstrapManager>(true).NotifyBootstrapStepComplete();
            }
        }

        /// <summary>
        /// The body is read as a UTF-8 string, decompressed by CompressionUtil, and the resulting
        /// JSON is persisted.
        /// </summary>
        private void OnStaticDataDownloaded(byte[] responseBytes, int bytesDownloaded)
        {
            string compressed = encoding.GetString(responseBytes, 0, bytesDownloaded);

            string json = CompressionUtil.DecompressString(compressed);
            StaticDataUtil.WritePersistentStaticData(json);

            logger.Log("Latest static data downloaded");
            context.GetInstance<BootstrapManager>(true).NotifyBootstrapStepComplete();
        }

        /// <summary>
        /// Produces GatewayBaseUrl/1001/APO/PRODUCTION/ followed by the app version.
        /// </summary>
        private string GetGatewayUrl()
        {
            return string.Format("{0}/{1}/{2}/{3}/{4}", GatewayBaseUrl, ProtocolVersion, ServiceName, Environment, Application.version);
        }

        /// <summary>
        /// For example CdnBaseUrl/PRODUCTION/&lt;app version&gt;, with /&lt;folder&gt; added when
        /// CdnFolderName is set.
        /// </summary>
        private string GetCdnUrl()
        {
            if (string.IsNullOrEmpty(CdnFolderName))
            {
                return string.Format("{0}/{1}/{2}", CdnBaseUrl, Environment, Application.version);
            }
            else
            {
                return string.Format("{0}/{1}/{2}/{3}", CdnBaseUrl, Environment, Application.version, CdnFolderName);
            }
        }

        /// <summary>
        /// Takes Unity's SystemInfo.deviceUniqueIdentifier and logs it through
        /// Context.DefaultLogger rather than the context-resolved logger.
        /// </summary>
        private void SetDeviceId()
        {
            deviceId = SystemInfo.deviceUniqueIdentifier;
            Context.DefaultLogger.Log("Device UID: " + deviceId);

        }

        /// <summary>
        /// Delegates to the ITimeSource currently registered in the context.
        /// </summary>
        public DateTime GetTime()
        {
            return timeSource.GetTime();
        }

        #region structs

        /// <summary>
        /// One queued command: the absolute URL, its JSON body and the handler for the response
        /// text.
        /// </summary>
        private class CommandRequest
        {
            public string Url;
            public string PayloadJson;
            public Action<string> ResponseCallback;
        }

        /// <summary>
        /// Field names match the gateway JSON keys, and the constructor defaults fill any keys the
        /// response leaves out.
        /// </summary>
        private class EndpointResponse
        {
            public int result;
            public string gwas;
            public string cdn;
            public string folderName;
            public Dictionary<string, string> additional;

            public EndpointResponse()
            {
                result = (int)EndpointResult.Success;
                gwas = string.Empty;
                cdn = string.Empty;
                folderName = string.Empty;
                additional = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Numeric codes compared against EndpointResponse.result in OnServerEndpointFetched.
        /// </summary>
        private enum EndpointResult
        {
            MaintenanceBreak = -201,
            UpdateRequired = -101,
            Fail = -1,
            Success = 0
        }

        /// <summary>
        /// Running totals for one command URL, which GetNetworkStatsCsv turns into one CSV row.
        /// </summary>
        private class CommandNetworkStats
        {
            public string CommandUrl;
            public int SentCommandCount;
            public int SentTotalBytes;
            public int ResponseTotalBytes;

            public string GetCsvString()
            {
                return string.Format("{0}, {1}, {2}, {3}", CommandUrl, SentCommandCount, SentTotalBytes, ResponseTotalBytes);
            }
        }
        #endregion


    }
}
