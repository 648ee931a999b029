/*
 * Runs the single active mission stored on the local user data. StartMission checks the scout, the
 * one-mission limit, the refugee floor and the mission building level, then asks TimerManager to
 * start the mission. OnMissionTimeFinished marks the mission complete and requests its reward
 * person from the server. CompleteMission places that person in a station and clears ActiveMission
 * once the server confirms; a canceled mission timer clears it at once and notifies the server.
 * Helpers derive the mission building's name and level and filter refugees who may scout.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;

namespace Obbenor.Game.Core
{
	/// <summary>
	/// Manages transactions and state for missions for desired server and UI operations.
	/// </summary>
	public class MissionManager : ISingleton
	{
		/// <summary>
		/// Localization keys for the notices shown after a completion attempt.
		/// </summary>
		const string ReceivedRewardMessage = "mission_received_reward";
		const string CouldNotGetRewardMessage = "mission_could_not_get_reward";

		static Context context { get { return MainContext.Instance; } }
		private UserDataManager userDataManager {
			get { return context.GetInstance<UserDataManager>(); }
		}

		/// <summary>
		/// Resolved on each access, so every use sees the current local user data.
		/// </summary>
		private UserDataModel userDataModel { get { return context.GetInstance<UserDataManager>().GetLocalUserData(); } }
		private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>();  } }
		private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
		private AssignmentManager assignmentManager { get { return context.GetInstance<AssignmentManager>(); } }

        private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(); } }

		private UserRefugeeManager userRefugeeManager { get { return context.GetInstance<UserRefugeeManager>(); } }

		LockManager lockManager { get { return context.GetInstance<LockManager>(); } }

		private AssignmentBonusManager assignmentBonusManager {
			get { return context.GetInstance<AssignmentBonusManager>(); }
		}

		private TimerManager timerManager {
			get { return context.GetInstance<TimerManager>(); }
		}

		AchievementManager achievementManager { get { return context.GetInstance<AchievementManager>(); } }

		private GameNotificationManager gameNotificationManager {
			get { return context.GetInstance<GameNotificationManager>(); }
		}

		private LocalizationManager localizationManager {
			get { return context.GetInstance<LocalizationManager>(); }
		}

		/// <summary>
		/// Subscribes to timer cancellations so mission timers reach OnMissionCanceled, then
		/// reports this bootstrap step as done.
		/// </summary>
		public void Initialize()
		{
			timerManager.OnTimerCanceled += OnMissionCanceled;
			context.GetInstance<BootstrapManager>().NotifyBootstrapStepComplete();
		}

		public void StartMission(string missionEntity, string refugeeEntity, PaymentContent paymentContent = null, bool skipPayment = false)
		{
			if (!userDataModel.Refugees.Contains(refugeeEntity))
			{
				logger.LogError("Cannot start mission with unowned refugee: " + refugeeEntity);
				return;
			}

			if (userDataModel.ActiveMission != null)
			{
				logger.LogError("A mission is already in progress");
				return;
			}

			// The player must keep more refugees than the minimum. With a minimum of 3, a player
			// holding exactly 3 cannot send one.
			if (userDataModel.Refugees.Count <= DataUtil.GetMinimumRefugeesAmount())
			{
				logger.LogWarning("Try to run a mission with the minimum amount of refugees");
				return;
			}

			MissionDataComponent missionData = staticData.GetFirstDataComponent<MissionDataComponent>(missionEntity, true);
			int missionBuildingLevel = GetMissionBuildingLevel();
			// When no mission building is owned, the level is -1, which fails any nonnegative
			// level requirement.
			if (missionBuildingLevel < missionData.MissionBuildingLevel)
			{
				logger.LogError("Insufficient mission building level to start mission");
				return;
			}

            // Once validation passes, starting the mission, payment and timer are handed to
            // TimerManager.
            timerManager.RequestMissionStart(userDataModel, missionEntity, refugeeEntity, paymentContent, skipPayment);
		}

		public string GetMissionBuildingName()
		{
			string missionBuildingName = null;

			// Uses the first owned building tagged MissionBuilding. Returns null when none exists
			// or it has no StructureData.
			var missionBuilding =
				userDataModel.Buildings.Find(building => building.HasTag(StructureTag.MissionBuilding));
			if (missionBuilding != null)
			{
				var missionBuildingData = staticData.GetFirstDataComponent<StructureData>(missionBuilding.ObjectName);
				if (missionBuildingData != null)
				{
					missionBuildingName = missionBuildingData.EntityName;
				}
			}

			return missionBuildingName;
		}

		public int GetMissionBuildingLevel()
		{
			var missionBuilding =
				userDataModel.Buildings.Find(building => building.HasTag(StructureTag.MissionBuilding));
			if (missionBuilding != null)
			{
				// Level of the first mission-tagged building via LockManager; -1 when none is
				// owned or its data is unknown.
				return lockManager.GetEntityLevel(missionBuilding.ObjectName);
			}

			return -1;
		}

		public void OnMissionTimeFinished()
		{
			if (userDataModel.ActiveMission == null)
			{
				logger.LogError("No mission in progress when timer completed");
				return;
			}

            // Guards against requesting the reward twice. The flag is set before the command is
            // sent, so it is already true while the response is pending.
            if (userDataModel.ActiveMission.IsComplete) {
                return;
            }

            userDataModel.ActiveMission.IsComplete = true;

			GetMissionRewardCommand cmd = new GetMissionRewardCommand(OnGetMissionRewardResponse);
			cmd.Send();
		}

		public void OnMissionCanceled(TimerEvent missionEvent)
		{
			// Receives every timer cancellation; non-mission events are ignored.
			if (missionEvent.Type != TimerEvent.EventType.Mission)
			{
				return;
			}

			if (userDataModel.ActiveMission == null)
			{
				logger.LogError("No mission in progress when timer canceled");
				return;
			}

			// The names are captured before ActiveMission is cleared because the cancel command
			// needs them.
			string missionName = userDataModel.ActiveMission.MissionEntity;
			string refugeeName = userDataModel.ActiveMission.ScoutName;
			userDataModel.ActiveMission = null;

			CancelMissionCommand cmd = new CancelMissionCommand(missionName, refugeeName);
			cmd.Send();
		}

		void OnGetMissionRewardResponse(string rewardPerson)
		{
			// Stores the reward person on the still-active mission for CompleteMission to use.
			userDataModel.ActiveMission.RewardPersonName = rewardPerson;
		}

		public void CompleteMission(Action completeServerCallback, Action failedCallback)
		{
			// Requires a completed mission with a reward person set by the server response.
			if (userDataModel.ActiveMission == null)
			{
				logger.LogError("No mission in progress to complete");
				return;
			}

			if (userDataModel.ActiveMission.IsComplete == false)
			{
				logger.LogError("Cannot finish incomplete mission");
				return;
			}

			// If the reward person fits in a station, the server command runs. On success it
			// records the achievement, shows a notice, clears ActiveMission and calls
			// completeServerCallback; on failure it only shows a notice. If there is no room,
			// failedCallback runs and the mission stays active.
			if (userRefugeeManager.AddRefugeeInAnyStation(userDataModel, userDataModel.ActiveMission.RewardPersonName, null, true))
			{
                Action success = () => {
                    achievementManager.SetCompleteMission(1);
					gameNotificationManager.ShowMessage(localizationManager.GetString(ReceivedRewardMessage), GameNotificationManager.InGameMessageType.Notice);
					userDataModel.ActiveMission = null;
					if (completeServerCallback != null) completeServerCallback();
				};

				Action fail = () => { gameNotificationManager.ShowMessage(localizationManager.GetString(CouldNotGetRewardMessage), GameNotificationManager.InGameMessageType.Notice); };

				CompleteMissionCommand cmd = new CompleteMissionCommand(success, fail);
				cmd.Send();
			}
			else
			{
				if (failedCallback != null) failedCallback();
			}
		}

		/// <summary>
		/// Get the mission reduce value in time masked as a % i.e. 30% as 0.3 etc.
		/// </summary>
		/// <returns></returns>
		public float GetReduceMissionTimeValue()
		{
			var missionBuilding =
				userDataModel.Buildings.Find(building => building.HasTag(StructureTag.MissionBuilding));
			// Divides the bonus by 100, so a bonus of 30 gives 0.3.
			return assignmentBonusManager.GetResearchTimeReductionSec(userDataModel, missionBuilding.Id) / 100f;
		}

		/// <summary>
		/// Get enable people could going a scout mission.
		/// </summary>
		/// <param name="missionEntity"></param>
		/// <returns></returns>
		public List<string> GetEnableScoutPeopleList(string missionEntity)
		{
			var missionData = staticData.GetFirstDataComponent<MissionDataComponent>(missionEntity, true);
			if (missionData == null)
			{
				logger.LogError("Unacceptable Error: Mission Data is null. : " + missionEntity);
				return null;
			}

			// Unassigned people are filtered in place; refugees without data are kept.
			List<string> enableList = assignmentManager.GetUnassignedPeopleList(userDataModel);
			for (int i = 0; i < enableList.Count; i++)
			{
				RefugeeData refugeeData = userRefugeeManager.GetRefugeeData(enableList[i], false);
                if (refugeeData == null)
				{
					continue;
                }
				if (refugeeData.Level < missionData.RequireRefugeeLevel)
				{
					enableList.RemoveAt(i);
					// Steps the index back after a removal so the entry that slid into this slot
					// is not skipped.
					i--;
					continue;
				}
			}
			return enableList;
		}

		/// <summary>
		/// Check mission event.
		/// </summary>
		/// <returns></returns>
		public bool CheckMissionEvent()
		{
			return userDataModel.ActiveMission != null && userDataModel.ActiveMission.IsComplete;
		}

		/// <summary>
		/// Check if missions pregressing.
		/// </summary>
		/// <returns></returns>
		public bool CheckMissionPregressing()
		{
			return userDataModel.ActiveMission != null && !userDataModel.ActiveMission.IsComplete;
		}

		public bool IsPersonProgressingMission(UserDataModel userData, string personName)
		{
			// Matches by scout name only, on the userData passed in rather than the local model.
			return userData.ActiveMission != null && userData.ActiveMission.ScoutName == personName;
		}
	}
}
