/*
 * A persistent MonoBehaviour hub for game-wide services. Start makes this object the static
 * Instance, first clearing any previous one, and keeps it across scene loads. Initialize must then
 * be called to attach this object's handlers to services from UnityContext, run the bootstrap,
 * register child singletons and initialize the notification, tutorial and tracking managers.
 * Popups, the audio host, the task manager component and the waiting UI are created lazily as
 * children of this object, and Clear destroys them. The class also tracks server time relative to
 * the local clock, resyncs it when focus returns, and stores sound toggles in PlayerPrefs.
 */
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Tutorial;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using System;
using UnityEngine;

namespace Obbenor.Game.Core
{
	// Global 객체를 제어하는 매니저 컴포넌트
	public class GlobalManager : MonoBehaviour
	{
		/// <summary>
		/// Set only in Start, and read by Clear to find the objects it destroys.
		/// </summary>
		public static GlobalManager Instance = null;

		static public bool IsPlayStarted;

		[SerializeField] public GameObject GlobalPopupPrefab;
		
		/// <summary>
		/// serverTime and signinTime are set together by SetTime: a server timestamp and the local
		/// time at which it was received, used by GetTime.
		/// </summary>
		private DateTime serverTime;
		private DateTime signinTime;

		/// <summary>
		/// Created on first use by CreateGlobalPopupList from GlobalPopupPrefab.
		/// </summary>
		private GlobalPopupList globalPopupList;

		/// <summary>
		/// Plain child object that collects every AudioSource added by OnRequestAudioSource.
		/// </summary>
		private GameObject globalAudioManager;
		private TaskManagerComponent globalTaskManagerComponent;
		private LoadingIndicatorUI loadingIndicator;

		private GameObject waitingSignalUI;

		private IngameInformation ingameInformation;

		/// <summary>
		/// 전역객체들을 모두 제거하는 Clear() 함수
		/// </summary>
		public static void Clear()
		{
			// Unity's Destroy is deferred to the end of the frame, so these references still read
			// non-null for the rest of the current frame.
			if (Instance != null)	// 전역객체가 존재하는 경우
			{
				if (Instance.globalPopupList != null)	// 현재 화면에 팝업이 존재하는 경우
				{
					Destroy(Instance.globalPopupList.gameObject);	// 팝업을 삭제
				}

				if (Instance.globalAudioManager != null)	// 게임 오디오가 존재하는 경우
				{
					Destroy(Instance.globalAudioManager);	// 게임 오디오를 삭제
				}

				if (Instance.globalTaskManagerComponent != null)	// 네트워크 요청에 대한 응답 작업이 존재하는 경우
				{
					Destroy(Instance.globalTaskManagerComponent.gameObject);	// 전역 변수를 삭제
				}

				if (Instance.loadingIndicator != null)	// 로딩인디게이터가 존재하는 경우
				{
					Destroy(Instance.loadingIndicator.gameObject);	// 전역 변수에서 로딩인디게이터를 삭제
				}

				if (Instance != null)	// 전역 매니저에 인스턴스가 존재하는 경우
				{
					Destroy(Instance.gameObject);	// 전역 매니저에서 인스턴스를 삭제
				}
			}
		}

		/// <summary>
		/// 게임이 시작되면 제일 먼저 실행되는 함수
		/// </summary>
		public void Start()
		{
			if (Instance != null)	// 전역 매니저에 인스턴스가 존재하는 경우
			{
				Clear();	// 인스턴스에 존재했던 객체들을 삭제
			}

			// Start runs after every Awake, so other components' Awake cannot read Instance yet.
			Instance = this;	// 현재 객체를 인스턴스로 설정

			// Preserves this object and its children, which hold all the lazily created globals,
			// across scene loads.
			DontDestroyOnLoad(Instance);	// 그리고 제거되지 않도록 설정
		}

		/// <summary>
		/// 게임을 초기화하는 Initialize() 함수
		/// </summary>
		public void Initialize()
		{
			Context mainContext = UnityContext.Instance;
			// The handlers are attached with +=, so calling Initialize twice subscribes each of
			// them twice.
			mainContext.GetInstance<NetworkManager>().ServerEventCallback += this.OnServerError;

			mainContext.GetInstance<AudioManager>().RequestAudioSource += this.OnRequestAudioSource;

			mainContext.GetInstance<CurrencyManager>().RequestInsufficientPopup += this.OnRequestInSufficientPopup;
			mainContext.GetInstance<CurrencyManager>().RequestInsufficientPopupWithFailCallback += OnRequestInSufficientPopupWithFailCallback;
			mainContext.GetInstance<CurrencyManager>().RequestInsufficientHardCurrencyPopup += OnOpenHardCurrencyShop;

			// Plain assignment, so this replaces any previous provider instead of adding to it.
			mainContext.GetInstance<TaskManager>().OnRequestTaskManagerComponent = this.OnRequestTaskManagerComponent;

			// Runs after the handlers above are attached and before the child singletons below are
			// registered.
			mainContext.RunBootstrap();

			// Uses the default overload, so components on inactive children are not collected.
			var singletonInstances = GetComponentsInChildren<UnitySingleton>();
			for (int i = 0; i < singletonInstances.Length; i++)
			{
				var instance = singletonInstances[i];
				mainContext.RegisterSingletonInstance(instance);
			}

			var gameNotificationManager = mainContext.GetInstance<GameNotificationManager>();
			gameNotificationManager.Initialize();

			var remoteNotificationManager = mainContext.GetInstance<RemoteNotificationManager>();
			remoteNotificationManager.Initialize();

			var localNotificaionManager = mainContext.GetInstance<LocalNotificationManager>();
			localNotificaionManager.Initialize();
			
			var tutorialManager = mainContext.GetInstance<TutorialManager>();
			tutorialManager.Initialize();

			var trackingEventComponent = mainContext.GetInstance<TrackingeEventComponent>();
			trackingEventComponent.Initialize();
			
			// Created only here, so GetIngameInformation returns null until Initialize has run.
			ingameInformation = new IngameInformation();

			//로컬에 저장되어 있는 리뷰 및 평가 정보를 불러온다
			ReviewAndRatingPopupController reviewAndRatingPopupController = new ReviewAndRatingPopupController();
			// Registered in the context before its own Initialize loads the stored review and
			// rating state.
			mainContext.RegisterSingletonInstance(reviewAndRatingPopupController);
			reviewAndRatingPopupController.Initialize();

		}


		#region Global Popup
		
		/// <summary>
		/// Type에 따라서 팝업을 생성
		/// </summary>
		public T CreatesPopup<T>(GlobalPopupType type) where T : MonoBehaviour
		{
			// Makes sure the popup list exists before it is asked to build the requested popup.
			this.CreateGlobalPopupList();
			return globalPopupList.CreatePopup<T>(type);
		}

		public GameObject CreatesPopup(GlobalPopupType type)
		{
			this.CreateGlobalPopupList();
			return globalPopupList.CreatePopup(type);
		}
		
		// globalPopupList에 할당되지 않은 경우, 할당
		void CreateGlobalPopupList()
		{
			if (globalPopupList == null)
			{
				var globalPopupObject = Instantiate(GlobalPopupPrefab);
				// Parenting under the manager lets popups share its DontDestroyOnLoad lifetime.
				globalPopupObject.transform.SetParent(transform);

				if (globalPopupObject != null)
				{
					globalPopupList = globalPopupObject.GetComponent<GlobalPopupList>();
				}
				else
				{
					return;
				}

				if (globalPopupList == null)
				{
					Context.DefaultLogger.LogError("The globalPopupObject doesn't have the GlobalPopupList component");	// 실패시, 에러로그 출력
				}
			}
		}
		#endregion

		#region Global Audio
		public GameObject GetGlobalAudioObject()
		{
			if (globalAudioManager == null)
			{
				// The object is created once, and OnRequestAudioSource then adds AudioSources to
				// it.
				globalAudioManager = CreateGlobalObject("AudioManager");
			}

			return globalAudioManager;
		}
		#endregion

		#region Global Popup Alias
		// 특정 팝업을 생성
		/// <summary>
		/// Alert popup UI창을 생성하여 반환
		/// </summary>
		public AlertPopup CreateAlertPopup()
		{
			return CreatesPopup<AlertPopup>(GlobalPopupType.AlertPopup);
		}

		/// <summary>
		/// 시스템 팝업창을 생성하여 반환
		/// </summary>
		public SystemPopupComponent CreateSystemPopup()
		{
			return CreatesPopup<SystemPopupComponent>(GlobalPopupType.SystemPopup);
		}

		/// <summary>
		/// 리뷰 및 평가 팝업창을 생성하여 반환
		/// </summary>
		public ReviewAndRatingPopupComponent CreateReviewAndRatingPopup()
		{
			return CreatesPopup<ReviewAndRatingPopupComponent>(GlobalPopupType.ReviewAndRatingPopup);
		}
		#endregion

		#region Waiting Singal
		/// <summary>
		/// Loading 창을 생성하여 반환
		/// </summary>
		public LoadingIndicatorUI GetLoadingIndicator()
		{
			if (loadingIndicator == null)
			{
				loadingIndicator = CreatesPopup<LoadingIndicatorUI>(GlobalPopupType.LoadingIndicator);
				// Hidden straight after creation, so the first call only creates the indicator and
				// the caller decides when to show it.
				loadingIndicator.Hide();
			}

			return loadingIndicator;
		}

		/// <summary>
		/// 대기중 표시(?)를 보여주는 UI를 활성화
		/// </summary>
		public void ShowWaitingSignalUI()
		{
			SetWaitingSignalUI(true);
		}

		/// <summary>
		/// 대기중 표시(?)를 보여주는 UI를 비활성화
		/// </summary>
		public void HideWaitingSignalUI()
		{
			SetWaitingSignalUI(false);
		}

		/// <summary>
		/// 대기중 표시(?)를 보여주는 WaitingSignal UI의 활성화, 비활성화 여부를 조정
		/// </summary>
		private void SetWaitingSignalUI(bool active)
		{
			if (waitingSignalUI == null)
			{
				waitingSignalUI = CreatesPopup(GlobalPopupType.WaitingSignal);
			}

			// Toggles only on a real change: for example, active=true while activeSelf is false
			// passes the check and activates the UI, and a repeated Show does nothing.
			if (waitingSignalUI.activeSelf == !active)
			{
				waitingSignalUI.SetActive(active);
			}
		}
		#endregion

		#region Some Kind of Event Handler
		/// <summary>
		/// 재화 부족 시 이벤트에 대한 핸들러
		/// </summary>
		public void OnRequestInSufficientPopup(Action onAccept, string title, string confirmationQuestion, CurrencyAmount insufficientCurreny, int hardCurrencyAmount)
		{
			// Each request builds a new AlertPopup through the popup list.
			var alertPopup = CreateAlertPopup();
			alertPopup.InitializeFillCurrency(onAccept, title, confirmationQuestion, insufficientCurreny, hardCurrencyAmount);
		}

		/// <summary>
		/// 재화 부족 시 이벤트에 대한 핸들러
		/// </summary>
		public void OnRequestInSufficientPopupWithFailCallback(Action onAccept, Action onCancel, string title, string confirmationQuestion, CurrencyAmount insufficientCurreny, int hardCurrencyAmount)
		{
			var alertPopup = CreateAlertPopup();
			alertPopup.InitializeFillCurrency(onAccept, onCancel, title, confirmationQuestion, insufficientCurreny, hardCurrencyAmount);
		}

		/// <summary>
		/// 하드 재화 구입 핸들러 (현재 재화 부족시 사용)
		/// </summary>
		public void OnOpenHardCurrencyShop(Action onAccept, string confirmationQuestion)
		{
			var alertPopup = CreateAlertPopup();
			alertPopup.InitializeStore(onAccept, confirmationQuestion);
		}

		public void OnServerError(string errorMessage)
		{
			Context.DefaultLogger.LogError(errorMessage);
			Context.DefaultLogger.LogError("Restarting game");

			// Every server error reported through ServerEventCallback ends in a full restart via
			// the Loading scene.
			RestartGame();
		}

		public AudioSource OnRequestAudioSource()
		{
			var o = this.GetGlobalAudioObject();
			// Each call adds another AudioSource to the same shared object. With playOnAwake off,
			// the source stays silent until the caller plays it.
			var source = o.AddComponent<AudioSource>();
			source.playOnAwake = false;

			return source;
		}

		public TaskManagerComponent OnRequestTaskManagerComponent(string name)
		{
			// The name is used only for the first call; later calls return the existing component
			// whatever name they pass.
			if (globalTaskManagerComponent == null)
			{
				var o = CreateGlobalObject(name);
				globalTaskManagerComponent = o.AddComponent<TaskManagerComponent>();
			}

			return globalTaskManagerComponent;
		}

		GameObject CreateGlobalObject(string name)
		{
			var o = new GameObject(name);
			o.transform.SetParent(transform);

			if (o == null)
			{
				return null;
			}

			return o;
		}
		#endregion

		#region Misc
		public void SetEffectSoundSetting(bool enable)
		{
			// PlayerPrefs has no bool type, so the flag is stored as 1 or 0 and flushed to disk
			// right away.
			PlayerPrefs.SetInt("EnableEffect", enable ? 1 : 0);
			PlayerPrefs.Save();
		}

		public bool GetEffectSoundSetting()
		{
			// A missing key counts as enabled and is written back. Any stored nonzero value reads
			// as true.
			if (PlayerPrefs.HasKey("EnableEffect") == false)
			{
				SetEffectSoundSetting(true);
				return true;
			}

			var returnValue = PlayerPrefs.GetInt("EnableEffect") == 0 ? false : true;
			return returnValue;
		}

		public void SetMusicSoundSetting(bool enable)
		{
			PlayerPrefs.SetInt("EnableMusic", enable ? 1 : 0);
			PlayerPrefs.Save();
		}

		public bool GetMusicSoundSetting()
		{
			if (PlayerPrefs.HasKey("EnableMusic") == false)
			{
				SetMusicSoundSetting(true);
				return true;
			}

			var returnValue = PlayerPrefs.GetInt("EnableMusic") == 0 ? false : true;
			return returnValue;
		}

		public void RestartGame()
		{
			// Resets timeScale so a paused or slowed state does not carry into the Loading scene,
			// then stops all audio before the forced load.
			Time.timeScale = 1f;

			var audioManager = MainContext.Instance.GetInstance<AudioManager>();
			audioManager.StopAll();

			var sceneManager = MainContext.Instance.GetInstance<SceneNavigationManager>();
			sceneManager.ForceLoadScene(Scene.Loading);
		}

		public void SetTime(DateTime serverTime, DateTime signinTime)
		{
			this.serverTime = serverTime;
			this.signinTime = signinTime;
		}

		public DateTime GetTime()
		{
			// The result is server time advanced by local elapsed time. For example, serverTime
			// 12:00:00 with signinTime 09:00:00 and a local time of 09:05:00 gives a difference of
			// 5 minutes and a result of 12:05:00. A change to the device clock shifts the result
			// by the same amount.
			var currentClientTime = DateTime.Now;
			var difference = currentClientTime - signinTime;

			var returnTime = serverTime + difference;
			return returnTime;
		}

		public DateTime GetServerSignInTime()
		{
			// Holds the server time from the last SetTime, which a keep-alive callback can have
			// updated since sign-in.
			return serverTime;
		}

		private void OnApplicationFocus(bool hasFocus)
		{
			if(hasFocus == true)
			{
				var networkManager = MainContext.Instance.GetInstance<NetworkManager>();
				// A keep-alive is sent only when a session id exists, that is, after sign-in.
				if (networkManager != null && string.IsNullOrEmpty(networkManager.CurrentSessionId) == false)
				{
					KeepConnectionAliveCommand command = new KeepConnectionAliveCommand(OnKeepConnectionAliveCallback);
					command.Send();
				}
			}
		}

		private void OnKeepConnectionAliveCallback(DateTime serverTime)
		{
			// Pairs the new server time with the current local time, so GetTime is resynced after
			// the app regains focus.
			this.SetTime(serverTime, DateTime.Now);
		}
		#endregion


		public IngameInformation GetIngameInformation()
		{
			// Returns null until Initialize has run.
			return ingameInformation;
		}
	}
}
