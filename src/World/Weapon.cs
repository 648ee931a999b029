/*
 * Runs one weapon's firing cycle and works out what each hit does. The constructor copies tuning
 * from WeaponData, adjusts it with optional spawn attributes, and keeps the damage modifiers that
 * match this weapon. Callers advance time with UpdateReload, UpdatePrepare, UpdateRecovery and
 * Update, and call Attack on each tick. Attack waits for range and reload, enters a preparing
 * phase, and once preparation has run out either resolves an instant hit or queues projectile
 * launches. Update turns queued launches into Projectile objects, and OnProjectileImpact feeds
 * impacts into OnHit, which applies damage, knockback and status effects to one target or to a
 * splash area.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Context = Obbenor.Game.IOC.Context;

namespace Obbenor.Game.World
{
	public class Weapon
	{
		/// <summary>
		/// Each service below is looked up in the world engine's IOC context on every access rather
		/// than cached, so worldEngine must be assigned before any of them is used, as the
		/// constructor does.
		/// </summary>
		private Context context			=> worldEngine.Context;
		private ILoggerHandler logger		=> context.GetInstance<ILoggerHandler>( true );
		private IStaticDataModel staticData	=> context.GetInstance<IStaticDataModel>( true );
		private ApoRandom rand => context.GetInstance<ApoRandom>( true );
		private ICombatEventHandler gameEventHandler	=> context.GetInstance<ICombatEventHandler>( true );
		private ITrackingReporter tracker => context.GetInstance<ITrackingReporter>( true );
		private CombatModel combatModel		=> context.GetInstance<CombatModel>( true );

		public delegate void ImpactCallback( Vec2 impactPosition );
		public ImpactCallback OnImpact;

		public delegate void DamageCallback( float finalDamage );
		public DamageCallback OnDamage;

		/// <summary>
		/// Spread of the random reload factor used in StopAttack. If NextFloat returns a value in
		/// [0,1), the factor lies in [0.9, 1.1); a draw of 0.75 gives 1 + 0.25 * 0.2 = 1.05, so a 2
		/// s reload becomes 2.1 s.
		/// </summary>
		private const float reloadTimeVariance = 0.2f;
		public float MaxRange { get; private set; }
		public float MinRange { get; private set; }
		public float TargettingRange { get; private set; }
		public float Damage { get; set; }
		public float ReloadTime { get; private set; }
		public float PreparingTime { get; private set; }
		public float RecoveryTime { get; private set; }
		public float ImpactForce { get; private set; }
		/// <summary>
		/// Percent of ImpactForce lost per unit of hit distance, capped at a full loss in
		/// ApplyDamageAndForce.
		/// </summary>
		public float ImpactForcePercentReductionPerMeter { get; private set; } = 0f;
		public float AreaDamageRadius { get; private set; }
		public float AreaDamageAngle { get; private set; }
		/// <summary>
		/// Falloff used by CalculateDamage: past DamageReductionMinRange, damage drops by this
		/// percent for each started DamageReductionUnitDistance, and the total is capped at
		/// MaxReductionPercent.
		/// </summary>
		public float DamagePercentReductionPerUnitDistance { get; private set; }
		public float DamageReductionUnitDistance { get; private set; }
		/// <summary>
		/// In the splash loop, 0 means no cap on how many objects a shot can hit.
		/// </summary>
		public int MaxTargetsPerShot { get; private set; }
		public float DamageReductionMinRange { get; private set; }
		public float MaxReductionPercent { get; private set; }
		public bool SpreadSecondaryDamage { get; private set; }
		/// <summary>
		/// When true, the hit is resolved when the attack fires instead of when a projectile lands.
		/// </summary>
		public bool Instant { get; private set; }
		public bool RandomTargetPositionInArea { get; private set; }

		public float ProjectileSpeed { get; private set; }
		public bool ProjectileFiresStraight { get; private set; }
		public float ProjectileFinishingHeight { get; private set; }
		public AssetLink ProjectilePrefab { get; private set; }
		/// <summary>
		/// Number of launches queued per shot, spread evenly over ReloadTime by
		/// LaunchProjectileAtPoint.
		/// </summary>
		public int ProjectileCount { get; private set; }
		public float AttackAngleArcSize { get; private set; }

		public AssetLink ImpactEffectPrefab { get; private set; }
		public AssetLink PersistentEffectPrefab { get; private set; }
		public bool InstantImpactEffect { get; private set; } = true;

		public float DazeReloadPercentage { get; private set; }
		public float DazeTime { get; private set; }
		public float SpeedSlowTime { get; private set; }
		public float SpeedSlowPercentage { get; private set; }
		public float PoisonDuration { get; private set; }
		public float PoisonDamagePerInterval { get; set; }
		public float PoisonInterval { get; private set; }
		public int PoisonCumulationMax { get; private set; }

		public bool LastStandingShot { get; private set; }
		public float ReloadSpeedBonus { get; private set; }
		public float BuffSpeedBonus { get; private set; }
		public float BuffDuration { get; private set; }
		public float BurningDuration { get; private set; }
		public float BurningDamagePerSecond { get; set; }
		public float BleedingDuration { get; private set; }
		public float BleedingDamagePerSecond { get; set; }
		public bool SmallTargetsOnly { get; private set; } = false;
		/// <summary>
		/// Called for the first projectile spawned after it is set, then cleared by Update, so each
		/// assignment covers one projectile.
		/// </summary>
		public System.Action<Projectile> ProjectileFiredCallback;

		/// <summary>
		/// Countdowns that the Update* methods lower toward zero: reload gates Attack, preparation
		/// gates the actual hit, and recovery is only reported through IsRecovering.
		/// </summary>
		private float reloadTimeRemaining;
		private float prepareTimeRemaining;
		public bool IsPreparing { get; private set; } = false;
		private float recoveryTimeRemaining;
		/// <summary>
		/// Set from the sign of Damage at construction and checked only in the splash filter of
		/// OnHit: a negative Damage makes splash hits skip enemies and include non-enemies.
		/// </summary>
		private bool affectsAllies;
		private bool affectsEnemies = true;
		private List<DamageModification> damageModifiers;

		private string weaponName;
		/// <summary>
		/// Damage after the spawn multiplier. SetBonusDamageInCombat takes its percentages from
		/// this value, so repeated bonuses add up linearly instead of compounding.
		/// </summary>
		private float baseDamage;
		WorldEngine worldEngine;

		private Effects effectsOnTarget = Effects.None;
		/// <summary>
		/// A launch queued by LaunchProjectileAtPoint, kept until its delay runs out in Update.
		/// </summary>
		private class PendingProjectile
		{
			public WorldObject Attacker;
			public Vec2 TargetPoint;
			public float DelayTime;
		}
		private List<PendingProjectile> pendingProjectiles = new List<PendingProjectile>();

		public Weapon( WorldEngine worldEngine, WeaponData weaponData, WeaponSpawnAttributes weaponAttributes = null )
		{
			this.worldEngine = worldEngine;

			// A default attribute set stands in for a missing one, so the reads of deltas and
			// multipliers below need no null checks.
			if(	weaponAttributes == null )
			{
				weaponAttributes = new WeaponSpawnAttributes();
			}

			// A weapon flagged StartUnloaded begins with a full reload countdown, so its first
			// Attack call only goes through after UpdateReload has used up ReloadTime.
			reloadTimeRemaining				= weaponData.StartUnloaded ? weaponData.ReloadTime : 0.0f;
			prepareTimeRemaining			= weaponData.PreparingTime;
			// The spawn range delta counts only in Combat mode; in any other mode the data range
			// is used unchanged.
			MaxRange						= weaponData.MaxRange + (worldEngine.Mode == WorldEngine.SimMode.Combat ? weaponAttributes.MaxRangeDelta : 0f);
			MinRange						= weaponData.MinRange;
			TargettingRange					= weaponData.TargettingRange;
			Damage							= weaponData.Damage * weaponAttributes.DamageMultiplier;
			// Captured after the multiplier, so percentage bonuses scale the adjusted damage.
			baseDamage						= Damage;
			ReloadTime						= weaponData.ReloadTime;
			PreparingTime					= weaponData.PreparingTime;
			RecoveryTime					= weaponData.RecoveryTime;
			ImpactForce						= weaponData.ImpactForce;
			ImpactForcePercentReductionPerMeter = weaponData.ImpactForcePercentReductionPerMeter;
			AreaDamageRadius				= weaponData.AreaDamageRadius + weaponAttributes.SplashAreaDelta;
			AreaDamageAngle					= weaponData.AreaDamageAngle;
			DamagePercentReductionPerUnitDistance = weaponData.DamagePercentReductionPerUnitDistance;
			DamageReductionUnitDistance		= weaponData.DamageReductionUnitDistance;
			DamageReductionMinRange			= weaponData.DamageReductionMinRange;
			MaxTargetsPerShot				= weaponData.MaxTargetsPerShot + weaponAttributes.MaxTargetsDelta;
			MaxReductionPercent				= weaponData.MaxReductionPercent;
			SpreadSecondaryDamage			= weaponData.SpreadSecondaryDamage;
			Instant							= weaponData.Instant;
			RandomTargetPositionInArea		= weaponData.RandomTargetPositionInArea;
			ProjectileSpeed					= weaponData.ProjectileSpeed;
			ProjectileFiresStraight			= weaponData.ProjectileFiresStraight;
			ProjectileFinishingHeight		= weaponData.ProjectileFinishingHeight;
			ProjectilePrefab				= weaponData.ProjectilePrefab;
			ProjectileCount					= weaponData.ProjectilePrefabCount;
			AttackAngleArcSize				= weaponData.AttackAngleArcSize;
			ImpactEffectPrefab				= weaponData.ImpactEffectPrefab;
			PersistentEffectPrefab			= weaponData.PersistentEffectPrefab;
			InstantImpactEffect             = weaponData.InstantImpactEffect;
			weaponName						= weaponData.EntityName;

			DazeTime						= weaponData.DazeTime;
			SpeedSlowTime					= weaponData.SlowTime;
			SpeedSlowPercentage				= weaponData.SlowPercentage;
			PoisonDuration					= weaponData.PoisonDuration;
			PoisonDamagePerInterval			= weaponData.PoisonDamagePerInterval * weaponAttributes.DamageMultiplier;
			PoisonInterval					= weaponData.PoisonInterval;
			PoisonCumulationMax				= weaponData.PoisonCumulationMax;
			
			BuffDuration					= weaponData.BuffDuration;
			// The spawn delta is subtracted from the data value here, while the other deltas are
			// added.
			BuffSpeedBonus					= weaponData.BuffSpeedBonus - weaponAttributes.BuffSpeedPctDelta;
			ReloadSpeedBonus				= weaponData.BuffReloadSpeedBonus;
			
			BurningDuration					= weaponData.BurningDuration;
			BurningDamagePerSecond			= weaponData.BurningDamagePerSecond * weaponAttributes.DamageMultiplier;
			BleedingDuration				= weaponData.BleedingDuration;
			BleedingDamagePerSecond			= weaponData.BleedingDamagePerSecond * weaponAttributes.DamageMultiplier;
			
			SmallTargetsOnly				= weaponData.SmallTargetsOnly;
			effectsOnTarget					= weaponData.EffectsOnTarget;

			// Exactly 0 damage counts as affecting enemies; only a negative value switches the
			// weapon to allies.
			affectsEnemies					= Damage >= 0f;
			affectsAllies					= Damage < 0f;

			//Load modifiers
			damageModifiers = new List<DamageModification>();

			// Every DamageModificationData is checked once, here, against the values just set. A
			// MaxRange of 2 counts as melee and 2.5 as ranged. Later in-combat changes to MaxRange
			// or AreaDamageRadius do not re-run this selection.
			var modifyingData = staticData.GetAllDataComponents<DamageModificationData>();
			for( var modifierIndex = 0; modifierIndex < modifyingData.Count; ++modifierIndex )
			{
				var weaponApplies = false;
				switch( modifyingData[modifierIndex].AttackWeaponType )
				{
					case DamageModificationData.WeaponType.Splash:
						weaponApplies = AreaDamageRadius > 0f;
						break;
					case DamageModificationData.WeaponType.Melee:
						weaponApplies = MaxRange <= 2f;
						break;
					case DamageModificationData.WeaponType.Range:
						weaponApplies = MaxRange > 2f;
						break;
					case DamageModificationData.WeaponType.Specific:
						weaponApplies = weaponName == modifyingData[modifierIndex].SpecificWeaponName;
						break;
					case DamageModificationData.WeaponType.Any:
						weaponApplies = true;
						break;
					default:
						weaponApplies = false;
						break;
				}

				if( weaponApplies )
				{
					// A separate DamageModification is built for each match, so the percentage
					// adjustment below changes only this weapon's modifier object.
					DamageModification modification = new DamageModification( modifyingData[modifierIndex] );
					if( modification.DamageTargetType == DamageModificationData.TargetType.ResourceBuilding )
					{
						// Example: a resource-building modifier of 150 with a delta of 20 becomes
						// 170, which multiplies damage by 1.7 in CalculateDamage.
						modification.ModificationPercentage += weaponAttributes.ResourceBuildingsDamagePctDelta;
					}
					damageModifiers.Add( modification );
				}
			}
		}

		/// <summary>
		/// Matches a modifier's target category against the target's kind, team, tags or disabled
		/// state; any category not listed here never applies.
		/// </summary>
		private static bool ModificationAppliesToTarget( DamageModification modification, WorldObject target )
		{
			switch( modification.DamageTargetType )
			{
				case DamageModificationData.TargetType.Specfic:
					return target.Name == modification.SpecificTargetName;
				case DamageModificationData.TargetType.Zombie:
					return target.IsPawn() && target.Team == WorldObject.GameTeam.Attack;
				case DamageModificationData.TargetType.EnemySurvivor:
					return target.IsPawn() && target.Team == WorldObject.GameTeam.Defense;
				case DamageModificationData.TargetType.Building:
					return target.IsStructure();
				case DamageModificationData.TargetType.ResourceBuilding:
					return target.IsStructure() && (target as Structure).HasAnyTag( StructureTag.ResourceGeneration, StructureTag.ResourceStorage );
				case DamageModificationData.TargetType.Survivor:
					return target.IsPawn() && target.Team == WorldObject.GameTeam.Attack;
				case DamageModificationData.TargetType.Disabled:
					return target.IsStructure() && target.IsDisabled();
				case DamageModificationData.TargetType.Wall:
					return target.IsStructure() && (target as Structure).HasTag( StructureTag.Wall );
				default:
					return false;
			}
		}

		/// <summary>
		/// Overwrites only Damage and ReloadTime. baseDamage, the ally/enemy flags and the chosen
		/// modifiers keep their constructor values.
		/// </summary>
		public void ReadjustPeopleWeaponData( RefugeeData refugeeData, float damageMultiplier = 1f )
		{
			Damage = refugeeData.Damage * damageMultiplier;
			ReloadTime = refugeeData.ReloadTime;			
		}

		/// <summary>
		/// Runs once per attack, when the preparing phase begins. The attack is shown from the
		/// object a pawn is occupying when there is one, and otherwise from the attacker itself.
		/// </summary>
		void OnAttackStarted(WorldObject attacker, WorldObject target = null)
		{
			if(attacker.IsPawn())
			{
				( attacker as Pawn ).PawnController.IncrementAttackCount();
			}

			IsPreparing = true;
			var pawn = attacker as Pawn;
			WorldObject combatVisual = ( pawn != null && pawn.OccupyingObject != null ) ? pawn.OccupyingObject : attacker;
			gameEventHandler.ShowAttack( combatVisual, target, ReloadTime, weaponName );
		}

		/// <summary>
		/// LastStandingShot becomes true after any completed attack, and nothing in this class sets
		/// it back to false.
		/// </summary>
		void OnAttackEnd()
		{
			LastStandingShot = true;
			StopAttack();
		}
		
		/// <summary>
		/// Restarts the cycle with a randomized reload and a full preparation time. Recovery is set
		/// only when RecoveryTime is positive; otherwise any recovery still running is left alone.
		/// Because it is public, callers can also use it to cancel a preparing attack.
		/// </summary>
		public void StopAttack()
		{
			reloadTimeRemaining = ReloadTime * (1.0f + (rand.NextFloat() - 0.5f) * reloadTimeVariance);
			prepareTimeRemaining = PreparingTime;
			IsPreparing = false;

			if( RecoveryTime > 0.0f )
			{
				recoveryTimeRemaining = RecoveryTime;
			}
		}

		/// <summary>
		/// An instant weapon hits at once at the target's nearest point, or at MaxRange along the
		/// line toward it. LaunchProjectileAtPoint is then called in both cases, and it queues
		/// nothing when ProjectileSpeed is 0.
		/// </summary>
		void AttackTarget( WorldObject attacker, WorldObject target )
		{
			if( Instant )
			{
				var hitLocation = Vec2.zero;
				var betweenVec = target.GetClosestPointOnObject(attacker.Position) - attacker.GetClosestPointOnObject(target.Position);
				// Squared lengths are compared, and the test is strict. With MaxRange 5 and a gap
				// of (3,4), sqrMagnitude is 25, which is not below 25, so the clamped point
				// attacker.Position + 5 * (0.6, 0.8) is used instead.
				if( betweenVec.sqrMagnitude < Math.Pow(MaxRange, 2.0f) )
				{
					hitLocation = target.GetClosestPointOnObject(attacker.Position);
				}
				else
				{
					// The clamp is measured from the attacker's position rather than from its
					// closest point.
					hitLocation = attacker.Position + MaxRange * betweenVec.normalized;
				}
				OnHit( attacker, target, hitLocation, ( target.Position - attacker.Position ).normalized, true );
			}

			LaunchProjectileAtPoint( attacker, target.Position );
		}

		/// <summary>
		/// Unlike AttackTarget, here an instant hit and a projectile launch are alternatives, and
		/// the instant hit has no target object, so OnHit only resolves area damage around the
		/// point.
		/// </summary>
		void AttackPosition( WorldObject attacker, Vec2 targetPosition )
		{
			if( Instant )
			{
				var hitLocation = Vec2.zero;
				var betweenVec = targetPosition - attacker.GetClosestPointOnObject(targetPosition);
				if( betweenVec.sqrMagnitude < Math.Pow( MaxRange, 2.0f ) )
				{
					hitLocation = targetPosition;
				}
				else
				{
					hitLocation = attacker.Position + MaxRange * betweenVec.normalized;
				}
				OnHit( attacker, null, hitLocation, betweenVec.normalized, true );
			}
			else
			{
				LaunchProjectileAtPoint( attacker, targetPosition );
			}
		}

		void ApplyAttack(WorldObject attacker, WorldObject target)
		{
			AttackTarget ( attacker, target);
		}

		void ApplyAttack(WorldObject attacker, Vec2 target)
		{
			AttackPosition (attacker, target);
		}

		/// <summary>
		/// Meant to be called every tick while attacking. The attacker turns toward the target,
		/// range and reload are checked, preparation starts once, and the shot fires only on a call
		/// made after UpdatePrepare has brought the preparation countdown to zero. With
		/// PreparingTime 0 it fires on the same call that starts the attack.
		/// </summary>
		public void Attack(WorldObject attacker, WorldObject target)
		{
			OnAttemptToUseWeapon(attacker, target.Position);

			// Returning here leaves IsPreparing and the preparation countdown as they were;
			// ResetPreparing or StopAttack clears them.
			if ((!InRange(attacker, target) || !WeaponReloaded()))
				return;

			if(!IsPreparing)
			{
				OnAttackStarted(attacker, target);
			}

			if(!IsReady()) 
				return;

			ApplyAttack (attacker, target);

			OnAttackEnd ();
		}

		/// <summary>
		/// The same sequence for a ground point. ShowAttack gets a null target because
		/// OnAttackStarted is called without one.
		/// </summary>
		public void Attack(WorldObject attacker, Vec2 target)
		{
			OnAttemptToUseWeapon(attacker, target);

			if ((!InRange(attacker, target) || !WeaponReloaded()))
				return;

			if(!IsPreparing)
			{
				OnAttackStarted(attacker);
			}

			if(!IsReady()) 
				return;

			ApplyAttack (attacker, target);

			OnAttackEnd ();
		}

		/// <summary>
		/// Restarts preparation without touching the reload or recovery timers.
		/// </summary>
		public void ResetPreparing(){
			prepareTimeRemaining = PreparingTime;
			IsPreparing = false;
		}

		public void Update(float deltaSeconds)
		{
			// Each pending launch spawns its projectile on the frame its countdown first drops
			// below zero, so a delay of 0 fires on the next Update.
			for ( int i = 0; i < pendingProjectiles.Count; )
			{
				// The index moves forward only when an entry is kept, because RemoveAt shifts the
				// next entry into slot i. For example, with delays 0 and 0.5 and steps of 0.1, the
				// first launch fires on the first Update and the second once its countdown falls
				// below zero.
				var pending = pendingProjectiles[i];
				pending.DelayTime -= deltaSeconds;
				if ( pending.DelayTime >= 0.0f )
				{
					++i;
				}
				else
				{
					pendingProjectiles.RemoveAt( i );
					// The projectile gets a reference to this weapon and joins the world's combat
					// processables on the frame its delay runs out.
					Projectile thisProjectile = new Projectile( pending.Attacker, pending.TargetPoint, this );
					worldEngine.World.AddCombatProcessable( thisProjectile );
					gameEventHandler.OnProjectileFired( thisProjectile, weaponName );
					if( ProjectileFiredCallback != null )
					{
						ProjectileFiredCallback( thisProjectile );
						// Cleared after the first spawn, so the callback fires for only one
						// projectile even when several are queued.
						ProjectileFiredCallback = null;
					}
				}
			}
		}

		public void UpdateReload(float deltaSeconds)
		{
			if (reloadTimeRemaining > 0.0f)
			{
				// The compound subtraction already writes the field, and Math.Max then clamps it
				// at zero. The same pattern is used in UpdatePrepare and UpdateRecovery.
				reloadTimeRemaining = Math.Max (0.0f, reloadTimeRemaining -= deltaSeconds);
			}
		}

		public void UpdatePrepare(float deltaSeconds)
		{
			if (prepareTimeRemaining > 0.0f)
			{
				prepareTimeRemaining = Math.Max (0.0f, prepareTimeRemaining -= deltaSeconds);
			}
		}

		public void UpdateRecovery(float deltaSeconds)
		{
			if (recoveryTimeRemaining > 0.0f)
			{
				recoveryTimeRemaining = Math.Max (0.0f, recoveryTimeRemaining -= deltaSeconds);
			}
		}

		public bool WeaponReloaded()
		{
			return reloadTimeRemaining <= 0.0f;
		}

		public bool IsReady()
		{
			return prepareTimeRemaining <= 0.0f;
		}

		public bool IsRecovering()
		{
			return recoveryTimeRemaining > 0.0f;
		}

		/// <summary>
		/// Non-instant weapons resolve their hit where the projectile is, facing from its source to
		/// that point. Instant weapons already dealt damage when they fired, so here they only show
		/// the area at the projectile's destination. Both cases then report an impact with no
		/// target.
		/// </summary>
		public void OnProjectileImpact( Projectile projectile )
		{
			if( !Instant )
			{
				OnHit( projectile.Attacker, null, projectile.Position, ( projectile.Position - projectile.SourceLocation ).normalized, false );
			}
			else
			{
				ShowAttackArea( projectile.Destination );
			}
			gameEventHandler.OnWeaponImpact( weaponName, null );
		}

		/// <summary>
		/// Starts from the target's GetDamage of the weapon damage or the overridden amount,
		/// applies distance falloff, then multiplies by each matching modifier's percentage.
		/// Example: a min range of 1, a unit of 2, 10% per unit, a 50% cap and a distance of 4 give
		/// ceil(3 / 2) = 2 units, a 20% cut and a factor of 0.8.
		/// </summary>
		public float CalculateDamage(WorldObject target, float distanceFromHit, bool overrideDamage = false, float overriddenDamage = 0.0f)
		{
			float damage = target.GetDamage( overrideDamage ? overriddenDamage : Damage );

			float damageMultiplier;
			// At or inside DamageReductionMinRange there is no falloff at all.
			if( distanceFromHit <= DamageReductionMinRange )
			{
				damageMultiplier = 0.0f;
			}
			else
			{
				var distance = distanceFromHit - DamageReductionMinRange;
				float units = (float)(Math.Ceiling ((float)(distance / DamageReductionUnitDistance)));
				damageMultiplier = Math.Min (units * DamagePercentReductionPerUnitDistance / 100.0f, MaxReductionPercent / 100.0f);
			}
			damage = damage * (1.0f - damageMultiplier);
			// A full reduction is logged as a warning but still returns zero damage.
			if( damageMultiplier == 1f )
			{
				logger.LogWarning( "Weapon damage reduced to zero while still in affected radius" );
			}

			for( int i = 0; i < damageModifiers.Count; i++ )
			{
				if( ModificationAppliesToTarget( damageModifiers[i], target ) )
				{
					// Modifiers multiply: 150 and 50 together give 1.5 * 0.5 = 0.75.
					damage *= ( damageModifiers[i].ModificationPercentage / 100.0f );
				}
			}
			return damage;
		}

		public bool InRange( WorldObject attacker, WorldObject target, bool useTargettingRange = false )
		{
			// An attacker aiming at itself always counts as in range.
			if( attacker == target )
			{
				return true;
			}
			var targetPoint = target.GetClosestPointOnObject( attacker.Position );
			return InRange( attacker, targetPoint, useTargettingRange );
		}

		/// <summary>
		/// Squared distances are checked against an inclusive band from MinRange to the chosen
		/// range. A range of 0 falls back to AreaDamageRadius: with MinRange 2, MaxRange 0 and a
		/// radius of 3, a distance of 2.5 is in range.
		/// </summary>
		public bool InRange( WorldObject attacker, Vec2 targetPoint, bool useTargettingRange = false )
		{

			var attackerPos = attacker.Position;

			var distance = ( attackerPos - targetPoint ).sqrMagnitude;
			var range = useTargettingRange ? TargettingRange : MaxRange;
			range = ( range != 0.0f ) ? range : AreaDamageRadius;
			return ( distance <= Math.Pow( range, 2.0f ) && distance >= Math.Pow( MinRange, 2.0f ) );
		}

		/// <summary>
		/// Runs before any range or reload check. A pawn with no passengers turns toward the point,
		/// and the check that the point differs from its position avoids normalizing a zero vector.
		/// A wartruck reports every attempt to fire.
		/// </summary>
		void OnAttemptToUseWeapon(WorldObject attacker, Vec2 targetPoint)
		{
			if( attacker is Pawn && targetPoint != attacker.Position && ( attacker as Pawn ).Passengers.Count == 0)
			{
				( attacker as Pawn ).LastMovedDirection = (targetPoint - attacker.Position).normalized;
			}

			if (attacker.IsWartruck())
			{
				gameEventHandler.OnAttemptToFire (targetPoint, this);
			}
		}

		/// <summary>
		/// Launches are queued only when ProjectileSpeed is positive. Delays grow by ReloadTime /
		/// ProjectileCount, so a reload of 3 with 3 projectiles gives delays of 0, 1 and 2. A
		/// ProjectileCount of 0 queues nothing.
		/// </summary>
		void LaunchProjectileAtPoint( WorldObject attacker, Vec2 targetPoint )
		{
			if( ProjectileSpeed > 0.0f )
			{
				float distance = ( targetPoint - attacker.Position ).magnitude;
				var delayPerProjectile = 0.0f;

				for( int i = 0; i < ProjectileCount; ++i )
				{
					Vec2 offsetFromTarget = GetRandomOffsetPosition( distance );

					DelayLaunchProjectile( attacker, targetPoint + offsetFromTarget, delayPerProjectile );
					delayPerProjectile += ReloadTime / ProjectileCount;
				}
			}
		}

		/// <summary>
		/// Queues a pending launch with its attacker, target point and delay. Earlier pending
		/// launches are kept.
		/// </summary>
		void DelayLaunchProjectile(WorldObject attacker, Vec2 targetPoint, float delay)
		{
			pendingProjectiles.Add( new PendingProjectile { Attacker = attacker, TargetPoint = targetPoint, DelayTime = delay } );
		}
		
		/// <summary>
		/// With RandomTargetPositionInArea set, each axis gets an independent offset within plus or
		/// minus half the distance, never less than 1. A distance of 10 gives offsets within ±5,
		/// and a distance of 1 is raised to ±1. Otherwise the offset is zero.
		/// </summary>
		Vec2 GetRandomOffsetPosition(float magnitude)
		{
			Vec2 offset = Vec2.zero;
			if( RandomTargetPositionInArea )
			{
				float halfDistance = magnitude / 2.0f;
				if( halfDistance < 1.0f )
				{
					halfDistance = 1.0f;
				}
				offset.x = ( rand.NextFloat() * 2f - 1f ) * halfDistance;
				offset.y = ( rand.NextFloat() * 2f - 1f ) * halfDistance;
			}
			return offset;
		}

		/// <summary>
		/// Deals the damage, tallies it for tracking outside replays, and pushes pawns along
		/// forceDir. Example: ImpactForce 10 with 20% per unit at distance 2 gives 10 * 0.6 = 6; at
		/// distance 6 the loss is capped at 1 and there is no push. OnDamage fires even for zero
		/// damage.
		/// </summary>
		void ApplyDamageAndForce( WorldObject attacker, WorldObject target, float damage, Vec2 forceDir, float hitDistance )
		{
			target.TakeDamage( damage );

			if( !combatModel.IsReplay )
			{
				tracker.SumDamageValue( attacker, damage );
			}

			if( target.IsPawn() )
			{
				float forceDelta = Math.Min( hitDistance * ImpactForcePercentReductionPerMeter / 100f, 1f );
				float finalForce = ImpactForce * ( 1f - forceDelta );
				if( finalForce > 0f )
				{
					( target as Pawn ).Momentum += finalForce * forceDir;
				}
			}
			if( OnDamage != null )
			{
				OnDamage( damage );
			}
		}

		void ApplyDaze( WorldObject attacker, WorldObject target )
		{
			if( !target.IsStructure() )
			{
				var zombie = target as Pawn;
				zombie.Daze( DazeTime );
			}
		}

		void ApplySlowSpeed( WorldObject attacker, WorldObject target )
		{
			if( !target.IsStructure() )
			{
				Pawn pawn = target as Pawn;
				pawn.SpeedSlow( SpeedSlowPercentage, SpeedSlowTime );
			}
		}

		void ApplyBuff( WorldObject attacker, WorldObject target )
		{
			if( !target.IsStructure() )
			{
				Pawn pawn = target as Pawn;
				pawn.Buff( BuffSpeedBonus, ReloadSpeedBonus, BuffDuration );
			}
		}

		/// <summary>
		/// Single-target resolution when AreaDamageRadius is not positive; otherwise splash
		/// resolution around hitLocation. OnImpact fires first in both cases.
		/// </summary>
		void OnHit( WorldObject attacker, WorldObject target, Vec2 hitLocation, Vec2 hitDirection, bool isInstantHit )
		{
			if( OnImpact != null )
			{
				OnImpact( hitLocation );
			}
			if( AreaDamageRadius <= 0.0f )
			{
				// Non-AOE
				Pawn pawnTarget = target as Pawn;
				// A small-targets-only weapon ignores a large pawn completely: no effects, no
				// damage and no events.
				if( pawnTarget != null && pawnTarget.IsLargeZombie && SmallTargetsOnly )
				{
					return;
				}

				if (DazeTime > 0.0f)
				{
					ApplyDaze (attacker, target);
				}
				if (BuffDuration > 0)
				{
					ApplyBuff (attacker, target);
				}
				if (SpeedSlowTime > 0.0f)
				{
					ApplySlowSpeed (attacker, target);
				}

				// A PoisonCumulationMax of 0 or less selects ApplyAcid; a positive value selects
				// ApplyPoison, which is given that maximum.
				if( PoisonDuration > 0 && pawnTarget != null && PoisonCumulationMax <= 0 )
				{
					pawnTarget.ApplyAcid(PoisonDuration, PoisonInterval, PoisonDamagePerInterval, attacker);
				}
				else if( PoisonDuration > 0 && pawnTarget != null && PoisonCumulationMax > 0 )
				{
					pawnTarget.ApplyPoison( PoisonDuration, PoisonInterval, PoisonDamagePerInterval, PoisonCumulationMax, attacker );
				}
				if( BurningDuration > 0 && pawnTarget != null )
				{
					pawnTarget.ApplyBurning(BurningDuration, BurningDamagePerSecond, attacker);
				}
				if( BleedingDuration > 0 && pawnTarget != null)
				{
					pawnTarget.ApplyBleeding(BleedingDuration, BleedingDamagePerSecond, attacker);
				}
				// Distance 0 means falloff applies only when DamageReductionMinRange is negative.
				// The attacker multiplier and the target's resistance are applied afterward, and
				// the push uses full ImpactForce.
				float damage = CalculateDamage( target, 0.0f );
				damage *= attacker.GetAttackDamageMultiplier();
				damage *= target.GetDamageResistance();
				ApplyDamageAndForce( attacker, target, damage, ( target.Position - attacker.Position ).normalized, 0.0f );

				// Events and attacker registration need positive damage, and the Contains check
				// keeps each attacker in the list only once.
				if( damage > 0.0f )
				{
					gameEventHandler.ShowDamage( target );
					gameEventHandler.OnWeaponImpact( weaponName, target );
					if( pawnTarget != null && !pawnTarget.PawnController.Attackers.Contains( attacker ) )
					{
						pawnTarget.PawnController.Attackers.Add( attacker );
					}
				}
			}
			else
			{
				// Projectile hits always show the area; instant hits show it only when
				// InstantImpactEffect is set.
				if( InstantImpactEffect || !isInstantHit )
				{
					ShowAttackArea( hitLocation );
					gameEventHandler.OnWeaponImpact( weaponName, null );
				}

				List< WorldObject >	potentialTargets = new List< WorldObject >();
				// Only the opposing team's quad tree is searched. The query box is built from
				// AreaDamageRadius plus 3, which is wider than the radius, and the exact radius
				// test is made later against each object's closest point.
				if( attacker.Team == WorldObject.GameTeam.Attack )
				{
					worldEngine.World.DefenderQuadTree.Query( new Bounds2( hitLocation, ( Vec2.one * ( AreaDamageRadius + 3f ) * 2.0f ) ), potentialTargets );
				}
				else
				{
					worldEngine.World.AttackerQuadTree.Query( new Bounds2( hitLocation, ( Vec2.one * ( AreaDamageRadius + 3f ) * 2.0f ) ), potentialTargets );
				}

				// Pawns sort before structures because false compares below true, and each group
				// is ordered nearest first. This order decides who is hit when MaxTargetsPerShot
				// cuts the list short.
				potentialTargets.Sort( ( WorldObject obj1, WorldObject obj2 ) =>
				{
					if( (obj1.IsPawn() && obj2.IsPawn()) || (obj1.IsStructure() && obj2.IsStructure()) )
					{
						return ( obj1.Position - hitLocation ).sqrMagnitude.CompareTo( ( obj2.Position - hitLocation ).sqrMagnitude );
					}
					return ( obj1.IsStructure() ).CompareTo( obj2.IsStructure() );
				} );

				var dealtDamage = false;
				// Replaced once the main target has been processed; secondary targets are skipped
				// until then.
				var remainingDamage = 0.1f;

				// If we're spreading secondary damage, always make sure that the target is the first object found
				if( SpreadSecondaryDamage && potentialTargets.Contains( target ) )
				{
					potentialTargets.Remove( target );
					potentialTargets.Insert( 0, target );
				}

				// Cull out things that are unaffected before we start
				List< WorldObject > determinedTargets = new List< WorldObject >();
				for( int i = 0; i < potentialTargets.Count; ++i )
				{
					if( !potentialTargets[ i ].IsAttackable() )
					{
						continue;
					}
					WorldObject thisTarget = potentialTargets[ i ];

					bool isEnemy = attacker.IsEnemyToward( thisTarget );
					if( ( isEnemy && !affectsEnemies ) || ( !isEnemy && !affectsAllies ) )
					{
						continue;
					}
					// Check that there's a basic hit before we do our cone tests
					var potentialPoint = thisTarget.GetClosestPointOnObject( hitLocation );
					// Inclusive test against the squared radius, measured to the object's closest
					// point rather than its center.
					if( ( potentialPoint - hitLocation ).sqrMagnitude <= Math.Pow( AreaDamageRadius, 2.0f ) )
					{
						Pawn potentialPawnTarget = thisTarget as Pawn;
						if( potentialPawnTarget != null && ( potentialPawnTarget.OccupyingObject != null || potentialPawnTarget.IsSafeFromAttack() ) )
						{
							continue;
						}
						if( potentialPawnTarget != null && potentialPawnTarget.IsLargeZombie && SmallTargetsOnly )
						{
							continue;
						}
						// The cone applies only when the hit has a direction and the angle is
						// below 360. An angle of 90 allows objects within 45 degrees of
						// hitDirection; objects whose centers lie within 1 unit of hitLocation
						// pass regardless.
						if( hitDirection.sqrMagnitude > 0f && AreaDamageAngle < 360f )
						{
							var hitAngle = Vec2.Angle( hitDirection, thisTarget.Position - hitLocation );
							var isInAttackArea = hitAngle <= ( AreaDamageAngle / 2f );
							if( !isInAttackArea )
							{
								if( !( ( thisTarget.Position - hitLocation ).sqrMagnitude < 1f ) )
								{
									continue;
								}
							}
						}
						determinedTargets.Add( thisTarget );
					}
				}
				potentialTargets = determinedTargets;

				// Counts every object processed, including the main target and any that took zero
				// damage.
				int numTargetsPerShot = 0;
				for( int i = 0; i < potentialTargets.Count; ++i )
				{
					Pawn potentialPawnTarget = potentialTargets[i] as Pawn;
					if( potentialPawnTarget != null && ( potentialPawnTarget.OccupyingObject != null || potentialPawnTarget.IsSafeFromAttack() ) )
					{
						continue;
					}
					if( potentialPawnTarget != null && potentialPawnTarget.IsLargeZombie && SmallTargetsOnly )
					{
						continue;
					}
					if( hitDirection.sqrMagnitude > 0f && AreaDamageAngle < 360f )
					{
						var hitAngle = Vec2.Angle( hitDirection, potentialTargets[ i ].Position - hitLocation );
						var isInAttackArea = hitAngle <= ( AreaDamageAngle / 2f );
						if( !isInAttackArea )
						{
							if( !( ( potentialTargets[ i ].Position - hitLocation ).sqrMagnitude < 1f ) )
							{
								continue;
							}
						}
					}
					if( DazeTime > 0.0f )
					{
						ApplyDaze( attacker, potentialTargets[ i ] );
					}
					if( SpeedSlowTime > 0.0f )
					{
						ApplySlowSpeed( attacker, potentialTargets[ i ] );
					}
					if( PoisonDuration > 0 && potentialPawnTarget != null && PoisonCumulationMax <= 0 )
					{
						potentialPawnTarget.ApplyAcid( PoisonDuration, PoisonInterval, PoisonDamagePerInterval, attacker );
					}
					else if( PoisonDuration > 0 && potentialPawnTarget != null && PoisonCumulationMax > 0 )
					{
						potentialPawnTarget.ApplyPoison( PoisonDuration, PoisonInterval, PoisonDamagePerInterval, PoisonCumulationMax, attacker );
					}
					if( BurningDuration > 0 && potentialPawnTarget != null )
					{
						potentialPawnTarget.ApplyBurning(BurningDuration, BurningDamagePerSecond, attacker);
					}
					if( BleedingDuration > 0 && potentialPawnTarget != null)
					{
						potentialPawnTarget.ApplyBleeding(BleedingDuration, BleedingDamagePerSecond, attacker);
					}

					float damageToDeal;
					if( !SpreadSecondaryDamage )
					{
						// Without spreading, each object takes its own falloff damage based on the
						// distance from its center to the hit.
						damageToDeal = CalculateDamage( potentialTargets[ i ], ( potentialTargets[ i ].Position - hitLocation ).magnitude );
						damageToDeal *= attacker.GetAttackDamageMultiplier();
					}
					else
					{
						// Find the main target and determine remaining damage
						if( potentialTargets[ i ] == target )
						{
							damageToDeal = CalculateDamage( potentialTargets[ i ], ( potentialTargets[ i ].Position - hitLocation ).magnitude );
							// The spread pool is Damage minus the main target's damage before the
							// attacker multiplier. With Damage 100 and a main-target result of 60,
							// 40 remains.
							remainingDamage = Damage - damageToDeal;
							damageToDeal *= attacker.GetAttackDamageMultiplier();
							dealtDamage = true;
						}
						else
						{
							if( !dealtDamage )
							{
								logger.LogWarning( "Could not calculate spread damage has target damage isn't known" );
								continue;
							}
							// The pool is split among all other filtered objects, capped by
							// MaxTargetsPerShot when it is nonzero. With 5 others and a cap of 3,
							// each gets 40 / 3 ≈ 13.3 before falloff and modifiers.
							var numTargets = potentialTargets.Count - 1;
							if( MaxTargetsPerShot != 0 )
							{
								numTargets = Math.Min( MaxTargetsPerShot, numTargets );
							}
							var damage = remainingDamage / numTargets;
							damageToDeal = CalculateDamage( potentialTargets[i], ( potentialTargets[i].Position - hitLocation ).magnitude, true, damage );
							damageToDeal *= attacker.GetAttackDamageMultiplier();
						}
					}
					var forceDir = ( potentialTargets[ i ].Position - hitLocation ).normalized;
					// When an object's center sits exactly on hitLocation, the push points away
					// from the attacker instead of using a zero vector.
					if( potentialTargets[i].Position.x == hitLocation.x )
					{
						if( potentialTargets[i].Position.y == hitLocation.y )
						{
							forceDir = ( potentialTargets[i].Position - attacker.Position ).normalized;
						}
					}
					damageToDeal *= potentialTargets[i].GetDamageResistance();
					ApplyDamageAndForce( attacker, potentialTargets[i], damageToDeal, forceDir, (potentialTargets[i].Position - hitLocation).magnitude );

					if( damageToDeal > 0.0f )
					{
						// The plain ShowDamage overload is used when the weapon has no extra
						// target effects.
						if( effectsOnTarget == Effects.None )
						{
							gameEventHandler.ShowDamage( potentialPawnTarget );
						}
						else
						{
							gameEventHandler.ShowDamage( potentialPawnTarget, effectsOnTarget );
						}
						if( potentialPawnTarget != null && !potentialPawnTarget.PawnController.Attackers.Contains( attacker ) )
						{
							potentialPawnTarget.PawnController.Attackers.Add( attacker );
						}
					}

					// A cap of 0 leaves the count unused, so the loop runs over every filtered
					// object.
					if( MaxTargetsPerShot != 0 )
					{
						numTargetsPerShot++;
						if( numTargetsPerShot >= MaxTargetsPerShot )
						{
							break;
						}
					}
				}
			}
		}

		void ShowAttackArea( Vec2 hitLocation )
		{
			gameEventHandler.ShowAttackArea( this, hitLocation );
		}

		/// <summary>
		/// Adds a percentage of baseDamage: a base of 50 and a value of 20 add 10 each call. The
		/// ally/enemy flags are not recomputed.
		/// </summary>
		public void SetBonusDamageInCombat( float value )
		{
			Damage += ( value * baseDamage ) / 100f;
		}

		/// <summary>
		/// Replaces Damage outright; baseDamage, which bonuses are measured from, is unchanged.
		/// </summary>
		public void DamageUpgrade( float newDamageValue )
		{
			Damage = newDamageValue;
		}

		/// <summary>
		/// Changes range checks and instant-hit clamping, but not the melee/ranged modifiers chosen
		/// in the constructor.
		/// </summary>
		public void ApplyMaxRangeModificationInCombat( float value )
		{
			MaxRange += value;
		}

		public void ApplyMaxTargetsModificationInCombat( float value )
		{
			MaxTargetsPerShot += DataUtil.CastFloatToInt( value );
		}

		public void ApplySpeedSlowModificationInCombat( float value )
		{
			//Speed slow modificator is in percentage
			SpeedSlowPercentage += value;
		}

		/// <summary>
		/// Raising a radius from 0 switches OnHit to splash resolution and changes the InRange
		/// fallback used when the range is 0.
		/// </summary>
		public void ApplySplashAreaModificationInCombat( float value )
		{
			AreaDamageRadius += value;
		}

		/// <summary>
		/// Replaces the projectile and impact prefabs; PersistentEffectPrefab keeps its constructor
		/// value.
		/// </summary>
		public void SetEffectPrefab( AssetLink projectilePrefab, AssetLink impactPrefab )
		{
			ProjectilePrefab = projectilePrefab;
			ImpactEffectPrefab = impactPrefab;
		}
	}
}
