/*
 * Turns combat simulation events into what the player sees and hears in Unity: animations,
 * particle effects, sounds, popups, tutorial triggers and a little PvP bookkeeping. Each handler
 * fetches its services from MainContext when it runs. It finds the Unity PhysicalObject for a
 * WorldObject through SimulationManager. It wraps its work in a try/catch that logs the message
 * and stack trace, so presentation errors are not passed back to the caller. The only per-instance
 * state is spawnedVfx: OnFlareLaunched fills it and OnCombatProcessableDestroyed empties it.
 * Prefab effects are created inside AssetLoader callbacks. Catapult volleys and Great Z growth run
 * as coroutines on TaskManager.
 */
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Tutorial;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.Unity
{
	public class UnityCombatEventHandler : ICombatEventHandler, ISingleton
	{
		private const string AnimationDieName = "Die";

		private const string SpawnAnimationTrigger = "Spawn";

		private const string UnlockedAnimationTrigger = "Unlocked";

		private const string InvadedAnimationTrigger = "Invaded";

		private const string AbandedAnimationTrigger = "Abandoned";

		private const float RewardDisplaySeconds = 5f;

		private const string RewardDisplayFormat = "+ {0}";

		private const float RewardTextHeight = 2f;

		private const float DisabledEffectHeight = 4f;

		private const float ArtEfxExtensionInSeconds = 2f;

		private const int TutorialMaxZombiePassengerCount = 5;

		/// <summary>
		/// Colour that SetRaging hands to the pawn's flashing effect while it is raging.
		/// </summary>
		private Color rageColor = Color.red;

		/// <summary>
		/// Flare effects still alive, one per CombatProcessable. OnFlareLaunched adds an entry, and
		/// OnCombatProcessableDestroyed sets the effect's end time and removes the entry.
		/// Dictionary.Add throws on a key that is already present; that exception ends up in
		/// OnFlareLaunched's catch and is logged there.
		/// </summary>
		private Dictionary<CombatProcessable, EffectHandler> spawnedVfx = new Dictionary<CombatProcessable, EffectHandler>();

		/// <summary>
		/// Every service property below resolves through this context on each access and caches
		/// nothing, so each handler call sees whatever instance the context holds at that moment.
		/// </summary>
		private static Context context
		{
			get
			{
				return MainContext.Instance;
			}
		}

		/// <summary>
		/// Used by every catch block in this class to log an exception's message followed by its
		/// stack trace.
		/// </summary>
		private ILoggerHandler logger
		{
			get
			{
				return context.GetInstance<ILoggerHandler>(true);
			}
		}

		private WorldEngine worldEngine
		{
			get
			{
				return context.GetInstance<WorldEngine>(true);
			}
		}

		private AssetLoader assetLoader
		{
			get
			{
				return context.GetInstance<AssetLoader>(true);
			}
		}

		private SimulationManager simManager
		{
			get
			{
				return context.GetInstance<SimulationManager>(true);
			}
		}

		private CombatPrefabModel combatPrefabModel
		{
			get
			{
				return context.GetInstance<CombatPrefabModel>(true);
			}
		}

		private AchievementManager achievementManager
		{
			get
			{
				return context.GetInstance<AchievementManager>(true);
			}
		}

		private AudioManager audioManager
		{
			get
			{
				return context.GetInstance<AudioManager>(true);
			}
		}

		private CombatModel combatModel
		{
			get
			{
				return context.GetInstance<CombatModel>(true);
			}
		}

		private IStaticDataModel staticData
		{
			get
			{
				return context.GetInstance<IStaticDataModel>(true);
			}
		}

		private TaskManager taskManager
		{
			get
			{
				return context.GetInstance<TaskManager>(true);
			}
		}

		private TutorialManager tutorialManager
		{
			get
			{
				return context.GetInstance<TutorialManager>(true);
			}
		}

		private CombatUIManager combatUIManager
		{
			get
			{
				return context.GetInstance<CombatUIManager>(true);
			}
		}

		/// <summary>
		/// Plays the attacker's attack animation and attack effect, and when a weapon name is
		/// given, that weapon's attempt-to-fire sound keyed by the attacker's Id. An attacker with
		/// no physical object returns at once, so no sound plays either. The target only decides
		/// whether the animation is set for a structure target; with no target the animation keeps
		/// its previous target type. The sound is looked up after the visuals, so a failed weapon
		/// lookup is logged after the animation has already started.
		/// </summary>
		public void ShowAttack(WorldObject attacker, WorldObject target = null, float reloadTime = 0f, string weaponName = null)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(attacker);
				if (physicalObjectForWorldObject == null)
				{
					return;
				}
				if (target != null)
				{
					physicalObjectForWorldObject.SetAttackAnimTargetType(target.IsStructure());
				}
				physicalObjectForWorldObject.PlayAttackAnimation(reloadTime);
				physicalObjectForWorldObject.ShowAttackEffect();
				if (weaponName != null)
				{
					WeaponData weaponData = staticData.GetFirstDataComponent<WeaponData>(weaponName, errorOnFail: true);
					audioManager.Play(CustomAudioSource.Type.Effect, weaponData.AttemptFireSound, attacker.Id);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Runs the plain overload with only the attacker: no target type, zero reload time, no
		/// sound. It then looks up the physical object again and plays the given effect on it. The
		/// early return inside the first overload does not stop this second lookup; any exception
		/// it raises is caught here.
		/// </summary>
		public void ShowAttack(WorldObject attacker, Effects effect)
		{
			try
			{
				ShowAttack(attacker);
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(attacker);
				physicalObjectForWorldObject.PlayEffect(effect, false, false, false, false);
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Spawns the weapon's impact prefab at the attack origin. The prefab is destroyed after
		/// the main duration of the first ParticleSystem found in its children, and particles still
		/// alive then disappear with it.
		/// </summary>
		public void ShowAttackArea(Weapon weapon, Vec2 origin)
		{
			try
			{
				UnityEngine.Vector3 effectOrigin = origin.Vector3();
				// Weapons without an impact prefab show nothing here.
				if (weapon.ImpactEffectPrefab == null)
				{
					return;
				}
				// A positive finishing height replaces the vertical coordinate. For example, 3
				// puts the effect at y = 3, while 0 or less keeps the y that Vec2.Vector3
				// produced.
				if (weapon.ProjectileFinishingHeight > 0f)
				{
					effectOrigin.y = weapon.ProjectileFinishingHeight;
				}
				AssetLink impactEffectPrefab = weapon.ImpactEffectPrefab;
				// effectOrigin is captured by the callback, so the height change above is already
				// applied when the asset arrives, whether that is now or later.
				assetLoader.Load(impactEffectPrefab, delegate(UnityEngine.Object loadedAsset)
				{
					if (loadedAsset != null)
					{
						GameObject original = (GameObject)loadedAsset;
						GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(loadedAsset, effectOrigin, original.transform.localRotation);
						UnityEngine.Object.Destroy(gameObject, gameObject.GetComponentInChildren<ParticleSystem>().main.duration);
					}
				});
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Visual feedback for a hit. Pawns get the damage effect, plus burning or poisoning
		/// effects that start only if the matching status is present and the effect is not already
		/// playing. Acid and poison both map to the poisoning effect. Resource buildings show a
		/// plunder effect for each currency they still hold.
		/// </summary>
		public void ShowDamage(WorldObject damagedObject)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(damagedObject);
				if (!(physicalObjectForWorldObject == null))
				{
					if (damagedObject is Pawn pawn)
					{
						physicalObjectForWorldObject.PlayEffect(Effects.DamageEffect, true, false, false, false);
						// The IsEffectPlaying check keeps repeated hits from restarting a status
						// effect that is already running.
						if (!physicalObjectForWorldObject.IsEffectPlaying(Effects.BurningEffect) && pawn.GetBurning() != null)
						{
							physicalObjectForWorldObject.PlayEffect(Effects.BurningEffect, false, false, true, false);
						}
						if (!physicalObjectForWorldObject.IsEffectPlaying(Effects.PoisoningEffect) && (pawn.GetAcid() != null || pawn.GetPoisoned() != null))
						{
							physicalObjectForWorldObject.PlayEffect(Effects.PoisoningEffect, false, false, true, false);
						}
					}
					if (damagedObject.IsStructure())
					{
						Structure structure = (Structure)damagedObject;
						if (structure.HasAnyTag(StructureTag.ResourceGeneration, StructureTag.ResourceStorage))
						{
							// Scans every resource entry. For example, holdings of [Gas 0, Supply
							// 10] set only hasSupply, so only PlunderSupply plays.
							bool hasGas = false;
							bool hasSupply = false;
							for (int i = 0; i < structure.ContainedResources.Count; i++)
							{
								if (structure.ContainedResources[i].Currency == Currency.Gas && structure.ContainedResources[i].Amount > 0)
								{
									hasGas = true;
								}
								if (structure.ContainedResources[i].Currency == Currency.Supply && structure.ContainedResources[i].Amount > 0)
								{
									hasSupply = true;
								}
							}
							if (hasGas)
							{
								physicalObjectForWorldObject.PlayEffect(Effects.PlunderGas, false, false, true, false);
							}
							if (hasSupply)
							{
								physicalObjectForWorldObject.PlayEffect(Effects.PlunderSupply, false, false, true, false);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Same two-step pattern as the attack overload: the full damage feedback first, then the
		/// extra effect on a fresh physical object lookup.
		/// </summary>
		public void ShowDamage(WorldObject to, Effects effect)
		{
			try
			{
				ShowDamage(to);
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(to);
				physicalObjectForWorldObject.PlayEffect(effect, false, false, false, false);
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Starts the targeting marker only when it is not already playing, so repeated targeting
		/// does not restart it. This method does not check for a missing physical object; that case
		/// ends in the catch.
		/// </summary>
		public void ShowTargetingEffect(WorldObject target)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(target);
				if (!physicalObjectForWorldObject.IsEffectPlaying(Effects.Targeting))
				{
					physicalObjectForWorldObject.PlayEffect(Effects.Targeting, true, false, false, false);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Builders reuse the attack animation. The tree flag is inverted into the structure flag,
		/// so chopping a tree calls SetAttackAnimTargetType(false) and working on a building calls
		/// it with true. Reload time is left at its default.
		/// </summary>
		public void ShowBuilderAnimation(Pawn builder, bool targetIsTree)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(builder);
				if (!(physicalObjectForWorldObject == null))
				{
					physicalObjectForWorldObject.SetAttackAnimTargetType(!targetIsTree);
					physicalObjectForWorldObject.PlayAttackAnimation();
					physicalObjectForWorldObject.ShowAttackEffect();
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Plays the weapon's fire sound keyed by weapon name, then creates the projectile's
		/// physical object. ShowCatapultFireWhenReady polls for that object. Because the sound
		/// lookup runs first, a failed lookup also skips CreateAndTrackProjectile.
		/// </summary>
		public void OnProjectileFired(Projectile projectile, string weaponName)
		{
			try
			{
				WeaponData weaponData = staticData.GetFirstDataComponent<WeaponData>(weaponName, errorOnFail: true);
				audioManager.Play(CustomAudioSource.Type.Effect, weaponData.FireSound, weaponName);
				simManager.CreateAndTrackProjectile(projectile);
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Spawns the flare prefab raised by height along world up and records it in spawnedVfx.
		/// With no flare prefab nothing is recorded, and the later destroy event finds no entry.
		/// </summary>
		public void OnFlareLaunched(Flare flare, float height)
		{
			try
			{
				if (combatPrefabModel.FlarePrefab != null)
				{
					EffectHandler value = EffectHandler.CreateNewEffect(Effects.CombatProcessableEffect, combatPrefabModel.FlarePrefab, flare.Position.Vector3() + height * UnityEngine.Vector3.up, combatPrefabModel.FlarePrefab.transform.localRotation);
					spawnedVfx.Add(flare, value);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Picks the impact sound by target: no target plays the generic impact sound, a pawn plays
		/// the pawn sound and may add the weapon's impact prefab, and any other object plays the
		/// building sound.
		/// </summary>
		public void OnWeaponImpact(string weaponName, WorldObject target = null)
		{
			try
			{
				WeaponData weaponData = staticData.GetFirstDataComponent<WeaponData>(weaponName, errorOnFail: true);
				if (target != null)
				{
					if (target.IsPawn())
					{
						audioManager.Play(CustomAudioSource.Type.Effect, weaponData.ImpactPawnSound, weaponName);
						// A pawn hit with no impact prefab stops after its sound.
						if (!(weaponData.ImpactEffectPrefab != null))
						{
							return;
						}
						{
							assetLoader.Load(weaponData.ImpactEffectPrefab, delegate(UnityEngine.Object loadedAsset)
							{
								if (loadedAsset != null)
								{
									GameObject original = (GameObject)loadedAsset;
									// target.Position is read inside the callback, so the effect
									// appears where the pawn is when the asset finishes loading.
									GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(loadedAsset, target.Position.Vector3(), original.transform.localRotation);
									UnityEngine.Object.Destroy(gameObject, gameObject.GetComponentInChildren<ParticleSystem>().main.duration);
								}
							});
							// This return keeps pawn hits from falling through to the building
							// sound below.
							return;
						}
					}
					// Reached only for non-pawn targets, which are treated as buildings.
					audioManager.Play(CustomAudioSource.Type.Effect, weaponData.ImpactBuildingSound, weaponName);
				}
				else
				{
					audioManager.Play(CustomAudioSource.Type.Effect, weaponData.ImpactSound, weaponName);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Hands the flare effect its end time from the processable's destroy time, then forgets
		/// it. Processables that never registered an effect are ignored.
		/// </summary>
		public void OnCombatProcessableDestroyed(CombatProcessable combatProcessable)
		{
			try
			{
				if (spawnedVfx.ContainsKey(combatProcessable))
				{
					EffectHandler effectHandler = spawnedVfx[combatProcessable];
					effectHandler.SetUpdateEffect(Effects.CombatProcessableEffect, combatProcessable.GetDestroyTime());
					spawnedVfx.Remove(combatProcessable);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Only matters in live PvP, not a replay, when defender data exists. Destroyed buildings
		/// are logged by name. Each attacking pawn that dies with no passengers is recorded in the
		/// enemy site recovery data at the centre of its nav grid square.
		/// </summary>
		public void OnWorldObjectRemoved(WorldObject removedWorldObject)
		{
			try
			{
				Structure structure = removedWorldObject as Structure;
				if (!combatModel.IsReplay && combatModel.IsPvp() && combatModel.DefenderData != null)
				{
					// structure is null for anything that is not a Structure, so this branch
					// covers buildings only.
					if (structure != null && structure.IsBuilding())
					{
						simManager.SetLoggingDestroyedBuilding(structure.Name);
					}
					if (removedWorldObject is Pawn pawn && pawn.Team == WorldObject.GameTeam.Attack && pawn.Passengers.Count == 0)
					{
						int gridCoordsX = 0;
						int gridCoordsY = 0;
						// Snaps the death position to the centre of its grid square, so nearby
						// deaths compare equal below.
						worldEngine.World.NavGrid.GetGridCoords(pawn.Position, out gridCoordsX, out gridCoordsY);
						Vec2 gridSquarePostion = worldEngine.World.NavGrid.GetGridSquarePostion(gridCoordsX, gridCoordsY);
						// Adds at most one recovery entry per grid square. For example, two
						// zombies dying in the same square give one entry, because the second
						// FindIndex returns the first entry's index instead of -1.
						if (worldEngine.EnemySiteRecoveryData.ZombieData.FindIndex((SiteRecoveryZombie item) => item.DeathGridSquareCoordinates.ToVec2().IsPracticallyEqual(gridSquarePostion)) == -1)
						{
							SiteRecoveryZombie recoveryZombie = new SiteRecoveryZombie(gridSquarePostion);
							worldEngine.EnemySiteRecoveryData.ZombieData.Add(recoveryZombie);
						}
					}
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Starts the building's attraction visual for the time it has left to attract, if the
		/// visual object has that component. The looping attract sound starts keyed by the
		/// building's Id, even when the building has no physical object. OnBuildingEndAttracting
		/// stops the same sound by the same Id.
		/// </summary>
		public void OnBuildingStartAttracting(WorldObject building)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(building);
				if (physicalObjectForWorldObject != null)
				{
					AttrackingZombieEffect componentInChildren = physicalObjectForWorldObject.GetComponentInChildren<AttrackingZombieEffect>();
					// The cast to Structure only runs when a physical object exists; a
					// non-Structure argument throws here and is logged.
					Structure structure = (Structure)building;
					if (componentInChildren != null)
					{
						componentInChildren.PlayAttrackingEffect(structure.TimeLeftToAttract);
					}
				}
				audioManager.Play(CustomAudioSource.Type.Effect, AudioDataType.Attract_Zombie, building.Id, bLoop: true);
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Reverses OnBuildingStartAttracting: stops the visual if present and always stops the
		/// looping sound for this building's Id.
		/// </summary>
		public void OnBuildingEndAttracting(WorldObject building)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(building);
				if (physicalObjectForWorldObject != null)
				{
					AttrackingZombieEffect componentInChildren = physicalObjectForWorldObject.GetComponentInChildren<AttrackingZombieEffect>();
					if (componentInChildren != null)
					{
						componentInChildren.StopAttrackingEffect();
					}
				}
				audioManager.Stop(AudioDataType.Attract_Zombie, building.Id);
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Shows collected power as popup text that flies to the power counter in the combat UI.
		/// Amounts of zero or less show nothing.
		/// </summary>
		public void OnPowerWon(Vec2 position, float amountOfPower)
		{
			try
			{
				if (amountOfPower <= 0f)
				{
					return;
				}
				GameObject gameObject = UnityEngine.Object.Instantiate(combatPrefabModel.CollectingPowerPrefab);
				gameObject.transform.position = position.Vector3();
				gameObject.layer = LayerMask.NameToLayer("FrontHighlightLayer");
				PopupTextUI popupText = gameObject.GetComponent<PopupTextUI>();
				// The amount is truncated to an int and shown with the "n0" format. For example,
				// 1234.9 shows as "1,234" with a culture-dependent separator, and 0.5 passes the
				// check above but shows "0".
				popupText.Initialize(((int)amountOfPower).ToString("n0"), destroyAfterFinish: true);
				CollectingEffectManager collectingEffect = gameObject.GetComponent<CollectingEffectManager>();
				collectingEffect.SetUICamera(combatUIManager.UICamera);
				// The counter refreshes only when the flying effect reaches the power display,
				// while ability availability below refreshes right away.
				collectingEffect.StartEffect(combatUIManager.PowerDisplayText.transform, delegate
				{
					combatUIManager.OnPowerAmountChange();
				});
				combatUIManager.OnAbilityAvailabilityChanged();
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		public void OnAssignedPeopleDead(Structure structure, Pawn occupant)
		{
		}

		/// <summary>
		/// Not wrapped in try/catch. TryToPlayAnimation logs its own errors, but an exception from
		/// CreateNewEffect reaches the caller.
		/// </summary>
		public void OnStartReleasingZombies(WorldObject truck, Vec2 releasePosition)
		{
			TryToPlayAnimation(truck, "OpenDoors");
			EffectHandler.CreateNewEffect(Effects.ZombieLanding, releasePosition.Vector3(), Quaternion.identity);
		}

		/// <summary>
		/// Plays a trigger on the object's physical object, and skips objects that have none
		/// without logging.
		/// </summary>
		private void TryToPlayAnimation(WorldObject worldObject, string animationTrigger)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(worldObject);
				if (physicalObjectForWorldObject != null)
				{
					physicalObjectForWorldObject.PlayAnimation(animationTrigger);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Moves a picked-up zombie's visual onto the war truck's catapult and plays the capture
		/// sound keyed by the truck's Id. During the tutorial, the passenger cap is forced to 5
		/// until the seventh tutorial step is done or skipped. WarTruckFull fires on each pickup
		/// where the passenger count equals the cap exactly.
		/// </summary>
		public void OnZombiePickedUp(Pawn zombie)
		{
			try
			{
				WarTruck warTruck = worldEngine.World.GetWarTruck();
				if (tutorialManager.IsTutorialActive())
				{
					if (!tutorialManager.HasTutorialFlagOrSkipped("Seventh_TUTORIAL_DONE"))
					{
						warTruck.SetZombiePassengerMax(5);
					}
					if (warTruck.PassengerZombies.Count == warTruck.MaxPassengerZombies)
					{
						tutorialManager.OnTrigger(TutorialManager.TutorialTrigger.WarTruckFull);
					}
				}
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(warTruck);
				WarTruckCatapult warTruckCatapult = physicalObjectForWorldObject.VisualObject.GetComponent<WarTruckCatapult>();
				// A truck visual without the catapult component logs a warning and returns before
				// the zombie's effects are stopped or the sound plays.
				if (warTruckCatapult == null)
				{
					logger.LogWarning("War truck net not found");
					return;
				}
				PhysicalObject zombiePhysicalObject = simManager.GetPhysicalObjectForWorldObject(zombie);
				// Stops the zombie's effects before its visual object is handed to the catapult.
				zombiePhysicalObject.StopAllEffect();
				warTruckCatapult.PutZombieOnCatapult(zombiePhysicalObject.VisualObject);
				audioManager.Play(CustomAudioSource.Type.Effect, AudioDataType.Capture_Zombie, warTruck.Id);
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		public void OnAttemptToFire(Vec2 target, Weapon weapon)
		{
			try
			{
				WarTruck warTruck = worldEngine.World.GetWarTruck();
				if (warTruck == null)
				{
					logger.LogError("War truck not found.");
				}
				// The truck only turns toward the target when the weapon has no
				// ProjectileFiredCallback.
				if (weapon.ProjectileFiredCallback == null)
				{
					PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(warTruck);
					physicalObjectForWorldObject.SetLookAtPoint(target.Vector3());
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// The visuals are deferred to a coroutine that waits for the projectile's physical object
		/// before acting.
		/// </summary>
		public void OnCatapultFired(Weapon catapult, List<Pawn> zombies, Projectile projectile)
		{
			try
			{
				taskManager.StartCoroutine(ShowCatapultFireWhenReady(catapult, zombies, projectile));
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Yields before each check, so it waits at least one frame even if the projectile object
		/// already exists. attemptsLeft-- &gt; 0 passes for the values 100 down to 1, giving at
		/// most 100 frames. If the object never appears, the coroutine ends with no catapult
		/// visuals.
		/// </summary>
		private IEnumerator ShowCatapultFireWhenReady(Weapon catapult, List<Pawn> zombies, Projectile projectile)
		{
			int attemptsLeft = 100;
			while (attemptsLeft-- > 0)
			{
				yield return null;
				if (simManager.GetPhysicalObjectForProjectile(projectile) != null)
				{
					OnCatapultProjectileReady(catapult, zombies, projectile);
					break;
				}
			}
		}

		/// <summary>
		/// Builds the visible volley: clones each zombie's visual onto the projectile, initializes
		/// the projectile with the zombie count, fires the truck's catapult at the destination and
		/// logs the count in live PvP.
		/// </summary>
		private void OnCatapultProjectileReady(Weapon catapult, List<Pawn> zombies, Projectile projectile)
		{
			try
			{
				GameObject physicalProjectile = simManager.GetPhysicalObjectForProjectile(projectile);
				if (physicalProjectile == null)
				{
					logger.Log("physicalProjectile null");
				}
				// An unseeded System.Random, so the scatter below differs between runs, replays
				// included.
				System.Random random = new System.Random();
				for (int i = 0; i < zombies.Count; i++)
				{
					PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(zombies[i]);
					if (physicalObjectForWorldObject == null)
					{
						logger.Log("physObj null");
					}
					GameObject gameObject = UnityEngine.Object.Instantiate(physicalObjectForWorldObject.VisualObject);
					gameObject.SetActive(value: true);
					// Each axis offset is (NextDouble − 0.5) × 2 × 0.25, which lies in [−0.25,
					// 0.25). For example, NextDouble 0.9 gives 0.4 × 0.5 = 0.2.
					UnityEngine.Vector3 jitter = new UnityEngine.Vector3(((float)random.NextDouble() - 0.5f) * 2f * 0.25f, ((float)random.NextDouble() - 0.5f) * 2f * 0.25f, ((float)random.NextDouble() - 0.5f) * 2f * 0.25f);
					// Random direction with each component in [−1, 1); FromToRotation turns the
					// clone's forward axis toward it, so each clone tumbles differently.
					UnityEngine.Vector3 direction = new UnityEngine.Vector3(((float)random.NextDouble() - 0.5f) * 2f, ((float)random.NextDouble() - 0.5f) * 2f, ((float)random.NextDouble() - 0.5f) * 2f);
					gameObject.transform.position = physicalProjectile.transform.position + jitter;
					gameObject.transform.localRotation = Quaternion.FromToRotation(UnityEngine.Vector3.forward, direction);
					// Parenting to the projectile makes the clones follow its transform in flight.
					gameObject.transform.SetParent(physicalProjectile.transform);
				}
				WarTruck warTruck = worldEngine.World.GetWarTruck();
				if (warTruck == null)
				{
					logger.Log("warTruck null");
				}
				PhysicalObject warTruckPhysicalObject = simManager.GetPhysicalObjectForWorldObject(warTruck);
				if (warTruckPhysicalObject == null)
				{
					logger.Log("warTruckPhysObj null");
				}
				WarTruckCatapult warTruckCatapult = warTruckPhysicalObject.VisualObject.gameObject.GetComponent<WarTruckCatapult>();
				if (warTruckCatapult == null)
				{
					logger.LogWarning("War truck catapult not found");
					return;
				}
				WarTruckCatapultProjectile catapultProjectile = physicalProjectile.GetComponent<WarTruckCatapultProjectile>();
				// The projectile component is optional; without it only the catapult fire
				// animation runs.
				if (catapultProjectile != null)
				{
					catapultProjectile.Initialize(zombies.Count);
				}
				warTruckCatapult.FireCatapult(projectile.Destination.Vector3());
				if (!combatModel.IsReplay && combatModel.IsPvp())
				{
					simManager.SetLoggingThrowingZombiesCount(zombies.Count);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		public void OnStartRush(string cargoTruckId)
		{
			try
			{
				audioManager.Play(CustomAudioSource.Type.Effect, AudioDataType.Rush_CargoTruck, cargoTruckId);
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Stops the looping rush sound for this truck, then plays its stop sound on the same Id.
		/// </summary>
		public void OnEndRush(string cargoTruckId)
		{
			try
			{
				audioManager.Stop(AudioDataType.Rush_CargoTruck, cargoTruckId);
				audioManager.Play(CustomAudioSource.Type.Effect, AudioDataType.Stop_CargoTruck, cargoTruckId);
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Ignores a new stun while the physical object's current stun time is above zero.
		/// Otherwise it restarts the hit sound, plays the "Die" trigger as the stun pose, sets the
		/// stun time and starts StopDazeEffect on the physical object.
		/// </summary>
		public void OnPawnStunned(Pawn pawn, float timeStunned)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(pawn);
				if (!(physicalObjectForWorldObject.StunTime > 0f))
				{
					// Stopping first cuts any hit sound already playing for this pawn before the
					// new one starts.
					audioManager.Stop(AudioDataType.Hit_Wartruck, pawn.Id);
					audioManager.Play(CustomAudioSource.Type.Effect, AudioDataType.Hit_Wartruck, pawn.Id);
					physicalObjectForWorldObject.PlayAnimation("Die");
					physicalObjectForWorldObject.SetStun(timeStunned);
					physicalObjectForWorldObject.StartCoroutine(physicalObjectForWorldObject.StopDazeEffect());
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Draws the shared area effect sized by radius. durationSeconds is not passed on, so the
		/// prefab's own duration applies.
		/// </summary>
		public void OnBloodBombDetonated(Vec2 impactPosition, float areaOfEffectRadius, float durationSeconds)
		{
			try
			{
				if (combatPrefabModel.AreaEffectPrefab != null)
				{
					ShowAreaEffect(areaOfEffectRadius, impactPosition.Vector3());
				}
				else
				{
					logger.LogWarning("No effect found to use for blood bomb");
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Shows the weapon's persistent effect on the disabled building for durationSeconds, with
		/// the prefab's own rotation and no scaling. A weapon with no persistent effect returns
		/// without logging.
		/// </summary>
		public void OnBuildingDisabled(Structure structure, float durationSeconds, Weapon weapon)
		{
			try
			{
				if (!(weapon.PersistentEffectPrefab != null))
				{
					return;
				}
				{
					assetLoader.Load(weapon.PersistentEffectPrefab, delegate(UnityEngine.Object loadedAsset)
					{
						if (loadedAsset != null)
						{
							GameObject effectPrefab = (GameObject)loadedAsset;
							ShowEffect(effectPrefab, structure.Position.Vector3(), effectPrefab.transform.localRotation, durationSeconds);
						}
						else
						{
							logger.LogWarning("No effect found to use for disabled buildings");
						}
					});
					return;
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Like OnBuildingDisabled, but at the impact point with identity rotation, and scaled by
		/// the blast radius through ShowEffect.
		/// </summary>
		public void OnChemicalBombDetonated(Vec2 impactPosition, float areaOfEffectRadius, float durationSeconds, Weapon weapon)
		{
			try
			{
				if (!(weapon.PersistentEffectPrefab != null))
				{
					logger.LogWarning("No effect found to use for chemical bomb");
					return;
				}
				{
					assetLoader.Load(weapon.PersistentEffectPrefab, delegate(UnityEngine.Object loadedAsset)
					{
						if (loadedAsset != null)
						{
							GameObject effectPrefab = (GameObject)loadedAsset;
							ShowEffect(effectPrefab, impactPosition.Vector3(), Quaternion.identity, durationSeconds, areaOfEffectRadius);
						}
						else
						{
							logger.LogWarning("No effect found to use for chemical bomb");
						}
					});
					return;
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Same area effect as the blood bomb, using the prefab's own duration.
		/// </summary>
		public void OnRocketDetonated(Vec2 impactPosition, float areaOfEffectRadius)
		{
			try
			{
				if (combatPrefabModel.AreaEffectPrefab != null)
				{
					ShowAreaEffect(areaOfEffectRadius, impactPosition.Vector3());
				}
				else
				{
					logger.LogWarning("No effect found to use for chemical bomb");
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		public void OnGreatZEat(Pawn greatZPawn, Pawn eatenPawn, int oldLevel)
		{
			try
			{
				taskManager.StartCoroutine(EatZombieAndGrow(greatZPawn, eatenPawn, oldLevel));
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Plays the Great Z attack animation, waits EatTime seconds, then multiplies its visual
		/// scale by SizeMultiplier[oldLevel]. Scaling compounds across eats. For example, scale 1
		/// with multipliers [1.2, 1.5] becomes 1.2 after an eat at level 0 and 1.8 after one at
		/// level 1. oldLevel has to be a valid index into SizeMultiplier.
		/// </summary>
		private IEnumerator EatZombieAndGrow(Pawn greatZPawn, Pawn eatenPawn, int oldLevel)
		{
			Data.GreatZombieData greatZombieData = staticData.GetFirstDataComponent<Data.GreatZombieData>(greatZPawn.Name, errorOnFail: true);
			if (greatZombieData == null)
			{
				logger.LogError("Great zombie datas are missing");
				yield break;
			}
			PhysicalObject physicalObject = simManager.GetPhysicalObjectForWorldObject(greatZPawn);
			if (physicalObject != null)
			{
				physicalObject.PlayAnimation("Attack");
				yield return new WaitForSeconds(greatZombieData.EatTime);
				physicalObject.VisualObject.transform.localScale *= greatZombieData.SizeMultiplier[oldLevel];
			}
		}

		/// <summary>
		/// Turns the loudspeaker status effect on or off to match active.
		/// </summary>
		public void OnLoudspeakerActive(Structure building, bool active)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(building);
				physicalObjectForWorldObject.SetStatusEffectActive(Effects.LoudSpeakerActiveEffect, active);
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Runs the detonation visual, plays the building's destroyed sound and draws the shared
		/// area effect at the object's current position, sized by its defence weapon's area damage
		/// radius. Unlike the bomb handlers, it does not check for a missing area prefab first.
		/// </summary>
		public void OnDetonate(Structure building)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(building);
				physicalObjectForWorldObject.TriggerDetonation();
				audioManager.Play(CustomAudioSource.Type.Effect, building.DestroyedSound, building.Id);
				ShowAreaEffect(building.DefenceWeapon.AreaDamageRadius, physicalObjectForWorldObject.transform.position);
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Hides the helmet child of an airborne zombie and plays the helmet break effect. This
		/// assumes the visual has an AirborneZombieToggle.
		/// </summary>
		public void OnArmorBroken(Pawn pawn)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(pawn);
				AirborneZombieToggle componentInChildren = physicalObjectForWorldObject.GetComponentInChildren<AirborneZombieToggle>();
				componentInChildren.HelmetObject.SetActive(value: false);
				physicalObjectForWorldObject.PlayEffect(Effects.HelmetBroken);
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// On landing, plays the landing sound and hides the tank object.
		/// </summary>
		public void OnAirborneLanded(Pawn pawn)
		{
			try
			{
				audioManager.Play(CustomAudioSource.Type.Effect, AudioDataType.Attack_shooter_Landing, pawn.Id);
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(pawn);
				AirborneZombieToggle componentInChildren = physicalObjectForWorldObject.GetComponentInChildren<AirborneZombieToggle>();
				componentInChildren.TankObject.SetActive(value: false);
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Plays the flight sound and the "Flying" animation trigger.
		/// </summary>
		public void OnAirborneLaunched(Pawn pawn)
		{
			try
			{
				audioManager.Play(CustomAudioSource.Type.Effect, AudioDataType.Attack_Shooter_Flight, pawn.Id);
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(pawn);
				physicalObjectForWorldObject.PlayAnimation("Flying");
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Tells the worker's event handler whether to use the cargo-building hammer effect.
		/// </summary>
		public void SwitchHammerSound(Pawn pawn, bool switchToCargoHammer)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(pawn);
				WorkerEventHandler componentInChildren = physicalObjectForWorldObject.VisualObject.GetComponentInChildren<WorkerEventHandler>();
				componentInChildren.SwitchToBuildingCargoEffect(switchToCargoHammer);
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Like SwitchHammerSound, but it skips pawns with no physical object.
		/// </summary>
		public void ResetHammerSound(Pawn pawn)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(pawn);
				if (physicalObjectForWorldObject != null)
				{
					WorkerEventHandler componentInChildren = physicalObjectForWorldObject.VisualObject.GetComponentInChildren<WorkerEventHandler>();
					componentInChildren.ResetHammerCount();
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Stop then Play restarts the movement sound for this truck instead of stacking a second
		/// copy.
		/// </summary>
		public void OnWarTruckMove(string warTruckId)
		{
			try
			{
				audioManager.Stop(AudioDataType.Move_Wartruck, warTruckId);
				audioManager.Play(CustomAudioSource.Type.Effect, AudioDataType.Move_Wartruck, warTruckId);
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		public void OnWarTruckArrived(string warTruckId)
		{
		}

		/// <summary>
		/// Turns rage flashing on or off in rageColor.
		/// </summary>
		public void SetRaging(Pawn pawn, bool isRaging)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(pawn);
				physicalObjectForWorldObject.SetFlashing(isRaging, rageColor);
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		public void WallExplosion(Structure structure)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(structure);
				if (physicalObjectForWorldObject != null)
				{
					physicalObjectForWorldObject.PlayEffect(Effects.WallDestroyedEffect);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		public void OnAttracted(WorldObject attractedObject)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(attractedObject);
				if (physicalObjectForWorldObject != null)
				{
					physicalObjectForWorldObject.PlayEffect(Effects.AttractEffect, true, false, true, true);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Spawns the combat area prefab at a position and scales its first child particle system
		/// by the radius. The default −1 duration means the prefab's own main duration is used.
		/// </summary>
		private void ShowAreaEffect(float areaRadius, UnityEngine.Vector3 position, float duration = -1f)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(combatPrefabModel.AreaEffectPrefab, position, Quaternion.identity);
			ParticleSystem componentInChildren = gameObject.GetComponentInChildren<ParticleSystem>();
			// ParticleSystem modules are structs that write through to the live system, so setting
			// a field on this local copy changes the effect without assigning it back.
			ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = componentInChildren.sizeOverLifetime;
			// The size-over-lifetime multiplier is set to the radius. For example, radius 4 makes
			// particles grow to 4 times the size the curve gives.
			sizeOverLifetime.sizeMultiplier = areaRadius;
			if (duration < 0f)
			{
				duration = componentInChildren.main.duration;
			}
			ParticleSystem.MainModule main = componentInChildren.main;
			// Particle lifetime and the object's destroy delay use the same duration. For example,
			// a prefab duration of 2 with no override gives lifetime 2 and destruction after 2
			// seconds.
			main.startLifetime = duration;
			UnityEngine.Object.Destroy(gameObject, duration);
		}

		/// <summary>
		/// Spawns an effect and stretches all of its child particle systems to a target duration,
		/// keeping their relative timing. It can also scale their spread, and destroys the object
		/// once the longest system has finished. The callers in this class always pass
		/// durationSeconds.
		/// </summary>
		private void ShowEffect(GameObject effectPrefab, UnityEngine.Vector3 position, Quaternion rotation, float duration = -1f, float scale = -1f)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(effectPrefab, position, rotation);
			ParticleSystem[] componentsInChildren = gameObject.GetComponentsInChildren<ParticleSystem>();
			float referenceDuration = -1f;
			float longestDuration = 0f;
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				ParticleSystem.MainModule main = componentsInChildren[i].main;
				float systemDuration = main.duration;
				// The first system's duration is the reference, and every system is stretched by
				// the same factor duration / referenceDuration.
				if (referenceDuration < 0f)
				{
					referenceDuration = systemDuration;
				}
				// Only constant or two-constant lifetimes are read, using the maximum. Curve modes
				// keep −1, and that −1 is used in both formulas below.
				float startLifetime = -1f;
				if (main.startLifetime.mode == ParticleSystemCurveMode.Constant)
				{
					startLifetime = main.startLifetime.constant;
				}
				else if (main.startLifetime.mode == ParticleSystemCurveMode.TwoConstants)
				{
					startLifetime = main.startLifetime.constantMax;
				}
				// A system is stopped before main.duration is written, because Unity does not
				// allow changing the duration while a system is playing.
				componentsInChildren[i].Stop();
				// The total runtime, emission plus the last particles' lifetime, is scaled. For
				// example, reference 2, system duration 2, lifetime 1 and target 10 give 10 × 3 /
				// 2 = 15. A second system with duration 1 and lifetime 0.5 gets 10 × 1.5 / 2 =
				// 7.5.
				systemDuration = duration * (systemDuration + startLifetime) / referenceDuration;
				if (systemDuration > longestDuration)
				{
					longestDuration = systemDuration;
				}
				// Emission time is the total minus lifetime, so the last particles fade out by the
				// total: 15 − 1 = 14 in the example. The 0.1 floor keeps the duration positive.
				systemDuration = Math.Max(systemDuration - startLifetime, 0.1f);
				main.duration = systemDuration;
				if (scale > 0f)
				{
					// With the shape module enabled, the emitter radius is scaled: scale 3 turns
					// radius 1 into 3. Otherwise the start size is scaled instead.
					if (componentsInChildren[i].shape.enabled)
					{
						ParticleSystem.ShapeModule shape = componentsInChildren[i].shape;
						shape.radius *= scale;
					}
					else
					{
						// MinMaxCurve is a plain value, so the edited copy has to be assigned back
						// to main.startSize. Curve-mode sizes are left unchanged.
						ParticleSystem.MinMaxCurve minMaxCurve = main.startSize;
						if (main.startSize.mode == ParticleSystemCurveMode.Constant)
						{
							minMaxCurve.constant *= scale;
						}
						else if (main.startSize.mode == ParticleSystemCurveMode.TwoConstants)
						{
							minMaxCurve.constantMax *= scale;
							minMaxCurve.constantMin *= scale;
						}
						main.startSize = minMaxCurve;
					}
				}
				componentsInChildren[i].Play();
			}
			// Destruction waits for the longer of the requested duration and the longest stretched
			// total: 15 seconds in the example above.
			UnityEngine.Object.Destroy(gameObject, Math.Max(duration, longestDuration));
		}

		/// <summary>
		/// Forwards the skill start to the physical object's skill effect handler, if both the
		/// object and the handler exist.
		/// </summary>
		public void OnActiveSkillInPawn(WorldObject attacker, Skill skill)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(attacker);
				if (!(physicalObjectForWorldObject == null) && physicalObjectForWorldObject.GetSkillEffectHandler() != null)
				{
					physicalObjectForWorldObject.GetSkillEffectHandler().ShowSkill(skill);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Counterpart to OnActiveSkillInPawn: tells the same handler that the skill has finished.
		/// </summary>
		public void OnFinishSkillInPawn(WorldObject attacker, Skill skill)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(attacker);
				if (!(physicalObjectForWorldObject == null) && physicalObjectForWorldObject.GetSkillEffectHandler() != null)
				{
					physicalObjectForWorldObject.GetSkillEffectHandler().FinishSkill(skill);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// Lets the summoner's skill effect handler react to the phantom it spawned.
		/// </summary>
		public void OnPhatomSpawned(WorldObject summoner, WorldObject phantom)
		{
			try
			{
				PhysicalObject physicalObjectForWorldObject = simManager.GetPhysicalObjectForWorldObject(summoner);
				if (!(physicalObjectForWorldObject == null) && physicalObjectForWorldObject.GetSkillEffectHandler() != null)
				{
					physicalObjectForWorldObject.GetSkillEffectHandler().PhatomSpawned(phantom);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		/// <summary>
		/// During an active tutorial, any Structure reaching half HP fires the
		/// DefenseTowerHPReachHalf trigger; pawns are ignored.
		/// </summary>
		public void HPReachHalf(WorldObject worldObject)
		{
			try
			{
				if (worldObject is Structure structure && tutorialManager.IsTutorialActive())
				{
					tutorialManager.OnTrigger(TutorialManager.TutorialTrigger.DefenseTowerHPReachHalf);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex.Message + "\n" + ex.StackTrace);
			}
		}
	}
}
