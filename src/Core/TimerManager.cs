/*
 * Runs the game's timed actions, which are building, wall, ability, zombie and cargo truck
 * upgrades, obstacle removal, truck reinforcement, buffs and missions, stored as TimerEvent
 * entries in the TimerEvents list of the UserDataModel passed to each call. The request methods
 * read cost and duration from static data and wrap timer creation, the server command and
 * analytics in an action, which a PaymentContent runs at its pre-success step or which runs at
 * once when payment is skipped. AddTimerEvent inserts each timer and re-sorts the list by
 * expiration. Update is hooked to the task manager's tick; for each event type in a fixed order it
 * pulls the expired events through ConsumeExpiredEvents, applies their results to the user data
 * and other managers, and raises OnTimerCompleted. Cancelling removes a timer and refunds a
 * percentage of its cost, while instant completion prices the remaining seconds in diamonds from
 * tier tables, sets the expiration to now and runs Update straight away.
 */
namespace Obbenor.Game.Core
{
	using System;
	using System.Collections.Generic;
	using Obbenor.Game.Data;
	using Obbenor.Game.IOC;
	using Obbenor.Game.Network;
	using Obbenor.Game.Tutorial;
	using Obbenor.Game.Unity;
	using Obbenor.Game.Util;
	using Obbenor.Game.World;
	
	/// <summary>
	/// Holds no timers of its own: every timer lives in the UserDataModel handed to each method,
	/// and the only state kept here is the cached diamond tier tables and the four public
	/// callbacks.
	/// </summary>
	public class TimerManager : ISingleton
	{
		/// <summary>
		/// Each dependency property below resolves its service from MainContext on every read, so
		/// nothing is stored in a field and the service in use is whatever the context returns at
		/// that moment.
		/// </summary>
		private static Context context { get { return MainContext.Instance; } }
		private UserDataManager			userDataManager			{ get { return context.GetInstance<UserDataManager>(); } }
		private IStaticDataModel		staticData				{ get { return context.GetInstance<IStaticDataModel>(); } }
		private CurrencyManager			currencyManager			{ get { return context.GetInstance<CurrencyManager>(); } }
		private ILoggerHandler			logger					{ get { return context.GetInstance<ILoggerHandler>(); } }
		private AssignmentManager		assignmentManager		{ get { return context.GetInstance<AssignmentManager>(); } }
		private AssignmentBonusManager	assignmentBonusManager	{ get { return context.GetInstance<AssignmentBonusManager>(); } }
		private CargoTruckManager		cargoTruckManager		{ get { return context.GetInstance<CargoTruckManager>(); } }
		private UserSiteManager			userSiteManager			{ get { return context.GetInstance<UserSiteManager>(); } }
		private WorldEngine				worldEngine				{ get { return context.GetInstance<WorldEngine>(); } }
		private IWorldEventHandler		worldEventHandler		{ get { return context.GetInstance<IWorldEventHandler>(); } }
		private LockManager				lockManager				{ get { return context.GetInstance<LockManager>(); } }
		/// <summary>
		/// Static like context; every StartTime and ExpirationTime here comes from this source, so
		/// it is the same clock that ConsumeExpiredEvents, cancellation and instant pricing compare
		/// against.
		/// </summary>
		private static ITimeSource		timeSource				{ get { return context.GetInstance<ITimeSource>(); } }
		private HomeSiteManager			homeSiteManager			{ get { return context.GetInstance<HomeSiteManager>(); } }
		private MissionManager			missionManager			{ get { return context.GetInstance<MissionManager>(); } }
		private AudioManager			audioManager			{ get { return context.GetInstance<AudioManager>(); } }
		private TutorialManager			tutorialManager			{ get { return context.GetInstance<TutorialManager>(); } }
		
		/// <summary>
		/// Names of the two FloatListData lists that FetchHardCurrencyCalculationLists searches the
		/// static data for.
		/// </summary>
		private const string DiamondTimeExchangeSecondsAmountsName 	= "DiamondTimeExchangeSecondsAmounts";
		private const string DiamondTimeExchangeDiamondCostsName 	= "DiamondTimeExchangeDiamondCosts";
		
		/// <summary>
		/// Null until the first diamond price is asked for, then filled from static data and passed
		/// together to DataUtil.GetTierCalculationResult on every later call.
		/// </summary>
		private List<float> DiamondTimeExchangeSecondsAmounts;
		private List<float> DiamondTimeExchangeDiamondCosts;
		
		/// <summary>
		/// Plain delegate fields, each invoked behind a null check: OnTimerStarted from
		/// AddTimerEvent, OnTimerCompleted from Update, OnTimerCanceled from CancelTimerEvent, and
		/// OnTimerInstantCompleted from InstantCompleteTimerEvent just before it runs Update.
		/// </summary>
		public Action<TimerEvent> OnTimerStarted;
		public Action<TimerEvent> OnTimerCompleted;
		public Action<TimerEvent> OnTimerCanceled;
		public Action<TimerEvent> OnTimerInstantCompleted;
		
		///////////////////////////////////////////////////////////////////////////
		/// Bootstrap
		///////////////////////////////////////////////////////////////////////////
		
		public void InitializeForUnity()
		{
			// Update runs every tick from here on, which applies timers as they expire.
			context.GetInstance<TaskManager>().OnUpdate += Update;
			// The bootstrap step is reported complete before any expired timers are applied at
			// startup.
			context.GetInstance<BootstrapManager>().NotifyBootstrapStepComplete();
			
			// Expired timers are applied at startup only when the base is not under attack.
			if (userDataManager.UnderAttackState == null) {
				// Applies every timer that expired while the game was not running, using the local
				// user's data.
				Update(userDataManager.GetLocalUserData());
			}
		}
		
		// The name for this might be a little bit misleading after the timer manager was extended
		// it is no longer just concerned with "events" but does a couple more things.
		private void Update(UserDataModel userDataModel)
		{
			// apply freshly completed events
			List<TimerEvent> expiredEvents = ConsumeExpiredEvents(userDataModel, TimerEvent.EventType.AbilityUpgrade);
			// Within one type, events are handled in the order ConsumeExpiredEvents returns them,
			// which is their order in TimerEvents.
			for (int i = 0; i < expiredEvents.Count; i++)
			{
				// remove lower levelled ability
				for (int j = 0; j < userDataModel.Abilities.Count; j++)
				{
					// Removes the owned ability whose next level is the finished one, so only one
					// level of each ability is kept.
					if (lockManager.GetNextLevelEntityName(userDataModel.Abilities[j]) == expiredEvents[i].TargetOfEvent)
					{
						// Stops after the first match, so at most one lower level is removed; when
						// no owned ability leads to the finished one, the new ability is simply
						// added.
						userDataModel.Abilities.RemoveAt(j);
						break;
					}
				}
				
				// Added whether or not a lower level was removed above.
				userDataModel.Abilities.Add(expiredEvents[i].TargetOfEvent);
				if (OnTimerCompleted != null) OnTimerCompleted(expiredEvents[i]);
			}
			
			expiredEvents = ConsumeExpiredEvents(userDataModel, TimerEvent.EventType.ZombieUpgrade);
			for (int i = 0; i < expiredEvents.Count; i++)
			{
				// The finished zombie's UpgradableComponent supplies the base entity name used to
				// find the owned zombie it replaces.
				UpgradableComponent newUpgradableComponent = staticData.GetFirstDataComponent<UpgradableComponent>(expiredEvents[i].TargetOfEvent);
				for (int j = 0; j < userDataModel.Zombies.Count; j++)
				{
					// Owned zombies without an UpgradableComponent are skipped by the null check
					// below.
					UpgradableComponent lockedComponent = staticData.GetFirstDataComponent<UpgradableComponent>(userDataModel.Zombies[j]);
					
					// Replaces the owned zombie of the same base kind with the upgraded one.
					if (lockedComponent != null && lockedComponent.EntityLevel.BaseEntityName == newUpgradableComponent.EntityLevel.BaseEntityName)
					{
						userDataModel.Zombies.RemoveAt(j);
						break;
					}
				}
				
				userDataModel.Zombies.Add(expiredEvents[i].TargetOfEvent);
				// Called once for each finished zombie upgrade, after the Zombies list already
				// holds the new level.
				cargoTruckManager.UpdateReinforcedZombieEntity(userDataModel);
				if (OnTimerCompleted != null) OnTimerCompleted(expiredEvents[i]);
			}
			
			expiredEvents = ConsumeExpiredEvents(userDataModel, TimerEvent.EventType.BuildingUpgrade);
			for (int i = 0; i < expiredEvents.Count; i++) {
				// The static StructureData of the target decides both the wall branch and the
				// headquarters flags.
				StructureData structureData = staticData.GetFirstDataComponent<StructureData>(expiredEvents[i].TargetOfEvent);
				
				// Walls take a separate completion path without the expiration time.
				if (!structureData.HasTag(StructureTag.Wall)) {
					// Non-wall buildings also receive the timer's expiration time.
					userSiteManager.CompleteBuildingUpgrade(expiredEvents[i].BuildingOrTruckId, expiredEvents[i].TargetOfEvent, expiredEvents[i].ExpirationTime);
				}
				else {
					userSiteManager.CompleteWallUpgrade(expiredEvents[i].BuildingOrTruckId, expiredEvents[i].TargetOfEvent);
				}
				
				// This class only sets these two values on the user data manager.
				if (structureData.HasTag(StructureTag.Headquarters))
				{
					// Set for a headquarters finish on either the wall or the building path above.
					userDataManager.HQUpgraded = true;
					userDataManager.UpgradedHQName = structureData.EntityName;
				}
				
				if (OnTimerCompleted != null) OnTimerCompleted(expiredEvents[i]);
			}
			
			expiredEvents = ConsumeExpiredEvents(userDataModel, TimerEvent.EventType.ObjectRemoval);
			for (int i = 0; i < expiredEvents.Count; i++)
			{
				// The scan does not stop at a match, and OnTimerCompleted below fires even when no
				// obstacle with the id is left in the list.
				for (int j = 0; j < userDataModel.Nature.Count; j++)
				{
					// Removed only if the obstacle is still in the user's nature list.
					if (userDataModel.Nature[j].Id == expiredEvents[i].BuildingOrTruckId)
					{
						userSiteManager.RemoveSiteObstacle(expiredEvents[i].BuildingOrTruckId);
					}
				}
				
				if (OnTimerCompleted != null) OnTimerCompleted(expiredEvents[i]);
			}
			
			expiredEvents = ConsumeExpiredEvents(userDataModel, TimerEvent.EventType.CargoTruckUpgrade);
			for (int i = 0; i < expiredEvents.Count; i++)
			{
				// TargetOfEvent holds the truck entity to upgrade to, and BuildingOrTruckId names
				// the truck.
				cargoTruckManager.UpgradeTruck(userDataModel, expiredEvents[i].BuildingOrTruckId, expiredEvents[i].TargetOfEvent);
				
				if (OnTimerCompleted != null) OnTimerCompleted(expiredEvents[i]);
			}
			
			expiredEvents = ConsumeExpiredEvents(userDataModel, TimerEvent.EventType.CargoTruckReinforce);
			for (int i = 0; i < expiredEvents.Count; i++)
			{
				// TargetOfEvent holds the zombie type for a reinforce timer, so the truck is
				// filled with that type when the timer finishes.
				cargoTruckManager.FillTruckWithZombies(userDataModel, expiredEvents[i].BuildingOrTruckId, expiredEvents[i].TargetOfEvent);
				
				if (OnTimerCompleted != null) OnTimerCompleted(expiredEvents[i]);
			}
			
			// Buff timers make no change to the user data here; finishing one only removes it and
			// raises OnTimerCompleted.
			expiredEvents = ConsumeExpiredEvents(userDataModel, TimerEvent.EventType.BuffEffect);
			for (int i = 0; i < expiredEvents.Count; i++)
			{
				if (OnTimerCompleted != null) OnTimerCompleted(expiredEvents[i]);
			}
			
			expiredEvents = ConsumeExpiredEvents(userDataModel, TimerEvent.EventType.Mission);
			for (int i = 0; i < expiredEvents.Count; i++)
			{
				// Receives no event data and is called once for each expired mission timer.
				missionManager.OnMissionTimeFinished();
				
				if (OnTimerCompleted != null) OnTimerCompleted(expiredEvents[i]);
			}
		}
		
		/// <summary>
		/// Starts a BuildingUpgrade timer once payment succeeds, or at once through SkipPayment.
		/// With sendUpgradeCommand false the timer is created locally without the server command,
		/// and isInstant is stored on the event and sent with the command.
		/// </summary>
		public void RequestBuildingUpgrade(UserDataModel userDataModel, string buildingId, string buildingToUpgradeTo, PaymentContent paymentContent, bool skipPayment = false, bool sendUpgradeCommand = true, bool isInstant = false)
		{
			// Computed at request time from the target entity's CostData; the action uses it only
			// for tracking.
			CurrencyAmount buildingCost = new CurrencyAmount(staticData.GetFirstDataComponent<CostData>(buildingToUpgradeTo));
			
			// Runs when the payment reaches its pre-success step, so the upgrade time and both
			// clock reads are taken then, not when the request is made.
			Action upgradeRequestAction = delegate
			{
				// Until the tutorial flag is set, a fixed tutorial construction time is used
				// instead of the static data time.
				TimeSpan upgradeTime	= tutorialManager.HasTutorialFlagOrSkipped("Second_TUTORIAL_DONE") ?
											GetUserActionTime(buildingToUpgradeTo) : TimeSpan.FromSeconds(TutorialManager.TutorialBuildingConstructionTime);
				
				// StartTime and ExpirationTime each read the clock; a 600 second upgrade started
				// at time t expires at t plus 600 seconds.
				TimerEvent newTimerEvent 	= new TimerEvent()
				{
					Type				= TimerEvent.EventType.BuildingUpgrade,
					ExpirationTime		= timeSource.GetTime().Add(upgradeTime),
					StartTime			= timeSource.GetTime(),
					BuildingOrTruckId	= buildingId,
					TargetOfEvent		= buildingToUpgradeTo,
					IsInstant			= isInstant
				};
				
				// OnTimerStarted is raised inside AddTimerEvent, before the server command below
				// is sent.
				AddTimerEvent(userDataModel, newTimerEvent);
				
				if (sendUpgradeCommand)
				{
					// paymentContent is read here even on the skipped-payment path, so it has to
					// be non-null in every case.
					StartBuildingUpgradeCommand upgradeCommand = new StartBuildingUpgradeCommand(buildingId, isInstant, paymentContent.PlayerWasAskedToExchangeDiamonds);
					upgradeCommand.Send();
				}
				
				// Spending is tracked only for paid, non-instant upgrades.
				if (!isInstant && !skipPayment)
				{
					TrackingEventListener.Instance.PushForResourceSpent(userDataModel, buildingCost.Currency, buildingCost.Amount, "Upgrade Building");
					TrackingEventListener.Instance.PushForResourceStatus(userDataModel, buildingCost.Currency, buildingCost.Amount, "Building");
					
					GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataModel, buildingCost.Currency, buildingCost.Amount, "Upgrade Building");
					GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, buildingCost.Currency, buildingCost.Amount, "Building");
				}
			};
			
			// The action is set before SkipPayment so a skipped payment still runs it.
			paymentContent.OnPreSucessCallback = upgradeRequestAction;
			
			if (skipPayment)
			{
				paymentContent.SkipPayment();
				return;
			}
			
			// The cost is set on the payment before it starts, and the action assigned above
			// replaces any pre-success callback already on it.
			paymentContent.InitializeData(userDataModel, buildingCost);
			paymentContent.StartPayment();
		}
		
		/// <summary>
		/// Starts an AbilityUpgrade timer at the user's Armory. The resource cost becomes an
		/// instant diamond price when isInstant is true, and the action runs on payment success.
		/// </summary>
		public void RequestArmoryUpgradeEvent(UserDataModel userData, string itemToUpgradeTo, bool isInstant, PaymentContent paymentContent)
		{
			CostData costData 					= staticData.GetFirstDataComponent<CostData>(itemToUpgradeTo);
			CurrencyAmount cost 				= new CurrencyAmount(costData);
			
			// Base duration from the first action component of the item, before any assignment
			// reduction.
			TimeSpan upgradeTime 				= GetUserActionTime(itemToUpgradeTo);
			UpgradableComponent upgradeData		= lockManager.GetCachedUpgradableComponent(itemToUpgradeTo);
			// Takes the first building tagged Armory; its Id becomes the event's
			// BuildingOrTruckId.
			StructureUserData armoryData		= userData.Buildings.Find((StructureUserData building) => { return building.HasTag(StructureTag.Armory); });
			
			if (armoryData == null)
			{
				logger.LogError("Upgrade failed because Armory could not be found");
				return;
			}
			
			// The people assigned to the armory are copied into the event when the action runs, so
			// later changes to the assignment leave the event's list unchanged.
			AssignmentUserData assignmentUserData = assignmentManager.GetAssignmentForObjectId(userData, armoryData.Id);
			// Reduction in seconds: a 3600 second research with a 600 second bonus lasts 3600 -
			// 600 = 3000 seconds.
			int reduceTime = assignmentBonusManager.GetResearchTimeReductionSec(userData, armoryData.Id);
			if (reduceTime > 0)
			{
				// The assignment bonus shortens the time; a reduction larger than the base time
				// gives a negative duration, which expires at once.
				upgradeTime = TimeSpan.FromSeconds(upgradeTime.TotalSeconds - reduceTime);
			}

			if (isInstant)
			{
				// The instant price is computed from the resource cost, the upgrade data and the
				// same reduction.
				cost = currencyManager.GetInstantCompleteAmountWithResource(cost, upgradeData, reduceTime);
			}
			
			Action upgradeRequestAction = delegate
			{
				// Unlike RequestBuildingUpgrade, the duration here was fixed before payment, but
				// the start and expiration times are still read when the action runs.
				TimerEvent newTimerEvent = new TimerEvent()
				{
					Type 				= TimerEvent.EventType.AbilityUpgrade,
					ExpirationTime		= timeSource.GetTime().Add(upgradeTime),
					StartTime			= timeSource.GetTime(),
					BuildingOrTruckId	= armoryData.Id,
					TargetOfEvent		= itemToUpgradeTo,
					IsInstant			= isInstant,
					AssignedRefugeeList	= new List<string>(assignmentUserData.AssignedPeople)
				};
				
				AddTimerEvent(userData, newTimerEvent);
				if (isInstant)
				{
					// Added first and then completed without payment or a separate server command,
					// since the start command below already sends the instant flag.
					InstantComplete(userData, newTimerEvent, true, null, false);
				}

				// Sent for both the timed and the instant case, carrying the instant flag and
				// whether the player was asked to exchange diamonds.
				StartArmoryUpgradeCommand upgradeCommand = new StartArmoryUpgradeCommand(itemToUpgradeTo, armoryData.Id, isInstant, paymentContent.PlayerWasAskedToExchangeDiamonds);
				upgradeCommand.Send();
				
				// Pushed in both cases; for an instant upgrade cost already holds the instant
				// price computed above.
				TrackingEventListener.Instance.PushForResourceSpent(userData, cost.Currency, cost.Amount, "Research Weapons (Garage)");
				TrackingEventListener.Instance.PushForResourceStatus(userData, cost.Currency, cost.Amount, "Upgrade");
				
				GoogleAnalyticsManager.Instance.PushForResourceSpent(userData, cost.Currency, cost.Amount, "Research Weapons (Garage)");
				GoogleAnalyticsManager.Instance.PushForResourceStatus(userData, cost.Currency, cost.Amount, "Upgrade");
			};
			
			// The cost is set before the callback, and the assignment replaces any pre-success
			// callback already on the payment.
			paymentContent.InitializeData(userData, cost);
			paymentContent.OnPreSucessCallback = upgradeRequestAction;
			paymentContent.StartPayment();
		}
		
		/// <summary>
		/// Starts a ZombieUpgrade timer at the Z-lab. Requests not made by the user run at once
		/// without payment or server command, so paymentContent is read only for user requests.
		/// </summary>
		public void RequestZombieUpgrade(UserDataModel userData, string zombieToUpgradeTo, bool isUserRequest, bool isInstant, PaymentContent paymentContent)
		{			
			CostData costData				= staticData.GetFirstDataComponent<CostData>(zombieToUpgradeTo);
			CurrencyAmount cost				= new CurrencyAmount(costData);
			
			// Only action components that are UpgradableComponent or derive from it are considered
			// for the duration.
			TimeSpan upgradeTime			= GetUserActionTime(zombieToUpgradeTo, typeof(UpgradableComponent));
			UpgradableComponent upgradeData	= lockManager.GetCachedUpgradableComponent(zombieToUpgradeTo);
			
			StructureUserData zlabData		= userData.Buildings.Find((StructureUserData building) => { return building.HasTag(StructureTag.Zlab); });
			List<string> assignedRefugeeList = null;
			int reduceTime = 0;
			// Without a Z-lab there is no time reduction, the refugee list is empty and the
			// event's id becomes string.Empty.
			if (zlabData != null)
			{
				AssignmentUserData assignmentUserData = assignmentManager.GetAssignmentForObjectId(userData, zlabData.Id);
				assignedRefugeeList = new List<string>(assignmentUserData.AssignedPeople);
				
				reduceTime = assignmentBonusManager.GetResearchTimeReductionSec(userData, zlabData.Id);
				// Any nonzero reduction is applied here, while the armory path applies only a
				// positive one.
				if (reduceTime != 0)
				{
					upgradeTime = TimeSpan.FromSeconds(upgradeTime.TotalSeconds - reduceTime);
				}
			}
			else
			{
				assignedRefugeeList = new List<string>();
			}
			
			if (isInstant)
			{
				// Same instant pricing as the armory path, using the Z-lab reduction, which is
				// zero when there is no Z-lab.
				cost = currencyManager.GetInstantCompleteAmountWithResource(cost, upgradeData, reduceTime);
			}
			
			Action upgradeRequestAction = delegate()
			{
				TimerEvent newTimerEvent = new TimerEvent()
				{
					Type 				= TimerEvent.EventType.ZombieUpgrade,
					ExpirationTime		= timeSource.GetTime().Add(upgradeTime),
					StartTime			= timeSource.GetTime(),
					BuildingOrTruckId	= (zlabData != null) ? zlabData.Id : string.Empty,
					TargetOfEvent		= zombieToUpgradeTo,
					IsInstant			= isInstant,
					AssignedRefugeeList	= assignedRefugeeList
				};
				
				// For an instant upgrade the timer is added and then completed through
				// InstantComplete with skipPayment true and no extra server command.
				AddTimerEvent(userData, newTimerEvent);
				if (isInstant)
				{
					InstantComplete(userData, newTimerEvent, true, null, false);
				}
				
				if (isUserRequest)
				{
					// zlabData.Id is read here without a null check, so a user request needs the
					// Z-lab to exist.
					StartZombieUpgradeCommand upgradeCommand = new StartZombieUpgradeCommand(zombieToUpgradeTo, zlabData.Id, isInstant, paymentContent.PlayerWasAskedToExchangeDiamonds);
					upgradeCommand.Send();
				}
				
				// Tracking runs for both user and non-user requests.
				TrackingEventListener.Instance.PushForResourceSpent(userData, cost.Currency, cost.Amount, "Research Zombies (Z-lab)");
				TrackingEventListener.Instance.PushForResourceStatus(userData, cost.Currency, cost.Amount, "Upgrade");
				
				GoogleAnalyticsManager.Instance.PushForResourceSpent(userData, cost.Currency, cost.Amount, "Research Zombies (Z-lab)");
				GoogleAnalyticsManager.Instance.PushForResourceStatus(userData, cost.Currency, cost.Amount, "Upgrade");
			};
			
			// Requests not made by the user skip payment and the server command and run at once.
			if (!isUserRequest)
			{
				// Runs synchronously, so the timer exists when this method returns.
				upgradeRequestAction();
				return;
			}
			
			paymentContent.InitializeData(userData, cost);
			paymentContent.OnPreSucessCallback = upgradeRequestAction;
			paymentContent.StartPayment();
		}
		
		/// <summary>
		/// Moves an obstacle to grid cell GridX, GridY for the cost already held by the payment. No
		/// timer is created: the action clears the drag state, deselects, tracks and sends
		/// MoveObstacleCommand.
		/// </summary>
		public void RequestObjectReplace(UserDataModel userData, Structure objectToReplace, PaymentContent paymentContent, int GridX, int GridY)
		{
			// Read from the payment instead of static data and InitializeData is not called here,
			// so the caller has to set the payment's cost first.
			CurrencyAmount cost = paymentContent.Cost;
			
			Action replaceRequestAction = delegate
			{
				// Obstacle dragging is switched off and the selection cleared before the move
				// command is sent.
				homeSiteManager.GetDragHandler().draggingObstacles = false;
				homeSiteManager.DeselectStructure(true);
				
				TrackingEventListener.Instance.PushForResourceSpent(userData, cost.Currency, cost.Amount, "Replace Obstacle");
				TrackingEventListener.Instance.PushForResourceStatus(userData, cost.Currency, cost.Amount, "ReplaceObstacle");
				
				GoogleAnalyticsManager.Instance.PushForResourceSpent(userData, cost.Currency, cost.Amount, "Replace Obstacle");
				GoogleAnalyticsManager.Instance.PushForResourceStatus(userData, cost.Currency, cost.Amount, "ReplaceObstacle");
				
				MoveObstacleCommand moveCommand = new MoveObstacleCommand(objectToReplace.Id, GridX, GridY,  paymentContent.PlayerWasAskedToExchangeDiamonds);
				moveCommand.Send();
			};
			
			// Called by the payment when diamonds are exchanged; it passes the diamond amount and
			// the exchanged-for currency to both trackers.
			Action<CurrencyAmount, Currency> diamondExchangeTracking = delegate(CurrencyAmount diamondAmount, Currency exchangeTarget)
			{
				TrackingEventListener.Instance.PushForDiamondSpent(userData, diamondAmount.Amount, "Replace Obstacle - {0} ({1})", "Resource Buying", exchangeTarget.ToString());
				GoogleAnalyticsManager.Instance.PushForDiamondSpent(userData, diamondAmount.Amount, "Replace Obstacle - {0} ({1})", "Resource Buying", exchangeTarget.ToString());
			};
			
			// Appends instead of replacing, so callbacks already on the payment stay.
			paymentContent.OnPreSucessCallback += replaceRequestAction;
			// A plain assignment, unlike the += above, so any earlier diamond exchange handler on
			// this payment is replaced.
			paymentContent.OnDiamondExchangeTracking = diamondExchangeTracking;
			paymentContent.StartPayment();
		}

		/// <summary>
		/// Starts an ObjectRemoval timer lasting the caller's removeTime, with the obstacle's Name
		/// as target. For an instant removal the charge becomes the diamond price of the whole
		/// time.
		/// </summary>
		public void RequestObjectRemoval(UserDataModel userData, Structure objectToRemove, PaymentContent paymentContent, TimeSpan removeTime, bool isInstant)
		{
			CurrencyAmount cost = paymentContent.Cost;
			if (isInstant)
			{
				// For instant removal the charge becomes the diamond price for the whole removal
				// time.
				cost = currencyManager.GetInstantCompleteCost(cost, removeTime);
			}
			
			// Builds the removal timer from the clock read when the payment succeeds.
			Action remvoeRequestAction = delegate
			{
				TimerEvent newTimerEvent = new TimerEvent()
				{
					Type 				= TimerEvent.EventType.ObjectRemoval,
					ExpirationTime		= timeSource.GetTime().Add(removeTime),
					StartTime			= timeSource.GetTime(),
					BuildingOrTruckId	= objectToRemove.Id,
					TargetOfEvent		= objectToRemove.Name,
					IsInstant			= isInstant
				};
				
				// For an instant removal the timer is added and then completed at once without
				// payment or a separate completion command.
				AddTimerEvent(userData, newTimerEvent);
				if (isInstant)
				{
					InstantComplete(userData, newTimerEvent, true, null, false);
				}
				
				if(!isInstant)
				{
					TrackingEventListener.Instance.PushForResourceSpent(userData, cost.Currency, cost.Amount, "Remove Tree (Stone)");
					TrackingEventListener.Instance.PushForResourceStatus(userData, cost.Currency, cost.Amount, "Remove Obstacle");
					
					GoogleAnalyticsManager.Instance.PushForResourceSpent(userData, cost.Currency, cost.Amount, "Remove Tree (Stone)");
					GoogleAnalyticsManager.Instance.PushForResourceStatus(userData, cost.Currency, cost.Amount, "Remove Obstacle");
				}
				else
				{
					// An instant removal is tracked as a diamond amount, and no spent event is
					// pushed for it.
					TrackingEventListener.Instance.PushForResourceStatus(userData, Currency.Diamond, cost.Amount, "Remove Obstacle");
					GoogleAnalyticsManager.Instance.PushForResourceStatus(userData, Currency.Diamond, cost.Amount, "Remove Obstacle");
				}
				
				// One command covers both cases, with isInstant telling them apart.
				StartObjectRemovalCommand removalCommand = new StartObjectRemovalCommand(objectToRemove.Id, isInstant, paymentContent.PlayerWasAskedToExchangeDiamonds);
				removalCommand.Send();
			};
			
			paymentContent.InitializeData(userData, cost);
			paymentContent.OnPreSucessCallback = remvoeRequestAction;
			paymentContent.StartPayment();
		}
		
		/// <summary>
		/// Starts a CargoTruckUpgrade timer. With skipCost the action runs at once and
		/// paymentContent may be null; otherwise paymentContent must be provided.
		/// </summary>
		public void RequestCargoTruckUpgrade(UserDataModel userDataModel, string truckId, string truckToUpgradeTo, bool skipCost = false, 
		                                     string eventName = null, PaymentContent paymentContent = null, bool sendUpgradeCommand = true, bool isInstant = false)
		{
			CostData truckCost		= staticData.GetFirstDataComponent<CostData>(truckToUpgradeTo);
			CurrencyAmount cost 	= new CurrencyAmount(truckCost);
			// Duration is the target truck's first action component time, with no tutorial or
			// assignment adjustment.
			TimeSpan upgradeTime 	= GetUserActionTime(truckToUpgradeTo);
			
			Action upgradeRequestAction = delegate
			{
				TimerEvent newTimerEvent = new TimerEvent()
				{
					Type				= TimerEvent.EventType.CargoTruckUpgrade,
					ExpirationTime		= timeSource.GetTime().Add(upgradeTime),
					StartTime			= timeSource.GetTime(),
					BuildingOrTruckId	= truckId,
					TargetOfEvent		= truckToUpgradeTo,
					IsInstant			= isInstant
				};
				
				AddTimerEvent(userDataModel, newTimerEvent);
				
				if (sendUpgradeCommand)
				{
					// A null payment sends false for the diamond exchange flag.
					StartCargoTruckUpgradeCommand upgradeCommand = new StartCargoTruckUpgradeCommand(truckId, isInstant, 
					                                                                                 (paymentContent == null)? false : paymentContent.PlayerWasAskedToExchangeDiamonds);
					upgradeCommand.Send();
				}
				
				// Spending is tracked only for paid, non-instant upgrades.
				if (!isInstant && !skipCost)
				{
					TrackingEventListener.Instance.PushForResourceSpent(userDataModel, cost.Currency, cost.Amount, "Upgrade Transporter");
					TrackingEventListener.Instance.PushForResourceStatus(userDataModel, cost.Currency, cost.Amount, "Cargo Truck");
					
					GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataModel, cost.Currency, cost.Amount, "Upgrade Transporter");
					GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, cost.Currency, cost.Amount, "Cargo Truck");
				}
			};
			
			// With skipCost the payment content is not used and may be null.
			if (skipCost)
			{				
				upgradeRequestAction();
				return;
			}
			
			// Reached only without skipCost, so a null paymentContent throws here.
			paymentContent.InitializeData(userDataModel, cost);
			paymentContent.OnPreSucessCallback = upgradeRequestAction;
			paymentContent.StartPayment();
		}
		
		/// <summary>
		/// Refills one truck with zombieType through its own PaymentContent, charging the fill cost
		/// less the value of the zombies already in it. canceledEvent is used only to shape the
		/// tracking of the exchange.
		/// </summary>
		public void RequestCargoTruckReinforce(UserDataModel userDataModel, string truckId, string zombieType, TimerEvent canceledEvent = null)
		{
			// Cost to fill the truck with the given type, computed from its current state.
			CurrencyAmount costToFill	= cargoTruckManager.GetCostToFillTruckWithZombie(userDataModel, truckId, zombieType);
			
			TimeSpan timePerZombie		= GetUserActionTime(zombieType, typeof(AttackZombieData));
			// Total time is time per zombie times the zombies that fit: 30 seconds each for 8
			// zombies gives 240 seconds. Before the tutorial flag a fixed tutorial time is used
			// instead.
			TimeSpan totalReinforceTime	= tutorialManager.HasTutorialFlagOrSkipped("Fifth_TUTORIAL_DONE") ?
											TimeSpan.FromSeconds(timePerZombie.TotalSeconds * cargoTruckManager.GetAddableZombieCount(userDataModel, truckId, zombieType)) :
											TimeSpan.FromSeconds(TutorialManager.TutorialReinforceTime);
			
			// Built here, so the caller cannot supply or reuse a payment for this refill.
			PaymentContent paymentContent	= new PaymentContent(userDataModel, costToFill);
			
			// Refund
			CurrencyAmount refund = cargoTruckManager.GetExistingZombiesValue(userDataModel, truckId);
			// A discount is set only for a positive refund; a null or zero refund leaves the full
			// cost.
			if (refund != null && refund.Amount > 0)
			{
				paymentContent.SetDiscount(refund);
			}
			
			Action reinforceRequestAction = delegate
			{
				// The trucks's existing zombies are sold only once payment succeeds, after their
				// value was already counted as a discount.
				cargoTruckManager.SellZombiesInTruck(userDataModel, truckId, true);
				
				TimerEvent newTimerEvent = new TimerEvent()
				{
					Type				= TimerEvent.EventType.CargoTruckReinforce,
					ExpirationTime		= timeSource.GetTime().Add(totalReinforceTime),
					StartTime			= timeSource.GetTime(),
					BuildingOrTruckId	= truckId,
					TargetOfEvent		= zombieType
				};
				
				// TargetOfEvent holds the zombie type, which Update later passes to
				// FillTruckWithZombies.
				AddTimerEvent(userDataModel, newTimerEvent);
				
				StartCargoTruckReinforceCommand reinforceCommand = new StartCargoTruckReinforceCommand(truckId, zombieType, paymentContent.PlayerWasAskedToExchangeDiamonds);
				reinforceCommand.Send();
				
				TrackingEventListener.Instance.PushForResourceStatus(userDataModel, costToFill.Currency, costToFill.Amount, "Zombie");
				GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, costToFill.Currency, costToFill.Amount, "Zombie");
			};
			
			// Attaches tracking with += to OnSucessCallback or OnOriginalResourcesTracking, so the
			// assignments below, which set other members, do not overwrite it.
			ZombieReinforceTracking(userDataModel, refund, costToFill, canceledEvent, ref paymentContent);
			
			paymentContent.OnPreSucessCallback 		= reinforceRequestAction;
			// A method group that tracks diamonds spent on a reinforce with fixed labels.
			paymentContent.OnDiamondExchangeTracking = TrackingForResourcesUsedToReinforcing;
			paymentContent.StartPayment();
		}
		
		/// <summary>
		/// Refills several trucks, pairing truckIds[i] with zombieTypes[i] and building one
		/// PaymentContent per truck. The payments are chained so each starts after the previous one
		/// succeeds.
		/// </summary>
		public void RequestCargoTruckReinforce(UserDataModel userDataModel, List<string> truckIds, List<string> zombieTypes, Action onSuccessCallback = null, bool purchaseWithoutWarning = false)
		{
			// Every payment is built before any starts, so all costs and refunds reflect the
			// trucks' state at request time.
			List<PaymentContent> paymentContents = new List<PaymentContent>();
			Action<CurrencyAmount> originalResourcesTracking = delegate(CurrencyAmount currentCurrency)
			{							
				TrackingEventListener.Instance.PushForResourceSpent(userDataModel, currentCurrency.Currency, currentCurrency.Amount, "Reinforce All zombies");
				TrackingEventListener.Instance.PushForResourceStatus(userDataModel, currentCurrency.Currency, currentCurrency.Amount, "Zombie");
				
				GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataModel, currentCurrency.Currency, currentCurrency.Amount, "Reinforce All zombies");
				GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, currentCurrency.Currency, currentCurrency.Amount, "Zombie");
			};
			
			// Pushed once, before any payment starts, with the full list of zombie types.
			TrackingEventListener.Instance.PushForZombieReinforced(userDataModel, zombieTypes);
			GoogleAnalyticsManager.Instance.PushForZombieReinforced(userDataModel, zombieTypes);
			
			for (int i = 0; i < truckIds.Count; ++i)
			{
				string truckId 		= truckIds[i];
				// zombieTypes is indexed in step with truckIds and must be at least as long.
				string zombieType	= zombieTypes[i];
				
				CurrencyAmount costToFill	= cargoTruckManager.GetCostToFillTruckWithZombie(userDataModel, truckId, zombieType);
				
				// Refund
				CurrencyAmount refund 			= cargoTruckManager.GetExistingZombiesValue(userDataModel, truckId);
				
				TimeSpan timePerZombie			= GetUserActionTime(zombieType, typeof(AttackZombieData));
				// No tutorial branch here: the time is always per-zombie time times the addable
				// count.
				TimeSpan reinforceTime 			= TimeSpan.FromSeconds(timePerZombie.TotalSeconds * cargoTruckManager.GetAddableZombieCount(userDataModel, truckId, zombieType));
				
				Action reinforceAction = delegate ()
				{
					// Sells with false as the second argument, where the single-truck request
					// passes true.
					cargoTruckManager.SellZombiesInTruck(userDataModel, truckId, false);
					
					TimerEvent newTimerEvent	= new TimerEvent
					{
						Type				= TimerEvent.EventType.CargoTruckReinforce,
						ExpirationTime		= timeSource.GetTime().Add(reinforceTime),
						StartTime			= timeSource.GetTime(),
						BuildingOrTruckId	= truckId,
						TargetOfEvent		= zombieType
					};
					
					AddTimerEvent(userDataModel, newTimerEvent);
					
					// The exchange flag is always sent as true for the bulk refill, unlike the
					// single-truck request.
					StartCargoTruckReinforceCommand reinforceCommand = new StartCargoTruckReinforceCommand(truckId, zombieType, true);
					reinforceCommand.Send();
				};
				
				// Each truck gets its own payment with the third constructor argument null.
				PaymentContent paymentContent	= new PaymentContent(userDataModel, costToFill, null);
				// The discount is set even when the refund is null or zero, unlike the
				// single-truck request.
				paymentContent.SetDiscount(refund);
				paymentContent.OnPreSucessCallback 		= reinforceAction;
				// Shared handler that tracks the original resources paid for each truck under the
				// bulk label.
				paymentContent.OnOriginalResourcesTracking += originalResourcesTracking;
				paymentContent.OnDiamondExchangeTracking = TrackingForResourcesUsedToAllRefill;
				// Passes the caller's choice to skip the purchase warning on to every payment in
				// the chain.
				paymentContent.PurchaseStraightWithoutWarning = purchaseWithoutWarning;
				
				paymentContents.Add(paymentContent);
			}
			
			for (int i = 0; i < paymentContents.Count; i++)
			{
				if(i+1 < paymentContents.Count)
				{
					// Chains the payments so each one starts only after the previous one
					// succeeded; a failed payment stops the remaining trucks, and the final
					// callback runs only after the last payment.
					paymentContents[i].OnSucessCallback 	+= paymentContents[i+1].StartPayment;
				}
				else
				{
					// Only the last payment carries the caller's callback; a null callback leaves
					// the chain unchanged.
					paymentContents[i].OnSucessCallback += onSuccessCallback;
				}
			}
			
			// With no trucks nothing starts and onSuccessCallback is never called.
			if (paymentContents.Count > 0)
				paymentContents[0].StartPayment();
		}
		
		/// <summary>
		/// Starts a Mission timer whose BuildingOrTruckId holds the refugee entity and whose target
		/// is the mission. It also sets the user's ActiveMission and sends StartMissionCommand.
		/// With skipPayment paymentContent may be null.
		/// </summary>
		public void RequestMissionStart(UserDataModel userDataModel, string missionEntity, string refugeeEntity, PaymentContent paymentContent = null, bool skipPayment = false)
		{
			CostData	missionCost		= staticData.GetFirstDataComponent<CostData>(missionEntity);
			CurrencyAmount cost			= new CurrencyAmount(missionCost);
			
			// The reduction value is a fraction; 0.25 gives 1 - 0.25 = 0.75, so a 400 second
			// mission lasts 300 seconds.
			float reduceTimePercent		= 1 - missionManager.GetReduceMissionTimeValue();
			TimeSpan missionTime		= TimeSpan.FromSeconds(GetUserActionTime(missionEntity).TotalSeconds * reduceTimePercent);
			
			Action missionRequestAction = delegate
			{
				TimerEvent newTimerEvent = new TimerEvent()
				{
					Type 				= TimerEvent.EventType.Mission,
					ExpirationTime		= timeSource.GetTime().Add(missionTime),
					StartTime			= timeSource.GetTime(),
					BuildingOrTruckId	= refugeeEntity,
					TargetOfEvent		= missionEntity
				};
				// The timer is added before ActiveMission is set, so OnTimerStarted subscribers
				// still see the previous active mission.
				AddTimerEvent(userDataModel, newTimerEvent);
				
				MissionUserData mission	= new MissionUserData()
				{
					MissionEntity		= missionEntity,
					ScoutName			= refugeeEntity
				};
				// Replaces any active mission on the user data.
				userDataModel.ActiveMission = mission;
				
				// Unlike the other start commands, no diamond exchange flag is sent.
				StartMissionCommand startMissionCommand = new StartMissionCommand(missionEntity, refugeeEntity);
				startMissionCommand.Send();
				
				TrackingEventListener.Instance.PushForResourceStatus(userDataModel, cost.Currency, cost.Amount, "Mission");
				GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, cost.Currency, cost.Amount, "Mission");
			};
			
			if (skipPayment)
			{
				missionRequestAction();
				return;
			}
			
			paymentContent.InitializeData(userDataModel, cost);
			paymentContent.OnPreSucessCallback = missionRequestAction;
			paymentContent.StartPayment();
		}
		
		/// <summary>
		/// Both handlers ignore exchangeTarget and track against the local user from
		/// userDataManager, not the model passed to the request.
		/// </summary>
		private void TrackingForResourcesUsedToReinforcing(CurrencyAmount diamondAmount, Currency exchangeTarget)
		{
			TrackingEventListener.Instance.PushForDiamondSpent(userDataManager.GetLocalUserData(), diamondAmount.Amount, "Reinforcing - {0} ({1})", "Not enough Resource", "at Transporter");
			GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataManager.GetLocalUserData(), diamondAmount.Amount, "Reinforcing - {0} ({1})", "Not enough Resource", "at Transporter");
		}
		
		private void TrackingForResourcesUsedToAllRefill(CurrencyAmount diamondAmount, Currency exchangeTarget)
		{
			TrackingEventListener.Instance.PushForDiamondSpent(userDataManager.GetLocalUserData(), diamondAmount.Amount, "Reinforcing - {0} ({1})", "Not enough Resource", "at Reinforce All");
			GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataManager.GetLocalUserData(), diamondAmount.Amount, "Reinforcing - {0} ({1})", "Not enough Resource", "at Reinforce All");
		}

		
		/// <summary>
		/// The single insert path used by every request in this class; OnTimerStarted fires after
		/// the sort, so a subscriber sees the list already ordered.
		/// </summary>
		public void AddTimerEvent(UserDataModel userDataModel, TimerEvent timerEvent)
		{
			userDataModel.TimerEvents.Add(timerEvent);
			// The list is kept sorted by expiration after every insert; other code that changes an
			// expiration must sort again.
			userDataModel.TimerEvents.Sort(TimerEvent.CompareByExpirationTime);

			if (OnTimerStarted != null) OnTimerStarted(timerEvent);
		}
		
		/// <summary>
		/// Removes and returns every expired event of one type; the caller must apply them, since
		/// they are gone from TimerEvents after this call. An empty list means nothing expired.
		/// </summary>
		public List<TimerEvent> ConsumeExpiredEvents(UserDataModel userData, TimerEvent.EventType type)
		{
			List<TimerEvent> consumeList = new List<TimerEvent>();
			// The clock is read again for each element, so the cut-off can move forward while the
			// scan runs.
			for (int i = 0; i < userData.TimerEvents.Count; i++)
			{
				// Strict "<": an event whose expiration equals the current time is not yet expired
				// and stays for the next Update; InstantCompleteTimerEvent relies on the clock
				// having advanced past the value it sets.
				if (userData.TimerEvents[i].Type == type && userData.TimerEvents[i].ExpirationTime < timeSource.GetTime())
				{
					consumeList.Add(userData.TimerEvents[i]);
					// The index is stepped back after RemoveAt so the element that shifted into
					// slot i is still examined.
					userData.TimerEvents.RemoveAt(i--);
				}
			}
			return consumeList;
		}
		
		/// <summary>
		/// Removes matching events without refund, callbacks or server command and returns them;
		/// with both filters null every event of the type is removed.
		/// </summary>
		public List<TimerEvent> RemoveTimerEvent(UserDataModel userData, TimerEvent.EventType type, string eventId = null, string eventName = null)
		{
			List<TimerEvent> canceledEventList = new List<TimerEvent>();
			for (int i = 0; i < userData.TimerEvents.Count; i++)
			{
				if (userData.TimerEvents[i].Type == type && (eventName == null || userData.TimerEvents[i].EventName == eventName) &&
					(eventId == null || userData.TimerEvents[i].BuildingOrTruckId == eventId))
				{					
					canceledEventList.Add(userData.TimerEvents[i]);
					// The index is stepped back after RemoveAt so the element that shifted into
					// slot i is still examined; null filters match every event of the type.
					userData.TimerEvents.RemoveAt(i--);
				}
			}
			
			return canceledEventList;
		}
		
		/// <summary>
		/// Cancels the first stored timer that matches the given event's type, target and id. It
		/// undoes a pending building or truck entry, refunds a percentage of the cost, raises
		/// OnTimerCanceled and sends CancelCommand.
		/// </summary>
		public bool CancelTimerEvent(UserDataModel userData, TimerEvent timerEvent)
		{
			for (int i = 0; i < userData.TimerEvents.Count; i++)
			{
				TimerEvent currentTimerEvent = userData.TimerEvents[i];
				if (currentTimerEvent.Type == timerEvent.Type && currentTimerEvent.TargetOfEvent == timerEvent.TargetOfEvent
					&& currentTimerEvent.BuildingOrTruckId == timerEvent.BuildingOrTruckId)
				{
					// Refuses to cancel when less than one second is left, so an event about to
					// complete cannot be refunded; this check uses the passed event's expiration,
					// not the stored one.
					if ((timerEvent.ExpirationTime - timeSource.GetTime()).TotalSeconds < 1)
					{
						return false;
					}
					
					// Only a building whose ObjectName already equals the target and whose Id
					// matches is removed from the user data and the world; when none matches, the
					// buildings list is left unchanged.
					if (timerEvent.Type == TimerEvent.EventType.BuildingUpgrade)
					{
						// find corresponing structureData and remove it when the event is building upgrading
						for (int j = 0; j < userData.Buildings.Count; j++)
						{
							if (userData.Buildings[j].ObjectName == timerEvent.TargetOfEvent && 
								userData.Buildings[j].Id == timerEvent.BuildingOrTruckId)
							{
								userData.Buildings.RemoveAt(j);
								// The world object is looked up by id and, if found, removed from
								// the world with the remove event raised after the selection is
								// cleared.
								Structure structure = worldEngine.World.GetStructureFromId(timerEvent.BuildingOrTruckId);
								if (structure != null)
								{
									homeSiteManager.DeselectStructure(true);
									worldEngine.World.RemoveStructure(structure);
									worldEventHandler.OnWorldObjectRemoved(structure);
								}
								break;
							}
						}
					}
					else if (timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade)
					{
						// Same idea for trucks: the user's truck entry with the target name and id
						// is dropped and the trucks on the home site are reset.
						for (int j = 0; j < userData.CargoTrucks.Count; j++)
						{
							if (userData.CargoTrucks[j].TruckName == timerEvent.TargetOfEvent &&
								userData.CargoTrucks[j].Id == timerEvent.BuildingOrTruckId)
							{
								userData.CargoTrucks.RemoveAt(j);
								homeSiteManager.DeselectStructure(true);
								homeSiteManager.ResetCargoTrucks();
								break;
							}
						}
					}
					
					// Removes by index i after the building or truck lists were changed; this is
					// valid because only TimerEvents is indexed by i here.
					userData.TimerEvents.RemoveAt(i);
					
					string timerData = timerEvent.TargetOfEvent;
					CurrencyAmount cost = null;
					// The reinforce cost is recomputed from the truck's state at cancel time, not
					// from the price paid at the start.
					if (timerEvent.Type == TimerEvent.EventType.CargoTruckReinforce)
					{
						cost = cargoTruckManager.GetCostToFillTruckWithZombie(userData, timerEvent.BuildingOrTruckId, timerEvent.TargetOfEvent);
					}
					else if(timerEvent.Type == TimerEvent.EventType.ObjectRemoval)
					{
						// Removal cost comes from one static entry whose amount depends on the
						// headquarters level, not from the obstacle's own data.
						CostByHqLevelData removalCost = staticData.GetFirstDataComponent<CostByHqLevelData>("ObstacleRemoveData");
						// The table is indexed by headquarters level minus one, so level 1 reads
						// entry 0; a level of 0 or above the table length throws.
						int currentCost = removalCost.AmountByHqLevel[(userSiteManager.GetHqLevel() -1)];
						cost = new CurrencyAmount(removalCost.CostType, currentCost);
					}
					else
					{
						// Every other type looks up the CostData of the event's target entity.
						CostData costData = staticData.GetFirstDataComponent<CostData>(timerData);
						cost = new CurrencyAmount(costData);
					}
					
					if (cost != null)
					{
						// Read as a percentage, which the next line divides by 100.
						int percentCanceledGetValue = DataUtil.GetCancelBuildingActioValue();
						// Partial refund of the full cost, truncated toward zero: a cost of 250 at
						// a value of 30 gives (int)(250 * 0.30) = 75.
						int refundValue = (int)(cost.Amount * (percentCanceledGetValue / 100.0));
						currencyManager.Receive(userData, cost.Currency, refundValue, false, true);
						
						TrackingEventListener.Instance.PushForResourceStatus(userData, cost.Currency, refundValue, "Cancel", true);
						GoogleAnalyticsManager.Instance.PushForResourceStatus(userData, cost.Currency, refundValue, "Cancel", true);
					}

					// invoke action
					if (OnTimerCanceled != null) OnTimerCanceled(timerEvent);
					
					// Sent after the local refund and the OnTimerCanceled callback.
					CancelCommand cancelCommand = new CancelCommand(timerEvent.BuildingOrTruckId, timerEvent.Type);
					cancelCommand.Send();
					break;
				}
			}
			// Also returns true when no matching event was found, so true does not prove that
			// anything was canceled or refunded.
			return true;
		}
		
		/// <summary>
		/// Prices the time left on one timer; the truncated seconds go through the same tier tables
		/// as every other instant price.
		/// </summary>
		public CurrencyAmount GetInstantCompleteCost(TimerEvent timerToComplete)
		{
			// Remaining seconds are truncated; an already expired timer gives zero or a negative
			// count.
			int totalSeconds	= (int)(timerToComplete.ExpirationTime - timeSource.GetTime()).TotalSeconds;
			return GetInstantCompleteCost(totalSeconds);
		}
		
		/// <summary>
		/// Sums the price of each timer on its own: timers with 100 and 200 seconds left cost
		/// price(100) + price(200), not price(300). An empty list gives 0 diamonds.
		/// </summary>
		public CurrencyAmount GetInstantCompleteCost(List<TimerEvent> timersToComplete)
		{
			CurrencyAmount cost = new CurrencyAmount(Currency.Diamond, 0);
			// One reference time for all timers so each cost is measured from the same moment.
			DateTime compareDateTime = timeSource.GetTime();
			for (int i = 0; i < timersToComplete.Count; i++) {
				int totalSeconds	= (int)(timersToComplete[i].ExpirationTime - compareDateTime).TotalSeconds;
				CurrencyAmount diamondCost = GetInstantCompleteCost(totalSeconds);
				cost.Amount += diamondCost.Amount;
			}
			
			return cost;
		}
		
		/// <summary>
		/// Always returns a Diamond amount; the table lookup decides how many.
		/// </summary>
		public CurrencyAmount GetInstantCompleteCost(int totalSeconds)
		{
			CurrencyAmount result = new CurrencyAmount() { Currency = Currency.Diamond };
			// Loads the tier tables on the first call and reuses them afterwards.
			bool calculationDataFetched = FetchHardCurrencyCalculationLists();
			if (!calculationDataFetched)
			{
				// When the tables cannot be loaded the cost is returned without an amount set.
				return result;
			}
			
			// Converts remaining seconds to diamonds through the tier tables from static data.
			int tierCalculationResult		= DataUtil.GetTierCalculationResult(totalSeconds, DiamondTimeExchangeSecondsAmounts, DiamondTimeExchangeDiamondCosts);
			// The tier result is stored as the diamond amount unchanged.
			result.Amount					= tierCalculationResult;
			
			return result; 
		}
		
		/// <summary>
		/// Completes a timer at once. With payment, the diamond price of the remaining time is
		/// charged and completion runs at the pre-success step. With skipPayment it completes
		/// immediately and sendServerCommand decides whether InstantCompleteCommand is sent.
		/// </summary>
		public void InstantComplete(UserDataModel userDataModel, TimerEvent timerToComplete, bool skipPayment = false, PaymentContent paymentContent = null, bool sendServerCommand = true)
		{
			if (!skipPayment)
			{
				// Priced when the request is made, so later clock movement during the payment does
				// not change the price.
				CurrencyAmount completeCost = GetInstantCompleteCost(timerToComplete);
				
				if (paymentContent == null)
				{
					// A fresh payment is made when the caller supplies none.
					paymentContent = new PaymentContent();
				}

				// Tracked before the payment starts, so the push happens even if the payment does
				// not complete.
				InstantCompleteTracking(userDataModel, timerToComplete, completeCost);
				
				// Sets the payment's cost to the computed diamond price, whatever cost the
				// caller's payment held before.
				paymentContent.InitializeData(userDataModel, completeCost);

				Action InstantCompeleteAction = delegate
				{
					InstantCompleteTimerEvent(userDataModel, timerToComplete);
				};
				
				// Instant completion runs before any callback already set on the payment, so
				// callers see the timer completed when their callback fires.
				paymentContent.OnPreSucessCallback = InstantCompeleteAction + paymentContent.OnPreSucessCallback;
				paymentContent.StartPayment();	
			}
			else
			{
				// Only this path honours sendServerCommand; the paid path calls
				// InstantCompleteTimerEvent with its default and so always sends the command.
				InstantCompleteTimerEvent(userDataModel, timerToComplete, sendServerCommand);
			}
		}
		
		/// <summary>
		/// Starts a separate paid completion for each timer in turn, each priced by its own
		/// remaining time; unlike the bulk reinforce, these payments are not chained.
		/// </summary>
		public void InstantComplete(UserDataModel userDataModel, List<TimerEvent> timersToComplete)
		{
			for (int i = 0; i < timersToComplete.Count; ++i)
			{
				InstantComplete(userDataModel, timersToComplete[i], false, null, true);
			}
		}
		
		private void InstantCompleteTimerEvent(UserDataModel userDataModel, TimerEvent timerToComplete, bool sendServerCommand = true)
		{
			// Sets expiration to the current time; ConsumeExpiredEvents only takes events strictly
			// earlier than the clock, so the Update below completes the event only if the clock
			// has moved on by then.
			timerToComplete.ExpirationTime = timeSource.GetTime();
			// Re-sorted because the expiration changed and the list is kept ordered by expiration.
			userDataModel.TimerEvents.Sort(TimerEvent.CompareByExpirationTime);
			
			if(sendServerCommand)
			{
				// Tells the server which timer was completed by its object id and event type.
				InstantCompleteCommand instantCompleteCommand = new InstantCompleteCommand(timerToComplete.BuildingOrTruckId, timerToComplete.Type);
				instantCompleteCommand.Send();
			}
			
			if (OnTimerInstantCompleted != null) OnTimerInstantCompleted(timerToComplete);
			// Applies the completion now instead of waiting for the next tick, which also raises
			// OnTimerCompleted.
			Update(userDataModel);
		}
		
		/// <summary>
		/// Loads the two tier tables from static data on first use and reports whether the seconds
		/// table is available.
		/// </summary>
		private bool FetchHardCurrencyCalculationLists()
		{
			// Both tables are loaded once; later calls reuse the cached lists.
			if (DiamondTimeExchangeSecondsAmounts == null)
			{
				// Searches every FloatListData entry; if a name appears more than once, the last
				// entry with that name wins.
				List<FloatListData> floatListData = staticData.GetAllDataComponents<FloatListData>();
				
				for (int i = 0; i < floatListData.Count; i++)
				{
					if (floatListData[i].ListName == DiamondTimeExchangeSecondsAmountsName)
					{
						DiamondTimeExchangeSecondsAmounts = floatListData[i].Floats;
					}
					else if (floatListData[i].ListName == DiamondTimeExchangeDiamondCostsName)
					{
						DiamondTimeExchangeDiamondCosts = floatListData[i].Floats;
					}
				}
			}
			
			// Only the seconds list is checked, so the costs list may still be null here.
			if (DiamondTimeExchangeSecondsAmounts == null)
			{
				// After a failed load the seconds list stays null, so the next call searches the
				// static data again.
				logger.LogError("Could not find DiamondTimeExchangeSecondsAmounts list or DiamondTimeExchangeDiamondCosts list");
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Pushes a resource status for an instant completion under a category picked by event
		/// type.
		/// </summary>
		private void InstantCompleteTracking(UserDataModel userDataModel, TimerEvent timerToComplete, CurrencyAmount completeCost)
		{
			switch (timerToComplete.Type)
			{
				case TimerEvent.EventType.BuildingUpgrade:
					{
						TrackingEventListener.Instance.PushForResourceStatus(userDataModel, completeCost.Currency, completeCost.Amount, "Building");
						GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, completeCost.Currency, completeCost.Amount, "Building");
					}
					break;
				case TimerEvent.EventType.CargoTruckUpgrade:
					{
						TrackingEventListener.Instance.PushForResourceStatus(userDataModel, completeCost.Currency, completeCost.Amount, "Cargo Truck");
						GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, completeCost.Currency, completeCost.Amount, "Cargo Truck");
					}
					break;
				case TimerEvent.EventType.CargoTruckReinforce:
					{
						// Reinforcement also pushes a diamond-spent event with the completion
						// amount.
						TrackingEventListener.Instance.PushForDiamondSpent(userDataModel, "Finishing Up Reinforcing", completeCost.Amount);
						TrackingEventListener.Instance.PushForResourceStatus(userDataModel, completeCost.Currency, completeCost.Amount, "Zombie");
						
						GoogleAnalyticsManager.Instance.PushForDiamondSpent(userDataModel, "Finishing Up Reinforcing", completeCost.Amount);
						GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, completeCost.Currency, completeCost.Amount, "Zombie");
					}
					break;
				case TimerEvent.EventType.AbilityUpgrade:
				// Listed here for tracking, although no method in this class creates or applies
				// WarTruckUpgrade timers.
				case TimerEvent.EventType.WarTruckUpgrade:
				case TimerEvent.EventType.ZombieUpgrade:
					{
						TrackingEventListener.Instance.PushForResourceStatus(userDataModel, completeCost.Currency, completeCost.Amount, "Upgrade");
						GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, completeCost.Currency, completeCost.Amount, "Upgrade");
					}
					break;
				case TimerEvent.EventType.Mission:
					{
						TrackingEventListener.Instance.PushForResourceStatus(userDataModel, completeCost.Currency, completeCost.Amount, "Mission");
						GoogleAnalyticsManager.Instance.PushForResourceStatus(userDataModel, completeCost.Currency, completeCost.Amount, "Mission");
					}
					break;
				// ObjectRemoval, BuffEffect and any other type not listed end here and push
				// nothing.
				default:
					break;
			}
		}
		
		/// <summary>
		/// Works out how much was spent or gained by swapping a truck's zombies and attaches a
		/// matching tracking push to the payment's success. Without a refund or a canceled event it
		/// tracks the original resources paid instead.
		/// </summary>
		private void ZombieReinforceTracking(UserDataModel userDataModel, CurrencyAmount refund, CurrencyAmount costToFill, TimerEvent canceledEvent, ref PaymentContent paymentContent)
		{
			CurrencyAmount trackingCurrencyAmount = null;
			bool isGain = false;
			
			// A non-null refund enters this branch even when its amount is zero.
			if (refund != null) // with supply
			{
				trackingCurrencyAmount 			= new CurrencyAmount();
				trackingCurrencyAmount.Currency = refund.Currency;
				trackingCurrencyAmount.Amount 	= refund.Amount;
				
				// A gain means the refund exceeds the fill cost, e.g. refund 120 against cost 100
				// leaves a net gain of 20.
				isGain = (trackingCurrencyAmount.Amount - costToFill.Amount > 0) ? true : false;
				
				// When supply plus refund cannot cover the fill, only the current supply is
				// recorded as spent.
				if (userDataModel.Supply + refund.Amount < costToFill.Amount) // no whole refund
				{
					// Example: supply 50, refund 30, cost 100 gives 80 < 100, so 50 is tracked as
					// spent.
					trackingCurrencyAmount.Amount = userDataModel.Supply;
				}
				
				else
				{
					// Example: refund 30, supply 200, cost 100 gives 230 >= 100, so 30 - 100 =
					// -70, later turned into 70 with isGain false.
					trackingCurrencyAmount.Amount -= costToFill.Amount;
				}
			}
			else if (canceledEvent != null) // when event exist, with cancel action
			{
				// The canceled event's truck and zombie type give the value that was being filled
				// before the cancel.
				trackingCurrencyAmount 	= cargoTruckManager.GetCostToFillTruckWithZombie(userDataModel, canceledEvent.BuildingOrTruckId, canceledEvent.TargetOfEvent);
				
				int percentCanceledGetValue = DataUtil.GetCancelBuildingActioValue();
				// Same refund formula as CancelTimerEvent, e.g. 200 at 50 percent gives 100.
				int refundValue 			= (int)(trackingCurrencyAmount.Amount * (percentCanceledGetValue / 100.0));
				
				isGain						= (refundValue - costToFill.Amount > 0) ? true : false;
				
				if (userDataModel.Supply < costToFill.Amount) // no whole refund
				{
					// Example: supply 40, cost 100, refund 50 gives 40 - 50 = -10, tracked as 10.
					trackingCurrencyAmount.Amount = userDataModel.Supply - refundValue;
				}
				else
				{
					// Example: refund 100, cost 80 gives a tracked 20 with isGain true.
					trackingCurrencyAmount.Amount = refundValue - costToFill.Amount;
				}
			}
			
			if (trackingCurrencyAmount != null)
			{
				// The amount is made positive; the direction is carried by isGain.
				if (trackingCurrencyAmount.Amount < 0)
					trackingCurrencyAmount.Amount *= -1;

				// Captures the final amount and direction and pushes them only when the payment
				// succeeds.
				Action spentResourceTracking = delegate
				{
					TrackingEventListener.Instance.PushForResourceSpent(userDataModel, trackingCurrencyAmount.Currency, trackingCurrencyAmount.Amount, "Exchange zombies in Transporter", isGain);
					GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataModel, trackingCurrencyAmount.Currency, trackingCurrencyAmount.Amount, "Exchange zombies in Transporter", isGain);
				};
				
				// Appended, so success callbacks already on the payment still run.
				paymentContent.OnSucessCallback += spentResourceTracking;
			}
			else
			{
				// Neither a refund nor a canceled event: the plain resources paid are tracked
				// instead.
				paymentContent.OnOriginalResourcesTracking += delegate(CurrencyAmount curentCurrencyAmount) {
					TrackingEventListener.Instance.PushForResourceSpent(userDataModel, curentCurrencyAmount.Currency, curentCurrencyAmount.Amount, "Reinforce Zombies ");
					GoogleAnalyticsManager.Instance.PushForResourceSpent(userDataModel, curentCurrencyAmount.Currency, curentCurrencyAmount.Amount, "Reinforce Zombies ");
					};
			}
			
		}
		
		/// <summary>
		/// Returns the required time of an entity's first matching action component, or a zero
		/// duration when the entity has none.
		/// </summary>
		public TimeSpan GetUserActionTime(string entityName, Type specificType = null)
		{
			// Starts at zero, which is also the result when no component matches.
			TimeSpan userActionTime = new TimeSpan();
			
			List<UserActionComponent> actionData = staticData.GetDataComponents<UserActionComponent>(entityName);
			UserActionComponent actionComponent	 = null;
			for (int j = 0; j < actionData.Count; j++)
			{
				// With no type given the first action component of the entity is used; otherwise
				// the first one whose type is that type or derives from it.
				if (specificType == null || specificType.IsAssignableFrom(actionData[j].GetType()))
				{
					actionComponent = actionData[j];
					break;
				}
			}
			
			if (actionComponent == null)
			{
				logger.LogWarning("No action data for entity " + entityName);
				// A missing action component gives a zero duration, so the timer expires on the
				// next check.
				return userActionTime;
			}
			
			// Seconds from static data become the duration, so 90 gives one minute thirty.
			userActionTime += TimeSpan.FromSeconds(actionComponent.RequiredTimeSeconds);
			
			return userActionTime;
		}
		
		/// <summary>
		/// Returns the first event in list order that matches the type; a null objectId or
		/// eventName matches any value. Returns null when nothing matches.
		/// </summary>
		private TimerEvent FindTimerEvent(UserDataModel userDataModel, string objectId, TimerEvent.EventType eventType, string eventName = null)
		{
			for (int i = 0; i < userDataModel.TimerEvents.Count; ++i)
			{
				if ((objectId == null || userDataModel.TimerEvents[i].BuildingOrTruckId == objectId) &&
				    userDataModel.TimerEvents[i].Type == eventType &&
				    (eventName == null || userDataModel.TimerEvents[i].EventName == eventName))
				{
					return userDataModel.TimerEvents[i];
				}
			}
			return null;
		}
		
		public bool IsBuildingUpgrading(UserDataModel userDataModel, string buildingId)
		{
			return GetBuildingUpgradeTimer(userDataModel, buildingId) != null;
		}
		
		public bool IsCargoTruckUpgrading(UserDataModel userDataModel, string truckId)
		{
			return GetCargoTruckUpgradeTimer(userDataModel, truckId) != null;
		}
		
		/// <summary>
		/// Builds the list of all reinforce timers and looks for the truck's id, which gives the
		/// same answer as GetCargoTruckReinforceTimer != null.
		/// </summary>
		public bool IsCargoTruckReinforcing(UserDataModel userDataModel, string truckId)
		{
			return GetReinforceTimers(userDataModel).Find((TimerEvent timer) => timer.BuildingOrTruckId == truckId) != null; 
		}
		
		
		public bool IsTreeBeingCut(UserDataModel userDataModel, string treeId)
		{
			return GetObjectRemovalTimer(userDataModel, treeId) != null;
		}
		
		/// <summary>
		/// A missing wall end gives false instead of a lookup.
		/// </summary>
		public bool IsWestWallUpgrading(UserDataModel userDataModel)
		{
			return (userDataModel.WestWallEnd != null && IsBuildingUpgrading(userDataModel, userDataModel.WestWallEnd.Id));
		}
		
		public bool IsSouthWallUpgrading(UserDataModel userDataModel)
		{
			return (userDataModel.SouthWallEnd != null && IsBuildingUpgrading(userDataModel, userDataModel.SouthWallEnd.Id));
		}
		
		public bool IsWallUpgrading(UserDataModel userDataModel, bool isWestWall)
		{
			if (isWestWall)
			{
				return IsWestWallUpgrading(userDataModel);
			}
			else
			{
				return IsSouthWallUpgrading(userDataModel);
			}
		}
		
		/// <summary>
		/// No id filter, so the first AbilityUpgrade timer is returned whichever building started
		/// it.
		/// </summary>
		public TimerEvent GetAbilityUpgradeTimer(UserDataModel userDataModel)
		{
			TimerEvent result = FindTimerEvent(userDataModel, null, TimerEvent.EventType.AbilityUpgrade, null);
			return result;
		}
		
		/// <summary>
		/// Also unfiltered by id: the first ZombieUpgrade timer in the list.
		/// </summary>
		public TimerEvent GetZombieUpgradeTimer(UserDataModel userDataModel)
		{
			return FindTimerEvent(userDataModel, null, TimerEvent.EventType.ZombieUpgrade, null);
		}
		
		public TimerEvent GetBuildingUpgradeTimer(UserDataModel userDataModel, string buildingId)
		{
			return FindTimerEvent(userDataModel, buildingId, TimerEvent.EventType.BuildingUpgrade, null);
		}
		
		/// <summary>
		/// Reads the chosen wall end's Id directly, so that wall end has to be set; IsWallUpgrading
		/// checks for null first.
		/// </summary>
		public TimerEvent GetWallUpgradeTimer(UserDataModel userDataModel, bool isWestWall)
		{
			string wallId = (isWestWall ? userDataModel.WestWallEnd.Id : userDataModel.SouthWallEnd.Id);
			return GetBuildingUpgradeTimer(userDataModel, wallId);
		}
		
		public TimerEvent GetObjectRemovalTimer(UserDataModel userDataModel, string buildingId)
		{
			return FindTimerEvent(userDataModel, buildingId, TimerEvent.EventType.ObjectRemoval, null);
		}
		
		public TimerEvent GetCargoTruckUpgradeTimer(UserDataModel userDataModel, string truckId)
		{
			return FindTimerEvent(userDataModel, truckId, TimerEvent.EventType.CargoTruckUpgrade, null);
		}
		
		public TimerEvent GetCargoTruckReinforceTimer(UserDataModel userDataModel, string truckId)
		{
			return FindTimerEvent(userDataModel, truckId, TimerEvent.EventType.CargoTruckReinforce, null);
		}

		/// <summary>
		/// Matches on both the buff id and the event name, either of which may be null to match
		/// any.
		/// </summary>
		public TimerEvent GetBuffEffectTimer(UserDataModel userDataModel, string eventName, string buffId)
		{
			return  FindTimerEvent(userDataModel, buffId, TimerEvent.EventType.BuffEffect, eventName);
		}
		
		/// <summary>
		/// Returns the first Mission timer, as FindTimerEvent with no id or name filter would.
		/// </summary>
		public TimerEvent GetMissionTimer(UserDataModel userDataModel)
		{
			for (int i = 0; i < userDataModel.TimerEvents.Count; ++i)
			{
				if (userDataModel.TimerEvents[i].Type == TimerEvent.EventType.Mission)
				{
					return userDataModel.TimerEvents[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Collects the object ids of building upgrade, obstacle removal and truck upgrade timers
		/// in list order; an id with several such timers appears more than once.
		/// </summary>
		public List<string> GetConstructionTimers(UserDataModel userDataModel)
		{
			List<string> constructList = new List<string>();
			for (int i = 0; i < userDataModel.TimerEvents.Count; ++i)
			{
				if (userDataModel.TimerEvents[i].Type == TimerEvent.EventType.BuildingUpgrade || 
				    userDataModel.TimerEvents[i].Type == TimerEvent.EventType.ObjectRemoval || 
				    userDataModel.TimerEvents[i].Type == TimerEvent.EventType.CargoTruckUpgrade)
				{
					constructList.Add(userDataModel.TimerEvents[i].BuildingOrTruckId);
				}
			}
			return constructList;
		}
		
		/// <summary>
		/// Returns a new list of every reinforce timer, so changing the list does not touch
		/// TimerEvents.
		/// </summary>
		public List<TimerEvent> GetReinforceTimers(UserDataModel userDataModel)
		{
			List<TimerEvent> reinforceList = new List<TimerEvent>();
			for (int i = 0; i < userDataModel.TimerEvents.Count; ++i)
			{
				if (userDataModel.TimerEvents[i].Type == TimerEvent.EventType.CargoTruckReinforce)
				{
					reinforceList.Add(userDataModel.TimerEvents[i]);
				}
			}
			return reinforceList;
		}
	}
}
