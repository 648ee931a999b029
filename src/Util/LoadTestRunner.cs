/*
 * Replays a recorded session against the server as several simulated clients and shows their
 * progress on screen. Start hooks the task manager, fetches the server address and loads the
 * recording before starting one RunClient coroutine per client, in that order, since the
 * coroutines and Update read the loaded list. Each coroutine signs in, sets a name, then posts
 * each recorded payload once its replay clock passes the recorded send time, counting failures in
 * its Errors field. Update redraws a status table from that shared state every frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.GameEvent;
using Obbenor.Game.Network;
using System;
using Newtonsoft.Json;

namespace Obbenor.Game.Util
{
    public class LoadTestRunner : MonoBehaviour
    {
        /// <summary>
        /// Both formats take the run's random number, then the client index: 4821 and 2 give
        /// 4821Bot2 and 4821TestDuid2.
        /// </summary>
        private const string ClientNameFormat = "{0}Bot{1}";
        private const string ClientDuidFormat = "{0}TestDuid{1}";

        public int StaticDataVersion;
        public int TestClients = 1;
        public float MaxSpacingSecs = 2f;
        public bool WaitBeforeSignIn = true;
        public Text StatusText;

        /// <summary>
        /// State written by one RunClient coroutine and read by Update. RunTime is the replay clock
        /// in seconds and starts negative to stagger clients; NextPayloadIndex also counts commands
        /// sent; Errors becomes -1 when sign-in is rejected.
        /// </summary>
        private class LoadTestClient
        {
            public float RunTime;
            public string Name;
            public string Duid;
            public string SessionId;
            public int NextPayloadIndex;
            public int Errors;
        }

        private List<LoadTestClient> clients;
        private UTF8Encoding encoding = new UTF8Encoding();
        /// <summary>
        /// Eight seconds; the initializer can read the constant declared below because constants
        /// are compile-time values.
        /// </summary>
        private TimeSpan CommandTimeoutTime = TimeSpan.FromMilliseconds(CommandTimeoutTimeMillis);
        private const float CommandTimeoutTimeMillis = 8000f;

        private TaskManagerComponent taskManagerComponent;
        private NetworkManager networkManager;

        void Start()
        {
            MainContext.Instance.GetInstance<TaskManager>(true).OnRequestTaskManagerComponent = ProvideTaskManagerComponent;

            networkManager = new NetworkManager();
            networkManager.FetchServerAddress();

            // Must finish before InitializeClients, as the coroutines and Update index into
            // TestPayloads; reading throws if no recording file exists.
            LoadTestUtil.LoadRecordedTestData();
            InitializeClients();
        }

        /// <summary>
        /// Adds the component to this game object on the first request and returns that same
        /// instance for every later request, whatever name is passed.
        /// </summary>
        private TaskManagerComponent ProvideTaskManagerComponent(string name)
        {
            if (taskManagerComponent == null)
            {
                taskManagerComponent = gameObject.AddComponent<TaskManagerComponent>();
            }

            return taskManagerComponent;
        }

        private void InitializeClients()
        {
            clients = new List<LoadTestClient>();

            float initialDelay = 0f;
            System.Random rand = new System.Random();
            int clientHash = rand.Next(1000000);
            for (int i = 0; i < TestClients; i++)
            {
                // Offsets accumulate, so each client starts later than the one before by a random
                // gap below MaxSpacingSecs: gaps 1.0 and 0.5 give RunTimes -1.0 and -1.5.
                initialDelay -= (float)rand.NextDouble() * MaxSpacingSecs;
                var client = new LoadTestClient
                {
                    RunTime = initialDelay,
                    Name = string.Format(ClientNameFormat, clientHash, i.ToString()),
                    Duid = string.Format(ClientDuidFormat, clientHash, i.ToString()),
                    NextPayloadIndex = 0
                };
                clients.Add(client);
                StartCoroutine(RunClient(client));
            }
        }

        void Update()
        {
            // Rebuilt each frame. Columns are padded to 20 and 15 characters and each row sits in
            // rich-text color tags: green while Errors is 0, red otherwise, including the -1 of a
            // rejected sign-in. The command column reads sent over total, such as 3/40.
            StringBuilder status = new StringBuilder();
            status.Append("Name".PadRight(20))
                .Append("Run time".PadLeft(15))
                .Append("Command".PadLeft(15))
                .Append("Error".PadLeft(15))
                .Append("\n");
            for (int i = 0; i < TestClients; i++)
            {
                LoadTestClient client = clients[i];
                string color = client.Errors == 0 ? "#00ff00ff" : "#ff0000ff";
                status.Append($"<color={color}>")
                    .Append(client.Name.PadRight(20))
                    .Append(client.RunTime.ToString("0.00").PadLeft(15))
                    .Append($"{client.NextPayloadIndex}/{LoadTestUtil.TestPayloads.Count}".PadLeft(15))
                    .Append(client.Errors.ToString().PadLeft(15))
                    .Append("</color>")
                    .Append("\n");
            }
            StatusText.text = status.ToString();
        }

        private IEnumerator RunClient(LoadTestClient client)
        {
            // Wait for the network manager to have an address
            while (string.IsNullOrEmpty(networkManager.GwasBaseUrl))
            {
                yield return null;
            }

            if (WaitBeforeSignIn)
            {
                // RunTime is still the negative offset here, so a client at -1.5 signs in 1.5
                // seconds after the address arrives.
                yield return new WaitForSeconds(-client.RunTime);
            }

            // Packing dictionary of Header info
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");

            // Do SignIn before sending the data
            SignInPlayerCommand signInCommand = new SignInPlayerCommand(StaticDataVersion, client.Duid, (sessionId, signInResponse, underAttackState) => { });
            // The sign-in command only supplies the URL and JSON; the request is posted directly
            // with WWW, and passing a body makes it a POST.
            string url = networkManager.GwasBaseUrl + signInCommand.GetCommandUrl();
            string payloadJson = signInCommand.GetPayloadJson();
            byte[] payloadBytes = encoding.GetBytes(payloadJson);

            using (WWW www = new WWW(url, payloadBytes, headers))
            {
                // Polls once per frame until the request finishes, reports an error, or runs past
                // eight seconds.
                DateTime commandSentTime = DateTime.Now;
                bool timedOut = false;
                while (!www.isDone && www.error == null)
                {
                    if (DateTime.Now > commandSentTime + CommandTimeoutTime)
                    {
                        timedOut = true;
                        break;
                    }
                    yield return null;
                }
                // A timeout or transport error is only counted; the client still goes on to set
                // its name, with SessionId still null.
                if (timedOut)
                {
                    client.Errors++;
                    Debug.Log(String.Format("Server communication timed out.\nCommand URL: {0}\nContents: {1}", url, payloadJson));
                }
                else if (!string.IsNullOrEmpty(www.error))
                {
                    client.Errors++;
                    Debug.Log(String.Format("Communication error with server.\nCommand URL: {0}\nContents: {1}\nError message: {2}", url, payloadJson, www.error));
                }
                else
                {
                    string receivedData = encoding.GetString(www.bytes, 0, www.bytesDownloaded);
                    SignInPlayerCommand.Response response = JsonConvert.DeserializeObject<SignInPlayerCommand.Response>(receivedData);
                    // The session id is stored before the result check, but any result other than
                    // the two sign-in successes ends this client with Errors at -1, leaving its
                    // row red at command 0.
                    client.SessionId = response.SessionID;
                    if(response.Result == NetworkResult.SIGN_IN_SUCCESSFUL || response.Result == NetworkResult.SIGN_IN_FIRST_SUCCESSFUL)
                    {
                        Debug.Log(string.Format("{0} signed in. Response: {1} SessionID {2}",client.Name, response.Result, response.SessionID));
                    }
                    else
                    {
                        Debug.LogError(string.Format("{0} failed to sign in.\nPayload: {1}\nResponse: {2}", client.Name, payloadJson, response.Result));
                        client.Errors = -1;
                        yield break;
                    }
                }
            }

            // Send the name command to create the user
            SetNameCommand dummySetNameCommand = new SetNameCommand(string.Empty, null);
            // The SetNameCommand is built only for its URL; the payload is filled by hand from
            // this client's identity and session.
            SetNameCommand.Payload setNamePayload = new SetNameCommand.Payload
            {
                Duid = client.Duid,
                UserName = client.Name,
                SessionID = client.SessionId
            };
            url = networkManager.GwasBaseUrl + dummySetNameCommand.GetCommandUrl();
            payloadJson = JsonConvert.SerializeObject(setNamePayload);
            payloadBytes = encoding.GetBytes(payloadJson);
            // Only timeouts and transport errors count here; the response body is not read.
            using (WWW www = new WWW(url, payloadBytes, headers))
            {
                DateTime commandSentTime = DateTime.Now;
                bool timedOut = false;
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
                    client.Errors++;
                    Debug.Log(String.Format("Server communication timed out.\nCommand URL: {0}\nContents: {1}", url, payloadJson));
                }
                else if (!string.IsNullOrEmpty(www.error))
                {
                    client.Errors++;
                    Debug.Log(String.Format("Communication error with server.\nCommand URL: {0}\nContents: {1}\nError message: {2}", url, payloadJson, www.error));
                }
            }

            // The clock advances only here, by one frame's delta per pass, and at most one payload
            // goes out per pass; request wait time is not added. A client starting at -1.5 needs
            // about 1.5 seconds of passes before a payload recorded at 0 is sent.
            while (client.NextPayloadIndex < LoadTestUtil.TestPayloads.Count)
            {
                client.RunTime += Time.deltaTime;
                if (client.RunTime > LoadTestUtil.TestPayloads[client.NextPayloadIndex].SendTime)
                {
                    var testPayload = LoadTestUtil.TestPayloads[client.NextPayloadIndex];
                    // Recorded payload objects are shared by all clients; this client's Duid and
                    // SessionID are written and serialized with no yield between, so no other
                    // coroutine can change them first. The cast result is dereferenced, so each
                    // payload must be a SessionCommandPayload.
                    testPayload.Payload.Duid = client.Duid;
                    ((testPayload.Payload) as SessionCommandPayload).SessionID = client.SessionId;

                    url = networkManager.GwasBaseUrl + testPayload.Url;
                    payloadJson = JsonConvert.SerializeObject(testPayload.Payload);
                    payloadBytes = encoding.GetBytes(payloadJson);
                    using (WWW www = new WWW(url, payloadBytes, headers))
                    {
                        DateTime commandSentTime = DateTime.Now;
                        bool timedOut = false;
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
                            client.Errors++;
                            Debug.Log(String.Format("Server communication timed out.\nCommand URL: {0}\nContents: {1}", url, payloadJson));
                        }
                        else if (!string.IsNullOrEmpty(www.error))
                        {
                            client.Errors++;
                            Debug.Log(String.Format("Communication error with server.\nCommand URL: {0}\nContents: {1}\nError message: {2}", url, payloadJson, www.error));
                        }
                        else
                        {
                            string receivedData = encoding.GetString(www.bytes, 0, www.bytesDownloaded);
                            // A null response or any result other than SUCCESSFUL counts as an
                            // error and is logged with the 1-based command number; successes log
                            // nothing.
                            CommandResponse response = JsonConvert.DeserializeObject<CommandResponse>(receivedData);
                            string resultString = string.Empty;
                            if (response != null)
                            {
                                resultString = "Returned with code " + response.Result;
                            }
                            else
                            {
                                resultString = "Failed with response JSON: " + receivedData;
                            }
                            if (response == null || response.Result != NetworkResult.SUCCESSFUL)
                            {
                                client.Errors++;
                                Debug.Log(string.Format("{0} completed command {1}: {2}\t{3}\nPayload{4}",
                                    client.Name, 
                                    (client.NextPayloadIndex + 1).ToString(), 
                                    testPayload.Url, 
                                    resultString, 
                                    payloadJson));
                            }
                        }
                    }
                    // Advances after failures too, so no command is retried.
                    client.NextPayloadIndex++;
                }
                yield return null; // wait till next frame
            }

            // Not reached after a rejected sign-in, which ends with yield break.
            Debug.Log(client.Name + " is finished");
        }
    }
}
