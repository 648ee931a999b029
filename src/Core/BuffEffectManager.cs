/*
 * Stores timed buffs as BuffEffect timer events in TimerManager and derives building protection
 * rates from them. Initialize subscribes to timer completion. When a buff timer completes, or is
 * removed through RemoveBuffEffects, the building's active anti-looting buff is retargeted to the
 * finished event's buff, and its expiry shifts by the difference in protection durations.
 * GetTotalProtectionRate combines a building's base rate, an anti-looting buff and a refugee bonus
 * into one rate between 0 and 1.
 */
namespace Obbenor.Game.Core {

	using System;
	using System.Collections.Generic;

	using Obbenor.Game.Data;
	using Obbenor.Game.Network;
	using Obbenor.Game.IOC;

	public class BuffEffectManager : ISingleton {

		// api getters
		private static Context context { get { return MainContext.Instance; } }
		private TimerManager timerManager { get { return context.GetInstance<TimerManager>( true ); } }
		private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>( true ); } }
		private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>( true ); } }
		private AssignmentBonusManager assignmentBonusManager { get { return context.GetInstance<AssignmentBonusManager>( true ); } }

		public void Initialize() {
			// Subscribes before reporting the bootstrap step, so later buff completions reach
			// OnTimerEventCompleted.
			timerManager.OnTimerCompleted += OnTimerEventCompleted;
			context.GetInstance<BootstrapManager>( true ).NotifyBootstrapStepComplete();
		}

		/// <summary>
		/// Example: if the active buff's data gives 2 hours and the completed event's buff gives 3
		/// hours, the active buff is extended by 1 hour and takes the new buff name.
		/// </summary>
		private void OnTimerEventCompleted( TimerEvent timerEvent ) {
			if (timerEvent.Type == TimerEvent.EventType.BuffEffect) {
				TimerEvent bunkerBuff = GetBuffEffect( userDataManager.GetLocalUserData(), "antiLootingActive", timerEvent.BuildingOrTruckId );
				if (bunkerBuff != null) {
					ProtectionRateBuffData bunkerBuffInfo = staticData.GetFirstDataComponent<ProtectionRateBuffData>( bunkerBuff.TargetOfEvent, true );
					ProtectionRateBuffData currentBunkerBuffInfo = staticData.GetFirstDataComponent<ProtectionRateBuffData>( timerEvent.TargetOfEvent, true );

					TimeSpan deltaProtectionDurationTime = currentBunkerBuffInfo.GetProtectionDurationTime() - bunkerBuffInfo.GetProtectionDurationTime();
					bunkerBuff.TargetOfEvent = timerEvent.TargetOfEvent;
					bunkerBuff.ExpirationTime = bunkerBuff.ExpirationTime + deltaProtectionDurationTime;
				}
			}
		}

		/// <summary>
		/// Adds the buff timer for the building, then sends ActiveBuffEffectCommand for it with the
		/// payment flag.
		/// </summary>
		public void SetBufferEffect( UserDataModel userData, string eventName, string buildingId, string buffName, DateTime startTime, DateTime expirationTime, bool allowDuplication = true, bool payWithDiamonds = false ) {
			if (!allowDuplication) {
				// Passes buildingId as the id filter, so the building's earlier buffs are
				// cleared before the new one is added.
				RemoveBuffEffects( userData, null, buildingId );
			}

			TimerEvent timerEvent = new TimerEvent();
			timerEvent.Type = TimerEvent.EventType.BuffEffect;
			timerEvent.EventName = eventName;
			timerEvent.BuildingOrTruckId = buildingId;
			timerEvent.TargetOfEvent = buffName;
			timerEvent.StartTime = startTime;
			timerEvent.ExpirationTime = expirationTime;

			timerManager.AddTimerEvent( userData, timerEvent );

			ActiveBuffEffectCommand command = new ActiveBuffEffectCommand( buildingId, payWithDiamonds );
			command.Send();
		}

		/// <summary>
		/// Each timer TimerManager removes is passed to OnTimerCompleted, so completion handlers,
		/// OnTimerEventCompleted among them, run for removed buffs too.
		/// </summary>
		public void RemoveBuffEffects( UserDataModel userData, string eventName = null, string buffId = null ) {
			List<TimerEvent> removedList = timerManager.RemoveTimerEvent( userData, TimerEvent.EventType.BuffEffect, buffId, eventName );
			int removedListCount = removedList.Count;

			for (int i = 0; i < removedListCount; i++) {
				timerManager.OnTimerCompleted( removedList[i] );
			}
		}

		public TimerEvent GetBuffEffect( UserDataModel userData, string eventName, string buffId ) {
			return timerManager.GetBuffEffectTimer( userData, eventName, buffId );
		}

		public bool HasBuff( UserDataModel userData, string eventName, string buffId ) {
			return (timerManager.GetBuffEffectTimer( userData, eventName, buffId ) != null);
		}

		/// <summary>
		/// Returns the first anti-looting buff found in bunker list order, or null.
		/// </summary>
		public TimerEvent GetProtectionBuff( UserDataModel userData ) {
			int bunkerCount = userData.BunkersUserData.Count;

			for (int i = 0; i < bunkerCount; i++) {
				TimerEvent bufferEffect = GetBuffEffect( userData, "antiLootingActive", userData.BunkersUserData[i].BuildingId );
				if (bufferEffect != null) {
					return bufferEffect;
				}
			}

			return null;
		}

		public bool HasProtectionBuff( UserDataModel userData ) {
			return (GetProtectionBuff( userData ) != null);
		}

		/// <summary>
		/// Finds a buff by event name with no id filter, then reads protection data keyed by the
		/// name of the building holding it.
		/// </summary>
		public ProtectionRateBuffData GetBuffStaticDataFromBuilding( UserDataModel userData, string eventName ) {
			TimerEvent bufferEffect = GetBuffEffect( userData, eventName, null );
			if (bufferEffect == null) {
				return null;
			}
			string buildingName = userDataManager.GetBuildingNameFromId( bufferEffect.BuildingOrTruckId, true, userData );
			return staticData.GetFirstDataComponent<ProtectionRateBuffData>( buildingName, false );
		}

		public float GetTotalProtectionRate( UserDataModel userData, string buildingId, string buildingEntityName ) {

			// parse data
			ResourceGenerationData resourceData = staticData.GetFirstDataComponent<ResourceGenerationData>( buildingEntityName, false );
			ResourceStorageData storageData = staticData.GetFirstDataComponent<ResourceStorageData>( buildingEntityName, false );
			ProtectionRateBuffData bufferData = GetBuffStaticDataFromBuilding( userData, "antiLootingActive" );

			bool isResource = (resourceData != null);

			// Resource generation data wins when present, else storage data; the percentage
			// becomes a fraction, so 40 gives 0.4.
			float baseRate = (isResource ? resourceData.ProtectionRatePct : storageData.ProtectionRatePct) / 100f;
			float bufferRate = (bufferData != null ? (bufferData.ProtectionEffectRatePct / 100f) : 0);
			float refugeeMultiplier = assignmentBonusManager.GetProtectionRateIncreaseMultiplier( userData, buildingId );
			// Both bonuses scale the share the base rate leaves unprotected: base 0.4, buff 0.5
			// and refugee multiplier 0.25 give 0.4 + 0.3 + 0.15 = 0.85.
			float totalRate = baseRate + CalculateBunkerProtectionRate( baseRate, bufferRate ) + CalculateRefugeeProtectionRate( baseRate, refugeeMultiplier );

			// Clamped to 0..1 and rounded to three decimals; base 0.4 with buff 1.0 and refugee
			// 0.5 sums to 1.3 and returns 1.
			totalRate = (float)Math.Round( Math.Min( 1f, Math.Max( 0, totalRate ) ), 3 );
			return totalRate;
		}

		/// <summary>
		/// Bunker rate applied to the unprotected share: own 0.4 and bunker 0.5 give 0.5 × 0.6 =
		/// 0.3.
		/// </summary>
		public static float CalculateBunkerProtectionRate( float ownProtectionRate, float bunkerOwnProtectionRate ) {
			return (bunkerOwnProtectionRate * (1 - ownProtectionRate));
		}

		/// <summary>
		/// Same formula as the bunker bonus, with the refugee multiplier as the rate.
		/// </summary>
		public static float CalculateRefugeeProtectionRate( float ownProtectionRate, float refugeeOwnProtectionRate ) {
			return (refugeeOwnProtectionRate * (1 - ownProtectionRate));
		}
	}
}
