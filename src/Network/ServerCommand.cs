/*
 * Base class for typed client-to-server commands. Send may first save local user data, then stamps
 * the payload with the player's current gas, supply and diamond, serializes it to indented JSON
 * and hands it to the network manager with OnResponse as the callback; with no payload it fakes a
 * default response after half a second instead. OnResponse reads only the common result code first
 * and routes negative codes to the network error path, with a popup for a duplicated session.
 * Otherwise it deserializes the full response type and passes it to the HandleResponse override.
 * Subclasses set payload, commandUrl and isWriteCommand before calling Send.
 */
using System;
using System.Collections;
using Obbenor.Game.AI;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using UnityEngine;
using Newtonsoft.Json;

namespace Obbenor.Game.Network 
{
	/// <summary>
	/// ResponseType must have a public parameterless constructor for the simulated path, because
	/// SimulateDelay builds it with Activator.CreateInstance.
	/// </summary>
	public abstract class ServerCommand<PayloadType, ResponseType> where PayloadType: CommandPayload where ResponseType: CommandResponse
	{
		/// <summary>
		/// When this is null, Send never contacts the server and SimulateDelay supplies the
		/// response instead.
		/// </summary>
		protected PayloadType payload;
		protected string commandUrl = string.Empty;
		/// <summary>
		/// Defaults to true, so every command saves local user data before sending unless a
		/// subclass clears it.
		/// </summary>
		protected bool isWriteCommand = true;

		/// <summary>
		/// The result code treated as a session opened on another device; any other negative code
		/// takes the generic error path.
		/// </summary>
		private const int FailDuplicatedSessionCode = -4;

		private const string AnotherDeviceConnectedPopupTitleStringId = "another_device_connected_popup_title";
		private const string AnotherDeviceConnectedPopupMessageStringId = "another_device_connected_popup_message";
		private const string AnotherDeviceConnectedPopupButtonStringId = "another_device_connected_popup_button";

		/// <summary>
		/// Each of these properties resolves its service from the context on every access rather
		/// than caching it.
		/// </summary>
		protected static Context context
		{
			get { return MainContext.Instance; }
		}
		protected static ILoggerHandler logger 
		{
			get { return context.GetInstance<ILoggerHandler>(true); }
		}
		protected static UserDataManager userDataManager
		{
			get { return context.GetInstance<UserDataManager>(true); }
		}
		protected static TaskManager taskManager 
		{
			get { return context.GetInstance<TaskManager>(true); }
		}
		protected static NetworkManager networkManager
		{
			get { return context.GetInstance<NetworkManager>(true); }
		}
		protected static LocalizationManager localizationManager
		{
			get { return context.GetInstance<LocalizationManager>(true); }
		}
		protected static GlobalManager globalManager
		{
			get { return GlobalManager.Instance; }
		}

        public void Send()
        {       
			// Local data is saved before the request goes out, so it is already persisted when the
			// reply arrives.
			if (isWriteCommand) {
				userDataManager.SaveLocalUserData();
			}

			if (payload != null)
			{
				UserDataModel localUserData = userDataManager.GetLocalUserData();
				if (localUserData != null) {
					// If there is no local user data, the payload is sent without a resource
					// snapshot.
					payload.SaveResourceInformation(
						localUserData.Gas,
						localUserData.Supply,
						localUserData.Diamond
					);
				}

				string payloadString = GetPayloadJson();
				networkManager.SendCommand(commandUrl, payloadString, OnResponse);
				// While a play test is being recorded, each sent payload is stored with its
				// real-time timestamp and URL.
				if (LoadTestUtil.IsRecordingPlayTest)
				{
					LoadTestUtil.AddPayload(Time.realtimeSinceStartup, commandUrl, payload);
				}
			}
			else
			{
				// The delay runs as a coroutine through the task manager, so the fake reply
				// arrives asynchronously, like a real one.
				taskManager.StartCoroutine(SimulateDelay());
			}
        }

        public string GetCommandUrl()
		{
			return commandUrl;
		}

		public string GetPayloadJson()
		{
			return JsonConvert.SerializeObject(payload, Formatting.Indented);
		}

        private IEnumerator SimulateDelay()
        {
            yield return new WaitForSeconds(0.5f);
            // The default response is serialized back to JSON, so OnResponse handles it exactly as
            // it would handle a server reply.
            ResponseType fakeResponse = (ResponseType) Activator.CreateInstance(typeof(ResponseType));
            OnResponse(JsonConvert.SerializeObject(fakeResponse, Formatting.Indented));
        }

		protected void SetCommandTextFromParameters(string commandName, params object[] parameters)
		{
			commandUrl = commandName;
		}

        private void OnResponse(string responseJson)
        {
			ResponseType response = null;
			// For null or empty JSON, all checks are skipped and HandleResponse receives null.
			if (!string.IsNullOrEmpty(responseJson))
			{
				int commonResult;
				try {
					// Parsing as the base CommandResponse reads only the shared result field, so
					// the error code is checked before the subtype's fields have to parse.
					CommandResponse commonCommandResponse = JsonConvert.DeserializeObject<CommandResponse>(responseJson);
					commonResult = commonCommandResponse.Result;
				} catch (JsonException exception) {
					string msg = string.Format("Could not deserialize server response. Error: {0}\n\nResponse JSON:\n{1}", exception.Message, responseJson);
					networkManager.OnServerError(msg);
					return;
				}

				// For every negative code the method returns early, so HandleResponse is never
				// called.
				if (commonResult < 0)
				{
					if (commonResult == FailDuplicatedSessionCode) {
						string error = "Server returned FAIL_DUPLICATED_SESSION";
						string title = localizationManager.GetString(AnotherDeviceConnectedPopupTitleStringId);
						string message = localizationManager.GetString(AnotherDeviceConnectedPopupMessageStringId);
						string button = localizationManager.GetString(AnotherDeviceConnectedPopupButtonStringId);

						// The error is reported only after the player confirms the popup, while
						// the waiting UI is hidden at once.
						GlobalManager.Instance.CreateSystemPopup().CreateConfirmPopup(title, message, button, true, () => 
						{
							networkManager.OnServerError(error);
						});

						// duplicated session means that user sign in by other device
						// so we have to stop showing loading ui
						GlobalManager.Instance.HideWaitingSignalUI();
					}
					else {
						string msg = string.Format("Command {0} gave result code {1}", commandUrl, commonResult);
						networkManager.OnServerError(msg);
					}
					return;
				}

				try
				{
					// Any Json exception, from the reader or the serializer, is reported as a
					// server error.
					response = JsonConvert.DeserializeObject<ResponseType>(responseJson);
				} catch (JsonException exception)
				{
					string msg = string.Format("Could not deserialize server response. Error: {0}\n\nResponse JSON:\n{1}", exception.Message, responseJson);
					networkManager.OnServerError(msg);
					return;
				}
				
				// A nonzero result that passed the negative check is only logged as a warning, and
				// the response still reaches HandleResponse.
				if (response.Result != 0)
				{
					string msg = string.Format("Command {0} gave result code {1}", commandUrl, commonResult);
					logger.LogWarning(msg);
				}
			}

			HandleResponse(response);
        }

        /// <summary>
        /// Does nothing by default; overrides apply the reply and must accept null when the
        /// response JSON was empty.
        /// </summary>
        protected virtual void HandleResponse(ResponseType response) { }
	}
}
