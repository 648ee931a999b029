/*
 * Signs the device in and starts a session. The payload carries the device id and the static data
 * version. HandleResponse stores the returned session id on the NetworkManager, builds
 * under-attack state when the result calls for it, and then invokes the callback. When there is no
 * response, it shows a connection error popup whose button restarts the game.
 */
using System;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using UnityEngine;

namespace Obbenor.Game.Network
{
	public class SignInPlayerCommand : ServerCommand<SignInPlayerCommand.Payload, SignInPlayerCommand.Response>
	{
		public enum Result
		{
			Fail = -1,
			Success = 0,
			Created = 1,
			UnderAttack = 11,
			WillUnderAttackSoon = 12,
			FailBlackListUser = 100
		}

		public delegate void RegisterCallback(string sessionId, Response response, UnderAttackData underAttackState);

		const string CommandUrl = "/user/signin/2";
		const string ConnectionErrorPopupTitle = "connection_error_popup_title";
		RegisterCallback callback;
		static Action si;

		public SignInPlayerCommand(int staticDataVer, string deviceId, RegisterCallback callback)
		{
			commandUrl = CommandUrl;
			this.callback = callback;
			isWriteCommand = false;
			// Duid is set from the deviceId argument after the base constructor runs, so this
			// value replaces anything the base constructor assigned.
			payload = new Payload(networkManager, staticDataVer) { Duid = deviceId };
		}

		protected override void HandleResponse(Response response)
		{
			if (response != null)
			{
				// サーバーから受け取ったセッションIDを保存しておく
				networkManager.CurrentSessionId = response.SessionID;

				logger.Log("Session ID: " + networkManager.CurrentSessionId);

				UnderAttackData underAttackState = null;
				// Only results 11 and 12 produce under-attack state; every other result, including
				// Fail, passes null to the callback.
				if (response.Result == (int)Result.UnderAttack || response.Result == (int)Result.WillUnderAttackSoon)
				{
					bool willUnderAttackSoon = response.Result == (int)Result.WillUnderAttackSoon;
					// For WillUnderAttackSoon the end time is fixed at 30 seconds; otherwise the
					// server's UnderAttackTime is read as seconds. For example, UnderAttackTime 90
					// gives a start 5 s from now and an end 90 s from now.
					int underAttackTime = willUnderAttackSoon ? 30 : response.UnderAttackTime;
					underAttackState = new UnderAttackData(true, willUnderAttackSoon, DateTime.Now + TimeSpan.FromSeconds(5), DateTime.Now + TimeSpan.FromSeconds(underAttackTime));
				}
				// The callback is invoked without a null check, so the constructor must be given a
				// non-null callback.
				callback(response.SessionID, response, underAttackState);
			}
			else
			{
				// オフラインのとき
				GlobalManager.Instance.CreateSystemPopup().CreateConfirmPopup(localizationManager.GetString(ConnectionErrorPopupTitle), localizationManager.GetString("connection_error_popup_text"), localizationManager.GetString("try_again"), true, delegate
				{
					GlobalManager.Instance.RestartGame();
				});
			}
		}

		public class Payload : CommandPayload
		{
			public int StaticDataVer;

			public Payload(NetworkManager networkManager, int staticDataVer) : base(networkManager)
			{
				StaticDataVer = staticDataVer;
			}
		}

		public class Response : CommandResponse
		{
			public string SessionID;
			public DateTime ServerTime;
			public String CompressedPlayerData;
			public String CompressedHomeSiteRecoveryData;
			public int UnderAttackTime;
		}
	}
}
