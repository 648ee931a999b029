/*
 * Runs startup as a queue of named steps, one at a time. StartBootstrap stores the TaskManager and
 * a frame later queues every step with its message. Each step's action must call
 * NotifyBootstrapStepComplete when done; that starts the next step after a frame or, once the
 * queue is empty, marks bootstrap complete and raises OnBootstrapComplete. OnNextTask and
 * OnAllStepAdded are invoked without null checks, so they must be set before StartBootstrap.
 */
namespace Obbenor.Game.Core {

	using System;
	using Obbenor.Game.IOC;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using Obbenor.Game.Util;
	using Obbenor.Game.Assets;
	using Obbenor.Game.Network;
	using Obbenor.Game.Data;
	using Obbenor.Game;

	public class BootstrapManager : ISingleton {

		public Action OnBootstrapComplete;
		public Action<string> OnNextTask;		//UI task name update
		public Action<int> OnAllStepAdded;		//All task update

		/// <summary>
		/// One message per step in queue order, plus a final "LoadingScene" entry.
		/// </summary>
		public List<string> BootstrapMessages;

		// api getters
		private static Context context { get { return UnityContext.Instance; } }
		private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>( true ); } }

		private bool bootstrapComplete;

		private Queue<Util.Tuple<string, Action>> bootstrapSteps;

		// counter holder
		private int stepNumber;

		private TaskManager taskManager;



		public BootstrapManager() {
			BootstrapMessages = new List<string>();
			bootstrapSteps = new Queue<Util.Tuple<string, Action>>();
		}

		/// <summary>
		/// Must be called first: every later step transition starts its coroutine on the stored
		/// TaskManager.
		/// </summary>
		public void StartBootstrap(TaskManager taskManager) {
			this.taskManager = taskManager;

			taskManager.StartCoroutine(StartBootstrapTask());
		}

		public bool IsBootstrapComplete() {
			return bootstrapComplete;
		}

		/// <summary>
		/// Called by each step's action when it finishes; a step that never calls it leaves
		/// bootstrap stalled.
		/// </summary>
		public void NotifyBootstrapStepComplete() {
			if (bootstrapSteps.Count == 0) {
				logger.Log("Bootstrap complete");
				bootstrapComplete = true;
				if (OnBootstrapComplete != null)
					OnBootstrapComplete();
			} else {
					taskManager.StartCoroutine(StartNextBootstrapStepAfterDelay());
			}
		}

		private IEnumerator StartBootstrapTask() {
			yield return null;
			// add total need to do
			AddBootstrapStep( "Initialising asset loader", context.GetInstance<AssetLoader>( true ).Initialize );
			AddBootstrapStep( "Connecting to server", context.GetInstance<NetworkManager>( true ).FetchServerAddress );
			AddBootstrapStep( "Checking and updating static data", context.GetInstance<NetworkManager>( true ).CheckStaticDataFileVersion );
			AddBootstrapStep( "Loading static data", context.GetInstance<IStaticDataModel>( true ).LoadData );
			AddBootstrapStep( "Downloading extra files", context.GetInstance<NetworkManager>( true ).DownloadExtraFiles );
			AddBootstrapStep( "Initialising refugee manager", context.GetInstance<UserRefugeeManager>( true ).InitializeForUnity );
			AddBootstrapStep( "Loading local data", context.GetInstance<UserDataManager>( true ).BootstrapLoadLocalUserData );
			AddBootstrapStep( "Signing in", context.GetInstance<NetworkManager>( true ).SignIn );
			AddBootstrapStep( "Initialising site manager", context.GetInstance<UserSiteManager>( true ).Initialize );
			AddBootstrapStep( "Checking site data", context.GetInstance<UserSiteManager>( true ).FixBadBuildingLocations );
			AddBootstrapStep( "Loading locale files", context.GetInstance<LocalizationManager>( true ).LateLoadFiles );
			AddBootstrapStep( "Initialising localization manager", context.GetInstance<LocalizationManager>( true ).Initialize );
			AddBootstrapStep( "Initialising guide mission manager", context.GetInstance<GuideMissionManager>( true ).Initialize );
			AddBootstrapStep( "Initialising achievement manager", context.GetInstance<AchievementManager>( true ).Initialize );
			AddBootstrapStep( "Initialising buff effect manager", context.GetInstance<BuffEffectManager>( true ).Initialize );
			AddBootstrapStep( "Starting timer manager", context.GetInstance<TimerManager>( true ).InitializeForUnity );
			AddBootstrapStep( "Initialising mission manager", context.GetInstance<MissionManager>( true ).Initialize );
			AddBootstrapStep( "Initialising audio manager", context.GetInstance<AudioManager>( true ).Initialize );
			AddBootstrapStep( "Initialising advertisement manager", context.GetInstance<AdvertisementManager>( true ).Initialize );


			// add extra to load main scene
			BootstrapMessages.Add("LoadingScene");
			// Reports the step count plus one for the scene-loading message, so the 19 steps above
			// give 20.
			OnAllStepAdded(BootstrapMessages.Count);

			// start after everything is add
			taskManager.StartCoroutine(StartNextBootstrapStepAfterDelay());
		}

		/// <summary>
		/// Message and step are added together, so stepNumber indexes the message of the step being
		/// dequeued.
		/// </summary>
		private void AddBootstrapStep( string description, Action action ) {
			BootstrapMessages.Add( description );
			bootstrapSteps.Enqueue( new Util.Tuple<string, Action> { Object1 = description, Object2 = action } );
		}

		/// <summary>
		/// Reports the step's message, waits a frame, then dequeues the step and runs its action.
		/// </summary>
		private IEnumerator StartNextBootstrapStepAfterDelay() {
			OnNextTask(BootstrapMessages[stepNumber++]);
			yield return null;
			Util.Tuple<string, Action> nextStep = bootstrapSteps.Dequeue();
			logger.Log( "Bootstrap: " + nextStep.Object1 );
			nextStep.Object2();
		}

	}
}
