/*
 * Opens the world map from the home site and loads its background image first; only then does it
 * show the map and let the indicator focus a stage. Leaving goes through GoBackToHomeSite, which
 * either hides the shown map a frame later or cancels a load in progress. Both exits undo the
 * BlockWorldInput increment and the OnEnterUICallback subscription made on open. Scouting a random
 * opponent first checks for a loaded cargo truck that is not upgrading. It then runs a payment
 * whose success queues a pre-scene-change step and loads the mission scene. That step fetches an
 * opponent and makes a second payment before the scene change can finish.
 */
namespace Obbenor.Game.UI
{
	using Core;
	using Data;
	using IOC;
	using System.Collections;
	using UnityEngine;
	using UnityEngine.UI;
	using Unity;
	using Util;

	public class WorldMapManager : UnitySingleton
	{
		public const string CargoTrucksEmptyWarning = "transporter_empty_warning";
		private const string CouldNotFindMatchMessage = "pvp_could_not_find_opponent";
		private const string DoubleRewardBadgeDescription = "worldmap_badge_title_double_result";

		public Text ScoutCostText;
		public Text TrophiesDisplayText;
		public LeagueTrophyUI TrophyIcon;
		public GameObject WorldMapRoot;
		public GameObject DoubleRewardBadgeObject;
		public WorldMapIndicator WorldMapIndicator;
		public DynamicImage WorldMapBackground;

		/// <summary>
		/// True from the moment OpenWorldMap starts the background load until the image arrives or
		/// the load is cancelled.
		/// </summary>
		private bool loadingWorldMap;

		private static Context context
		{
			get	{ return MainContext.Instance; }
		}

		private BootstrapManager bootstrapManager
		{
			get { return context.GetInstance<BootstrapManager>(true); }
		}
	
		private ILoggerHandler logger
		{
			get { return context.GetInstance<ILoggerHandler>(true); }
		}

		private IStaticDataModel staticData
		{
			get { return context.GetInstance<IStaticDataModel>(true); }
		}

		private UserDataManager userDataManager
		{
			get { return context.GetInstance<UserDataManager>(true); }
		}

		private UserDataModel userDataModel
		{
			get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); }
		}

		private SceneNavigationManager sceneNavigationManager
		{
			get	{ return context.GetInstance<SceneNavigationManager>(true); }
		}

		private PvpManager pvpManager
		{
			get { return context.GetInstance<PvpManager>(true); }
		}

		private CurrencyManager currencyManager
		{
			get { return context.GetInstance<CurrencyManager>(true); }
		}

		private WorldMapAudioManager worldMapAudioManager
		{
			get { return context.GetInstance<WorldMapAudioManager>(true); }
		}

		private GameNotificationManager gameNotificationManager
		{
			get { return context.GetInstance<GameNotificationManager>(true); }
		}

		private GlobalManager globalManager
		{
			get { return GlobalManager.Instance; }
		}

		private LocalizationManager localizationManager
		{
			get { return context.GetInstance<LocalizationManager>(true);}
		}

		private HomeSiteUiManager homeSiteUiManager
		{
			get { return context.GetInstance<HomeSiteUiManager>(true); }
		}

		private AdvertisementManager advertisementManager
		{
			get { return context.GetInstance<AdvertisementManager>(true);}
		}

		private TimerManager timerManager
		{
			get { return context.GetInstance<TimerManager>(true); }
		}

		private SimulationManager simulationManager
		{
			get { return context.GetInstance<SimulationManager>(true); }
		}

		private HomeSiteManager homeSiteManager
		{
			get { return context.GetInstance<HomeSiteManager>(true); }
		}
	
		public void OpenWorldMap()
		{
			// Re-entry guard: a second call while loading or while the map is shown does nothing,
			// so the input block is never added twice.
			if(loadingWorldMap || WorldMapRoot.activeSelf)
			{
				return;
			}

			Awake();
			homeSiteUiManager.OnOpenUI();
			if(!WorldMapRoot.activeSelf)
			{
				homeSiteManager.InputManager.BlockWorldInput++;
				homeSiteUiManager.OnEnterUICallback += GoBackToHomeSite;
			}
			loadingWorldMap = true;
			// The map root stays hidden until ShowMapWhenLoaded runs from the background image's
			// load callback.
			WorldMapBackground.ImageLoadedCallback = ShowMapWhenLoaded;
			WorldMapBackground.PreloadImage();

			var scoutCost = currencyManager.GetScoutCost(userDataModel);
			// "n0" formats with group separators and no decimals, e.g. 12500 shows as 12,500 in an
			// English culture. The text is colored by whether the player can currently afford the
			// cost.
			ScoutCostText.text = scoutCost.Amount.ToString("n0");
			ScoutCostText.color = currencyManager.CanAfford(userDataModel, scoutCost) ?
				UiUtil.SufficientResourceTextColor : UiUtil.InsufficientResourceTextColor;

			TrophiesDisplayText.text = userDataModel.Trophy.ToString("n0");
			TrophyIcon.DisplayUI(userDataModel);
		}

		public bool IsOpened()
		{
			return WorldMapRoot.activeSelf;
		}

		public void GoBackToHomeSite()
		{
			// Three cases: if the map is shown, it is hidden next frame; if it is still loading,
			// the load is cancelled and the open's input block is undone immediately; otherwise
			// nothing is undone.
			if(WorldMapRoot.activeSelf)
			{
				StartCoroutine(GoBackToHomeSiteDelayed());
			}
			else if (loadingWorldMap)
			{
				homeSiteManager.InputManager.BlockWorldInput--;
				homeSiteUiManager.OnEnterUICallback -= GoBackToHomeSite;
				WorldMapBackground.CancelLoading();
				loadingWorldMap = false;
			}
		}

		private void ShowMapWhenLoaded()
		{
			loadingWorldMap = false;
			// Clearing the callback keeps a later image load from reopening the map.
			WorldMapBackground.ImageLoadedCallback = null;
			WorldMapRoot.SetActive(true);
			WorldMapIndicator.OnWorldMapOpenedFromUI();
            // The double-reward badge follows the user's DoubleCombatRewardTicket flag each time
            // the map is shown.
            DoubleRewardBadgeObject.SetActive(userDataModel.AdInfoUserData.DoubleCombatRewardTicket);
        }

		private IEnumerator GoBackToHomeSiteDelayed()
		{
			// Hiding the map, unpausing the simulation and releasing the input block all wait one
			// frame.
			yield return null;
			TrackingEventListener.Instance.TrackUserEnterPVEAfterPromotion(false);
			WorldMapRoot.SetActive(false);
			simulationManager.TogglePause(false);
			homeSiteManager.InputManager.BlockWorldInput--;
			homeSiteUiManager.OnEnterUICallback -= GoBackToHomeSite;
		}


		public void PreviewRandomOpponent()
		{
			var cargoTrucks = userDataModel.CargoTrucks;
		    var hasLoadedTruck = false;
			// A truck counts only if it carries passengers and is not being upgraded; one such
			// truck is enough.
			for(int ii = 0; ii < cargoTrucks.Count; ii++)
			{
				if(cargoTrucks[ii].PassengerCount > 0 && !timerManager.IsCargoTruckUpgrading(userDataModel, cargoTrucks[ii].Id))
				{
					hasLoadedTruck = true;
					break;
				}
			}

			if(hasLoadedTruck)
			{
				TrackingEventListener.Instance.TrackUserEnterPVEAfterPromotion(false);
				PaymentContent payment = new PaymentContent();
				payment.InitializeData(userDataModel, currencyManager.GetScoutCost(userDataModel));
				// This first payment is flagged FakePurchase; its success callback tracks the
				// spend and starts the scene change.
				payment.FakePurchase = true;
				payment.OnSucessCallback = delegate()
				{
					var cost = currencyManager.GetScoutCost(userDataModel);
					TrackingEventListener.Instance.PushForResourceSpent(userDataModel, cost.Currency, cost.Amount, "Scout", false);
					GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataModel, cost.Currency, cost.Amount, "Scout", false);
					// Queued before LoadScene so that the opponent preview runs as a
					// pre-scene-change step of the mission load.
					this.sceneNavigationManager.PreSceneChangeActions.Enqueue(OnPreviewRandomOpponent);
					this.sceneNavigationManager.LoadScene(Scene.Mission);
				};
				payment.StartPayment();

			}
			else
			{
				TrackingEventListener.Instance.PushForContentview("WorldMap","EmptyTruck");
				GoogleAnalyticsManager.Instance.PushForContentview("WorldMap","EmptyTruck");
				this.gameNotificationManager.ShowMessage(localizationManager.GetString(CargoTrucksEmptyWarning), 
					GameNotificationManager.InGameMessageType.Alert, 0f);
			}
		}

		/// <summary>
		/// If the opponent fetch fails, an alert is shown and the pending mission scene load is
		/// cancelled.
		/// </summary>
		private void OnFetchFailed()
		{
			gameNotificationManager.ShowMessage(localizationManager.GetString(CouldNotFindMatchMessage), 
				GameNotificationManager.InGameMessageType.Alert, 0f);
			sceneNavigationManager.CancelSceneLoading();
		}

		private void OnPreviewRandomOpponent()
		{
			// NotifyPreloadStepComplete is called when an opponent is found, and OnFetchFailed
			// otherwise.
			this.pvpManager.PreviewRandomOpponent(NotifyPreloadStepComplete, OnFetchFailed);
			this.worldMapAudioManager.StopWorldMapBGM();
			TrackingEventListener.Instance.PushForScout(this.userDataManager.GetLocalUserData(), "World Map");
			GoogleAnalyticsManager.Instance.PushForScout(this.userDataManager.GetLocalUserData(), "World Map");
		}

		private void NotifyPreloadStepComplete()
		{
			// The second payment runs without a warning prompt. Only its success tells the
			// navigation manager that the pre-scene-change step is complete.
			PaymentContent payment = new PaymentContent();
			payment.InitializeData(userDataModel, currencyManager.GetScoutCost(userDataModel));
			payment.PurchaseStraightWithoutWarning = true;
			payment.OnSucessCallback = delegate()
			{
				this.sceneNavigationManager.NotifyPreSceneChangeStepComplete();
			};
			payment.OnDiamondExchangeTracking = TrackingForResourceExchange;
			payment.StartPayment();
		}

		private void TrackingForResourceExchange(CurrencyAmount diamondAmount, Currency exchangeTarget)
		{
			TrackingEventListener.Instance.PushForDiamondSpent(userDataModel, diamondAmount.Amount, "Scouting - {0}",
				"Not enough Resource");
			GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataModel, diamondAmount.Amount, "Scouting - {0}",
				"Not enough Resource");
		}

		public void MoveToStage(string stageName)
		{
			WorldMapIndicator.MoveToStage(stageName);
		}
	
	}

}
