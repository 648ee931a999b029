/*
 * Gives a simulation WorldObject its visible Unity presence: it instantiates the visual,
 * construction and debris children, wires up the child components (effect handlers, status
 * indicators, animators, look-at and updatable parts) and then mirrors the object's state each
 * tick. CreateMeshAndStatusIndicator must run first, because CreateCollider and
 * UpdateFromWorldObject iterate the lists it fills. Each UpdateFromWorldObject copies the world
 * position, derives velocity and the visual height (flight arc, ground fall or drop curve),
 * handles tree invisibility, construction visuals and flashing, then forwards the tick to
 * indicators and updatable components. Die sets the death trigger, releases debris and audio, and
 * starts a coroutine that destroys the GameObject once the death state has played. Animator calls
 * go through a per-animator parameter cache, and shared services are resolved from MainContext on
 * every access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.World;
using Obbenor.Game.Util;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.AI;

namespace Obbenor.Game.Unity
{
	public class PhysicalObject : MonoBehaviour
	{
		/// <summary>
		/// Cached in CreateMeshAndStatusIndicator; the same services are also reachable through the
		/// getters below, which resolve them from the context on each call.
		/// </summary>
		private WorldEngine worldEngine;
		private HomeSiteManager homeSiteManager;
		private SimulationManager simulationManager;

		/// <summary>
		/// Being zero, the wall height formula always gives 1 + 0 × r = 1, so every wall keeps a y
		/// scale of 1.
		/// </summary>
		private const float WallHeightVariationPercent = 0f;

        /// <summary>
        /// Animator parameter names; each setter first checks HasAnimationParameter, so animators
        /// that lack a parameter are skipped rather than warned about.
        /// </summary>
        private const string UseAlternateAnimsParameter = "UseAltAnims";
        private const string AttackTriggerName = "Attack";
        private const string TargetIsBuildingParameterName = "TargetIsBuilding";
        private const string UndieTriggerName = "UnDie";
        private const string DeathTriggerName = "Die";
        private const string AirborneLandingTrigger = "Landing";
	    private const string ActiveBoolName = "Active";
        private const string SetMultiplierPrameterName = "SetMultiplier";
        private const string SkillOnParameter = "SkillOn";
        
        public const string AirbourneLaunchedTrigger = "Flying";
        public const string SkillTrigger = "Skill";
        public const string HoldingSkillTrigger = "HoldingSkill";
		/// <summary>
		/// World y below which a flying unit past the midpoint of its arc fires the landing
		/// trigger.
		/// </summary>
		private const float FlyingLandHeight = 2.5f;
        private const string FlightStartAngleConstName = "AirborneFlightStartAngle";
        /// <summary>
        /// -1 marks "not loaded yet"; the first flying frame reads the static constant into it,
        /// falling back to 45 degrees.
        /// </summary>
        private float flightStartAngle = -1f;

		/// <summary>
		/// Length of one full white → flash colour → white cycle used by UpdateFlashing.
		/// </summary>
		private const float FlashCycleTimeSecs = 1.25f;
		private const string ColorPropertyName = "_Color";
		private const string InvisibleAlphaPropertyName = "_InvisibleAlpha";
		/// <summary>
		/// Seconds a pawn must stay outside tree cover before it turns visible again;
		/// invisibilityDisableTime of 0 means no countdown is running.
		/// </summary>
		private const float InvisibilityDisableDelay = 0.5f;
		private float invisibilityDisableTime = 0f;
		/// <summary>
		/// Refreshed at the end of each initialisation; their ObjectToHideOnConstruction parts are
		/// shown or hidden opposite to the construction state.
		/// </summary>
		public WeaponFirePosition[] weaponPoints;

        /// <summary>
        /// If already assigned before initialisation it is reused instead of instantiating the
        /// prefab again.
        /// </summary>
        public GameObject VisualObject;

		private GameObject constructionObject;
		/// <summary>
		/// Last construction state applied, so the construction object and weapon parts are toggled
		/// only when the upgrade state changes.
		/// </summary>
		private bool isUnderConstruction = false;

		private GameObject debrisObject;

		private WorldObject worldObject;
		/// <summary>
		/// Only loaded for structures; UpdateVisualObject asks it whether the structure counts as
		/// destroyed.
		/// </summary>
		private StructureRecoveryData structureRecoveryData;
		/// <summary>
		/// Taken from this GameObject's own components, not its children, during initialisation.
		/// </summary>
		private List<ObjectStatusIndicator> statusInidicators;
		private List<Animator> animators;
		private bool isMobile;
		private GameObject selectedIndicator;
		private IUpdatablePhysicalObject[] updatableComponents;
		/// <summary>
		/// Filled only for structures and war trucks; SetLookAtPoint iterates it, so it is not set
		/// for other mobile objects.
		/// </summary>
		private LookAtAttackTarget[] lookAtComponents;
		private List<BuilderTool> builderTools = new List<BuilderTool>();
		private System.Random rand = new System.Random();
		private BuildingHighlighter highlighter;
		private EffectHandler effectHandler;
		private SkillEffectHandler skillEffectHandler;

		/// <summary>
		/// Ensures the landing trigger fires once per descent; reset while the unit is still on the
		/// rising half of its arc.
		/// </summary>
		private bool landingAnimPlayed = false;
		private bool isFlashing = false;
		private Color flashingColour;
		//used for making the colour go up and down
		private float flashCycleTimePosition = 0f;

		/// <summary>
		/// Keyed by animator instance ID, then parameter name, so each animator's parameter list is
		/// scanned at most once per name after it is initialised.
		/// </summary>
		private Dictionary<int, Dictionary<string, bool>> cachedAnimationParameters = new Dictionary<int, Dictionary<string, bool>>();
		/// <summary>
		/// Filled only for mobile objects, while visualObjectRenderers is filled only for
		/// structures and stays empty otherwise.
		/// </summary>
		private List<Renderer> renderers;
		private List<Renderer> visualObjectRenderers = new List<Renderer>();

        /// <summary>
        /// Query area passed as a Bounds2 around a refugee when deciding whether the selected
        /// structure is close enough to highlight.
        /// </summary>
        private const float HighlightProximityDistance = 8f;
        private const float HighlightProximityCargoTruckDistance = 2f;

		private static Context context
		{
			get { return MainContext.Instance; }
		}

		/// <summary>
		/// Each of these getters resolves the service from MainContext on every access instead of
		/// holding a reference.
		/// </summary>
		private ILoggerHandler logger
		{
			get { return context.GetInstance<ILoggerHandler>(true); }
		}

		private UserSiteManager userSiteManager
		{
			get { return context.GetInstance<UserSiteManager>(true); }
		}

		private AudioManager audioManager
		{
			get { return context.GetInstance<AudioManager>(true); }
		}

		private Obbenor.Game.World.World world
		{
			get { return context.GetInstance<WorldEngine>(true).World; }
		}

		private SimulationManager simManager
		{
			get { return context.GetInstance<SimulationManager>(true); }
		}

		private CombatPrefabModel combatPrefabModel
		{
			get { return context.GetInstance<CombatPrefabModel>(true); }
		}

		private TimerManager timerManager
		{
			get { return context.GetInstance<TimerManager>(true); }
		}

		private IStaticDataModel staticData
		{
			get { return context.GetInstance<IStaticDataModel>(true); }
		}

		private VisitSiteManager visitSiteManager
		{
			get { return context.GetInstance<VisitSiteManager>(true); }
		}

		private PeopleManagementManager peopleManagementManager
		{
			get { return context.GetInstance<PeopleManagementManager>(true); }
		}

		private BuffEffectManager buffEffectManager
		{
			get { return context.GetInstance<BuffEffectManager>(true); }
		}

		/// <summary>
		/// Distance moved since the previous tick divided by that tick's seconds, recomputed each
		/// UpdateFromWorldObject for mobile objects.
		/// </summary>
		public float Velocity { get; private set; }

		/// <summary>
		/// Counts down by deltaSeconds only in UpdateFromWorldObject's mobile branch;
		/// StopDazeEffect waits for it to reach zero.
		/// </summary>
		public float StunTime { get; private set; }

		/// <summary>
		/// In the combat path of UpdateVisualObject this hides the visual even if the world object
		/// is visible.
		/// </summary>
		public bool ForceInactive { get; set; }

		public BoxCollider Collider { get; private set; }

		/// <summary>
		/// When set, the mobile position, height and rotation update and UpdateVisualObject are
		/// skipped, though indicators and updatables still tick.
		/// </summary>
		public bool IsDisembodied { get; set; }

		private bool isSetInvisible;
		/// <summary>
		/// Set by SetNoDebris; Die then leaves the debris object inactive and attached.
		/// </summary>
		private bool noDebris = false;

		/// <summary>
		/// Reused result list for the defender quad tree query; cleared before each query to avoid
		/// growing across ticks.
		/// </summary>
		private List<WorldObject> objectsNearby = new List<WorldObject>();

		private BuildingAssignmentSlotHandler SlotHandler;

		/// <summary>
		/// Builds or reuses the visual, construction and debris children and initialises every
		/// helper component against worldObj. Existing children are not re-instantiated, so a
		/// repeat call re-runs component setup without duplicating objects. VisualObject must be
		/// non-null by the time the highlighter is looked up, either preassigned or created from
		/// physicalPrefab.
		/// </summary>
		public void CreateMeshAndStatusIndicator(WorldObject worldObj, GameObject physicalPrefab, GameObject constructionPrefab = null, GameObject debrisPrefab = null, bool firstTime = true)
		{
			this.worldObject = worldObj;
			this.ForceInactive = false;

			// Stored in fields because UpdateFromWorldObject and InitializeDebrisObject read them
			// on every call.
			this.worldEngine = context.GetInstance<WorldEngine>(true);
			this.simulationManager = context.GetInstance<SimulationManager>(true);
			this.homeSiteManager = context.GetInstance<HomeSiteManager>(true);

			if (physicalPrefab != null)
			{
				if (this.VisualObject == null)
				{
					this.VisualObject = Instantiate(physicalPrefab, this.transform.position, Quaternion.identity);
					this.VisualObject.transform.SetParent(this.gameObject.transform);
				}
				// Looks anywhere under the visual; if none exists a handler is added on the
				// visual's root so effects always have a host.
				this.effectHandler = this.VisualObject.GetComponentInChildren<EffectHandler>();
				if (effectHandler == null)
				{
					this.effectHandler = this.VisualObject.AddComponent<EffectHandler>();
				}
				this.effectHandler.Initialize(worldObj);
				this.skillEffectHandler = this.VisualObject.GetComponentInChildren<SkillEffectHandler>();
                if (this.skillEffectHandler != null)
                {
                    this.skillEffectHandler.Initialize(this, worldObject);
                }

				// Collected from the visual's hierarchy, including its root; every animation call
				// in this class walks this list.
				this.animators = new List<Animator>(this.VisualObject.GetComponentsInChildren<Animator>());
				this.statusInidicators = new List<ObjectStatusIndicator>();
				// Indicators receive the visual and the world object, and firstTime tells them
				// whether this is the first initialisation.
				this.statusInidicators.AddRange(this.gameObject.GetComponents<ObjectStatusIndicator>());
				for (int i = 0; i < this.statusInidicators.Count; i++)
				{
					this.statusInidicators[i].Initialize(VisualObject, worldObj, firstTime);
				}

				var speeders = VisualObject.GetComponentsInChildren<AnimationSpeedControl>();
				for (int i = 0; i < speeders.Length; i++)
				{
					speeders[i].SetAnimationSpeed(worldObj);
				}

				// Searched on this GameObject's whole hierarchy, which includes the parented
				// visual, and each gets the world object before its first tick.
				this.updatableComponents = this.gameObject.GetComponentsInChildren<IUpdatablePhysicalObject>();
				for (int i = 0; i < this.updatableComponents.Length; i++)
				{
					this.updatableComponents[i].InitializeUpdatable(worldObj);
				}

				var options = this.VisualObject.GetComponents<PrefabOption>();
				if (options != null)
				{
					for (int i = 0; i < options.Length; i++)
					{
						options[i].ApplyOption();
					}
				}
			}
			else
			{
				logger.LogWarning("Intializing world object with no prefab");
			}

			this.highlighter = this.VisualObject.GetComponent<BuildingHighlighter>();
			if (this.highlighter != null)
			{
				this.highlighter.Initialize(this.gameObject);
			}

			// mobile
			if (!worldObj.IsStructure())
			{
				this.isMobile = true;
				// Renderers of the whole hierarchy are kept for flashing and invisibility tinting.
				this.renderers = new List<Renderer>(this.gameObject.GetComponentsInChildren<Renderer>());
			}
			else
			{
				this.isMobile = false;
				var structure = worldObj as Structure;
				this.lookAtComponents = this.gameObject.GetComponentsInChildren<LookAtAttackTarget>();
				// mesh
				if (structure.IsWall())
				{
					// make the wall point in the appropriate direction
					this.VisualObject.transform.localEulerAngles = WallUtil.GetEulerRotationForWallPrefab(worldObj, this.world, null);
					// walls being different heights is done at random for now
					float yScale = 1f + WallHeightVariationPercent * ((float)this.rand.NextDouble() * 2 - 1);
					Vector3 currentScale = this.VisualObject.transform.localScale;
					currentScale.y = yScale;
					this.VisualObject.transform.localScale = currentScale;
				}

				// The true flag includes inactive renderers, so SetVisualObjectActive later
				// toggles every mesh of the structure.
				this.visualObjectRenderers = new List<Renderer>(this.VisualObject.GetComponentsInChildren<MeshRenderer>(true));
				this.visualObjectRenderers.AddRange(this.VisualObject.GetComponentsInChildren<SkinnedMeshRenderer>(true));
				this.structureRecoveryData = this.staticData.GetFirstDataComponent<StructureRecoveryData>(this.worldObject.Name);
				// Also searched on inactive children; stays null for mobile objects, so the slot
				// methods do nothing for them.
				this.SlotHandler = this.VisualObject.GetComponentInChildren<BuildingAssignmentSlotHandler>(true);

				// Defence structures whose weapon data asks for it shorten the attack animation
				// according to the weapon's area damage radius; the weapon is looked up through
				// the structure's static data.
				if (structure.HasTag(StructureTag.Defence) && structure.DefenceWeapon != null)
				{
					StructureData structureData = this.staticData.GetFirstDataComponent<StructureData>(structure.Name);
					WeaponData defenseWeaponData = this.staticData.GetFirstDataComponent<WeaponData>(structureData.DefenceWeapon);
					if (defenseWeaponData != null && defenseWeaponData.ClipAttackAnimationByAoeRange)
					{
						var transitioner = this.VisualObject.GetComponentInChildren<AnimationEventTransitioner>();
						transitioner.SetEarlyOutTimeByRange(defenseWeaponData.AreaDamageRadius);
					}
				}
			}
			// War trucks are mobile but also aim, so they get look-at components as structures do.
			if (worldObj.IsWartruck())
			{
				this.lookAtComponents = this.gameObject.GetComponentsInChildren<LookAtAttackTarget>();
			}

			// Created inactive and shown by UpdateFromWorldObject while the building is upgrading;
			// its renderers, including inactive ones, join the highlight set.
			if (constructionPrefab != null && this.constructionObject == null)
			{
				this.constructionObject = Instantiate(constructionPrefab, this.transform.position, Quaternion.identity);
				this.constructionObject.transform.SetParent(this.gameObject.transform);
				this.constructionObject.SetActive(false);

				if (this.highlighter != null)
				{
					this.highlighter.MeshRenderersToHighlight.AddRange(this.constructionObject.GetComponentsInChildren<Renderer>(true));
				}
			}

			// Debris is created at most once per PhysicalObject, even across repeated
			// initialisations.
			if (this.debrisObject == null)
			{
				this.InitializeDebrisObject(debrisPrefab);
			}

			this.weaponPoints = this.gameObject.GetComponentsInChildren<WeaponFirePosition>();

			this.builderTools = new List<BuilderTool>(this.gameObject.GetComponentsInChildren<BuilderTool>(true));
		}

		/// <summary>
		/// Needs statusInidicators from CreateMeshAndStatusIndicator, since every indicator is told
		/// about the new collider.
		/// </summary>
		public void CreateCollider(int gridSizeX, int gridSizeY)
		{
			this.Collider = AddColliderToObject(this.gameObject, this.VisualObject, gridSizeX, gridSizeY, simManager);
			for (int i = 0; i < statusInidicators.Count; i++)
			{
				this.statusInidicators[i].InitializedCollider(this.Collider);
			}
		}

		/// <summary>
		/// Adds a box collider whose footprint is the grid size and whose height comes from the
		/// visual's renderer bounds. The bounds start as a zero-size box at the target's position
		/// and grow around each renderer, so the pivot is always inside them.
		/// </summary>
		public static BoxCollider AddColliderToObject(GameObject target, GameObject visualObject, int gridSizeX, int gridSizeY, SimulationManager simManager)
		{
			BoxCollider collider = target.AddComponent<BoxCollider>();

			Bounds jobsiteBounds = new Bounds();
			jobsiteBounds.center = target.transform.position;
			Renderer[] renderers = visualObject.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renderers.Length; i++)
			{
				jobsiteBounds.Encapsulate(renderers[i].bounds);
			}

			// the reduction should decrease with height. 
			// how tall the building's visual is before the reduction stops applying to it
			float heightBeforeNoReduction = 1.8f;
			// the closeness to no reduction. If higher than heightBeforeNoReduction, set to 1
			float amountToNoReduction = Mathf.Clamp(jobsiteBounds.size.y - heightBeforeNoReduction, 0f, 1f);
			// At a visual height of 1.8 or less the multiplier is MeshHeightReduction, and at 2.8
			// or more it is 1. For example, a height of 2.3 and a reduction of 0.5 gives Lerp(0.5,
			// 1, 0.5) = 0.75.
			float finalReduction = Mathf.Lerp(simManager.MeshHeightReduction, 1f, amountToNoReduction);
			
			// The reduced height is then bounded by the simulation's min and max collider heights,
			// e.g. 2.3 × 0.75 = 1.725 before clamping.
			float colliderHeight = MathUtil.Clamp(jobsiteBounds.size.y * finalReduction, simManager.MinColliderHeight, simManager.MaxColliderHeight);
			// One world unit per grid cell on x and z.
			collider.size = new Vector3(gridSizeX * 1f, colliderHeight, gridSizeY * 1f);
			// Raises the centre by half the height so the box rests on the object's origin instead
			// of being half underground.
			collider.center = collider.center + new Vector3(0f, collider.size.y / 2, 0f);
			return collider;
		}

		/// <summary>
		/// Per-tick sync of this visual to its world object. Mobile objects get position, velocity,
		/// height, facing and move speed; all objects then update visibility; structures update
		/// construction visuals, others their flash colour; finally indicators and updatable
		/// components tick. Requires CreateMeshAndStatusIndicator to have run with a prefab, since
		/// it iterates the lists set there.
		/// </summary>
		public void UpdateFromWorldObject(float deltaSeconds, bool isCombat)
		{
			if (this.isMobile && !this.IsDisembodied)
			{
				var mobile = this.worldObject as MobileObject;

				var deltaPos = this.worldObject.Position.Vector3() - this.gameObject.transform.localPosition;
				// Example: moving 0.5 units in a 0.1 s tick gives a Velocity of 5, which also
				// drives the MoveSpeed animator parameter below.
				this.Velocity = deltaPos.magnitude / deltaSeconds;
				this.gameObject.transform.localPosition = this.worldObject.Position.Vector3();

				// Overwritten in both branches below; the flying arc, ground fall and drop curve
				// each compute their own height.
				float yPos = 0f;
				if (mobile.IsFlying)
				{
					var pawn = mobile as Pawn;

					if(flightStartAngle < 0){
						DataUtil.TryGetFloatConstantWithName(this.staticData, PhysicalObject.FlightStartAngleConstName, out flightStartAngle, 45f);
					}

					var directionNoY = (pawn.PawnController.InitialActionPosition - pawn.PawnController.SpawnPoint).Vector3();
					directionNoY.y = 0;
					var direction = directionNoY.normalized;
					// The angle is halved by dividing by 360 instead of 180; the 45 default gives
					// tan(22.5°) ≈ 0.414 as the rise per unit of horizontal travel.
					direction.y = (float)System.Math.Tan(flightStartAngle * System.Math.PI / 360.0);
					direction.Normalize();

					var spawnPos = pawn.PawnController.SpawnPoint.Vector3();
					// Slides the spawn point back along the flight direction to y = 0, e.g. spawn
					// height 4.14 with slope 0.414 moves it 10 units back, giving a ground-level
					// origin for the arc.
					spawnPos -= direction * spawnPos.y / direction.y;

					var horizontalStraightDistance = (pawn.PawnController.InitialActionPosition.Vector3() - spawnPos).magnitude - 0.2f; //need to take into account that the unit always goes to the center of the targeted structure/pawn
					var horizontalDistanceCovered = (pawn.Position.Vector3() - spawnPos).magnitude;
					// 0 at the ground origin and about 1 at the target.
					var progress = horizontalDistanceCovered / horizontalStraightDistance;

					var slope = direction.y / new Vector3(direction.x, 0, direction.z).magnitude;
					// Positive before halfway and negative after, e.g. slope 0.414 gives +0.207 at
					// progress 0.25 and -0.207 at 0.75, so the visual rises then falls.
					var verticalOffset = slope - 2 * slope * progress;
					// The vertical step scales with this tick's movement, so a unit that does not
					// move keeps its height.
					yPos = this.VisualObject.transform.position.y + verticalOffset * deltaPos.magnitude * 2;

					// Cleared while the unit is still climbing so the landing trigger below can
					// fire once on the descent or on the first grounded frame.
					if (progress <= 0.5)
					{
						this.landingAnimPlayed = false;
					}

					// A random blend value picks between normal and alternate landing clips where
					// the animator supports it.
					if (!this.landingAnimPlayed && progress > 0.5 && yPos < PhysicalObject.FlyingLandHeight)
					{
						this.SetUseAlternateAnimsParameter((float)this.rand.NextDouble());
						this.PlayAnimation(PhysicalObject.AirborneLandingTrigger, 0);
						this.landingAnimPlayed = true;
					}

				}
				else
				{
					// Grounded units sink at 15 units per second and stop at 0, e.g. y 3 with a
					// 0.1 s tick becomes 1.5.
					yPos = System.Math.Max(this.VisualObject.transform.position.y - 15f * deltaSeconds, 0f);
					// Because landingAnimPlayed starts false, the first grounded tick fires the
					// landing trigger even for units that never flew; animators without it ignore
					// it.
					if (!this.landingAnimPlayed)
					{
						this.SetUseAlternateAnimsParameter((float)this.rand.NextDouble());
						this.PlayAnimation(PhysicalObject.AirborneLandingTrigger, 0);
						this.landingAnimPlayed = true;						
					}
				}

				// May end slightly below zero; only the sign matters to StopDazeEffect.
				if (this.StunTime > 0f)
				{
					this.StunTime -= deltaSeconds;
				}

				if (mobile.IsPawn())
				{
					var pawn = mobile as Pawn;

					if (pawn.IsDropping() && pawn.GetDropTime() > 0f)
					{
						// Overrides the height while dropping: a drop time of 0.3 gives 1, 0.15
						// gives 1 - 0.5² = 0.75, and the curve approaches 0 as the drop time nears
						// 0.
						var curYPos = 0.3f - pawn.GetDropTime();
						yPos = 1f - (float)System.Math.Pow(curYPos / 0.3f, 2f);
					}

					// Tree cover hiding is only evaluated in combat.
					if (this.worldEngine.Mode == WorldEngine.SimMode.Combat)
					{
						UpdateInvisibility(pawn);
					}
					
					// Refugees that are not hidden by trees check whether to be highlighted near
					// the selected structure.
					if(pawn.IsRefugee && !isSetInvisible)
					{
						UpdateHighlightLayerInHomeSite();
					}
				}

				// Only the visual's world height is set here; x and z follow the parent moved
				// above.
				VisualObject.transform.position = new Vector3(VisualObject.transform.position.x, yPos, VisualObject.transform.position.z);
				// Faces the direction of last movement rather than the current velocity.
				VisualObject.transform.rotation = Quaternion.LookRotation(mobile.LastMovedDirection.Vector3());
				this.SetMoveAnimationSpeed(this.Velocity);
			}


			if (!this.IsDisembodied)
			{
				this.UpdateVisualObject(isCombat);
			}

			//update structure stuff
			if (this.worldObject.IsStructure())
			{
				var structure = this.worldObject as Structure;

				// Once combat has started every structure re-aims its look-at parts at its default
				// facing each tick.
				if (worldEngine.Mode == WorldEngine.SimMode.Combat && worldEngine.IsCombatStarted())
				{
					SetDefaultStructureRotation();
				}

				if (this.constructionObject != null)
				{
                    // The construction visual tracks whether the timer manager reports this
                    // building as upgrading.
                    bool isNeutralized = timerManager.IsBuildingUpgrading(worldEngine.SiteUserData, structure.Id);
					if (this.constructionObject != null && isNeutralized != this.isUnderConstruction)
					{
						this.isUnderConstruction = isNeutralized;
						this.constructionObject.SetActive(this.isUnderConstruction);
						// Weapon parts flagged for it are hidden while construction is shown and
						// reappear when it ends.
						if (this.weaponPoints != null)
						{
							for (int i = 0; i < this.weaponPoints.Length; i++)
							{
								if (this.weaponPoints[i].ObjectToHideOnConstruction != null)
								{
									this.weaponPoints[i].ObjectToHideOnConstruction.SetActive(!this.isUnderConstruction);
								}
							}
						}
					}
				}
			}
			// make it flash
			else if (this.isFlashing)
			{
				this.flashCycleTimePosition += deltaSeconds;
				// Wraps the cycle, e.g. 1.2 + 0.1 = 1.3 exceeds 1.25 and becomes 0.05.
				if (this.flashCycleTimePosition > FlashCycleTimeSecs)
				{
					this.flashCycleTimePosition -= FlashCycleTimeSecs;
				}
				this.UpdateFlashing();
			}

			for (int i = 0; i < this.statusInidicators.Count; i++)
			{
				this.statusInidicators[i].UpdateStatus(deltaSeconds);
			}

			for (int i = 0; i < this.updatableComponents.Length; i++)
			{
				this.updatableComponents[i].UpdateFromPhysicalObject(deltaSeconds, isCombat);
			}
		}

		/// <summary>
		/// Only animators whose own GameObject is active and which define MoveSpeed receive the
		/// value.
		/// </summary>
		public void SetMoveAnimationSpeed(float speed)
		{
			for (int i = 0; i < this.animators.Count; i++)
			{
				if (this.animators[i].gameObject.activeSelf && this.HasAnimationParameter(this.animators[i], "MoveSpeed"))
				{
					this.animators[i].SetFloat("MoveSpeed", speed);
				}
			}
		}

		/// <summary>
		/// Needs lookAtComponents, which are only gathered for structures and war trucks.
		/// </summary>
		public void SetLookAtPoint(Vector3 lookAtPoint)
		{
			for (int i = 0; i < this.lookAtComponents.Length; i++)
			{
				this.lookAtComponents[i].UpdateFocus(lookAtPoint);
			}
		}

        /// <summary>
        /// Answers whether the animator defines the named parameter. A cached true still requires
        /// the animator to be initialised; a cached false always returns false. Results are cached
        /// only once the animator is initialised, since an uninitialised animator reports no
        /// parameters.
        /// </summary>
        private bool HasAnimationParameter(Animator animator, string animParameterName)
        {
            if (this.cachedAnimationParameters.ContainsKey(animator.GetInstanceID()) && cachedAnimationParameters[animator.GetInstanceID()].ContainsKey(animParameterName))
            {
                return this.cachedAnimationParameters[animator.GetInstanceID()][animParameterName] && animator.isInitialized;
            }
            
            // A result found while the animator is not yet initialized is not cached, so the
            // parameter is checked again on a later call.
            bool animParameterExists = false;
		    if (animator != null && animator.isInitialized)
		    {
                //loop through all parameters in the animator
                for (int i = 0; i < animator.parameters.Length; i++)
                {
                    //if there's a match, save it and break
                    if (animator.parameters[i].name == animParameterName)
                    {
                        animParameterExists = true;
                        break;
                    }
                }
		    }

            // Covers both a null animator and one not yet initialised; the false result is
            // returned without caching.
            if (animator == null || !animator.isInitialized)
            {
                return animParameterExists;
            }
            
            if (!this.cachedAnimationParameters.ContainsKey(animator.GetInstanceID()))
            {
                this.cachedAnimationParameters.Add(animator.GetInstanceID(), new Dictionary<string, bool>());
            }
		    // The early return above guarantees this name is not yet in the inner dictionary, so
		    // Add cannot hit a duplicate key.
		    this.cachedAnimationParameters[animator.GetInstanceID()].Add(animParameterName, animParameterExists);

		    return animParameterExists;
        }

        /// <summary>
        /// Traps also spawn the structure attack effect. A positive reloadTime is passed on as a
        /// speed hint, e.g. 2 s sets SetMultiplier to 0.5 where the animator has it.
        /// </summary>
        public bool PlayAttackAnimation(float reloadTime = 0f)
        {
            if (this.worldObject.IsStructure() && ((Structure) this.worldObject).HasTag(StructureTag.Trap))
            {
                this.ShowAttackEffect();
            }
            return this.PlayAnimation(AttackTriggerName, reloadTime);
        }

        /// <summary>
        /// Lets attack animations branch on whether the target is a building, on every animator
        /// that defines the flag.
        /// </summary>
        public void SetAttackAnimTargetType(bool isBuilding)
        {
            for (int i = 0; i < this.animators.Count; i++)
            {
                if (this.HasAnimationParameter(this.animators[i], TargetIsBuildingParameterName))
                {
                    this.animators[i].SetBool(TargetIsBuildingParameterName, isBuilding);
                }
            }
        }

		public void SetUseAlternateAnimsParameter(float useAlternateAnimsValue)
		{
			for (int i = 0; i < this.animators.Count; i++)
			{
				if (this.HasAnimationParameter(this.animators[i], UseAlternateAnimsParameter))
				{
					this.animators[i].SetFloat(UseAlternateAnimsParameter, useAlternateAnimsValue);
				}
			}
		}
        
        public void SetSkillBehaviourAnimParameter(bool skillOn)
        {
            for (int i = 0; i < this.animators.Count; i++)
            {
                if (this.HasAnimationParameter(this.animators[i], PhysicalObject.SkillOnParameter))
                {
                    this.animators[i].SetBool(PhysicalObject.SkillOnParameter, skillOn);
                }
            }
        }

		/// <summary>
		/// Fires the trigger on every animator that defines it and returns true if at least one
		/// did. When setSpeedAnimation is positive, SetMultiplier is set to its inverse, checked by
		/// a direct scan of the parameter list rather than the cache.
		/// </summary>
		public bool PlayAnimation(string animTriggerName, float setSpeedAnimation = 0f)
		{
			bool ret = false;
		    for (int i = 0; i < this.animators.Count; i++)
		    {
		        if (this.HasAnimationParameter(this.animators[i], animTriggerName))
		        {
                    if(setSpeedAnimation > 0f)
                    {
                        for (int j = 0; j < this.animators[i].parameters.Length; j++)
                        {
                            if (this.animators[i].parameters[j].name == SetMultiplierPrameterName)
                            {
                                this.animators[i].SetFloat(SetMultiplierPrameterName, 1f / setSpeedAnimation);
                            }
                        }
		            }
		            this.animators[i].SetTrigger(animTriggerName);

			        ret = true;
		        }
		    }
            return ret;
		}

        public bool UnDie()
	    {
            return PlayAnimation(UndieTriggerName, 0);
	    }

        public bool PlayDieAnimation()
		{
            return PlayAnimation(DeathTriggerName, 0f);
		}

		/// <summary>
		/// In home mode, pawns whose Id is in deadPeople start in their death animation; other
		/// modes and non-pawns are left alone.
		/// </summary>
		public void CheckForInitialAnimation(SimulationManager.SimMode mode, List<string> deadPeople)
        {
            if (mode == SimulationManager.SimMode.Home && this.worldObject is Pawn)
            {
                Obbenor.Game.World.Pawn pawn = (Obbenor.Game.World.Pawn)this.worldObject;
                if (deadPeople.Contains(pawn.Id))
                {
                    this.PlayDieAnimation();
                }
            }
        }

		/// <summary>
		/// Notifies indicators, fires death animations when health is depleted, schedules
		/// destruction, shows structure debris and wall effects in combat, and plays death audio
		/// when health is depleted.
		/// </summary>
		public void Die()
		{
			for (int i = 0; i < this.statusInidicators.Count; i++)
			{
				this.statusInidicators[i].OnDeath();
			}

			bool doDeathAnimation = false;

			if (this.worldObject.Health <= 0f)
			{
			    for (int i = 0; i < this.animators.Count; i++)
			    {
			        if (this.HasAnimationParameter(this.animators[i], DeathTriggerName))
			        {
			            this.animators[i].SetTrigger(DeathTriggerName);
			            // Zero-time update makes the animator process the trigger now, so
			            // DelayDestroy can observe the death state.
			            this.animators[i].Update(0f);
			            doDeathAnimation = true;
			        }
			    }
			}

		    // Scheduled even when nothing died; with no death animation the coroutine destroys the
		    // GameObject without waiting.
		    StartCoroutine(this.DelayDestroy(doDeathAnimation));
			if (this.worldObject.IsStructure() && this.worldEngine.Mode == WorldEngine.SimMode.Combat)
			{
				if (this.debrisObject != null && !noDebris)
				{
					// Detached while keeping its world position so the debris outlives this
					// GameObject's destruction.
					this.debrisObject.transform.SetParent(null, true);
					this.debrisObject.SetActive(true);
				}
				
				//play the proper sound
				var structure = this.worldObject as Structure;
				if (structure.IsWall())
				{
                    this.PlayEffect(Effects.WallDestroyedEffect);
                }
				
			}

			if (this.worldObject.Health <= 0f)
			{
				this.PlayDieAudio(worldObject);
			}
			
		}

		public void SetNoDebris()
		{
			this.noDebris = true;
		}

		/// <summary>
		/// Structures use their destroyed sound and pawns their dead sound; other mobiles pass
		/// AudioDataType.Max. The object's name is passed along to the audio manager.
		/// </summary>
		private void PlayDieAudio(WorldObject worldObject)
		{
			AudioDataType audioType = AudioDataType.Max;
			if (!this.isMobile)
			{
				var structure = worldObject as Structure;
			    audioType = structure.DestroyedSound;
			}
			else if(worldObject.IsPawn())
            {
                var pawn = worldObject as Pawn;
                audioType = pawn.DeadSound;
            }

			this.audioManager.Play(CustomAudioSource.Type.Effect, audioType, worldObject.Name);
		}

		/// <summary>
		/// Mobile objects never show this effect.
		/// </summary>
		public void ShowAttackEffect()
		{
			if (!this.worldObject.IsStructure())
			{
				return;
			}

			if (this.effectHandler != null)
			{
				this.effectHandler.AddEffect(Effects.AttackEffect);
			}
		}

		public void ShowCollectEffect()
		{
			if (this.effectHandler != null)
			{
				this.effectHandler.AddEffect(Effects.CollectEffect);
			}
		}

		/// <summary>
		/// At most one selection marker exists; it is created under the visual at its position and
		/// destroyed when hidden.
		/// </summary>
		public void ShowSelectedIndicator(bool show)
		{
			if (show && this.selectedIndicator == null)
			{
				this.selectedIndicator = MonoBehaviour.Instantiate(context.GetInstance<CombatPrefabModel>(true).WarTruckSelectionPrefab, this.VisualObject.transform.position, Quaternion.identity);
				this.selectedIndicator.transform.SetParent(this.VisualObject.transform);
			}
			else if (!show && this.selectedIndicator != null)
			{
				Destroy(this.selectedIndicator);
				this.selectedIndicator = null;
			}
		}

		/// <summary>
		/// Polls once per frame until StunTime runs out, then fires the UnDie trigger. StunTime
		/// only drops in UpdateFromWorldObject's mobile branch, so the wait ends only while that
		/// branch runs.
		/// </summary>
		public IEnumerator StopDazeEffect()
		{
			while (this.StunTime > 0f)
			{
				yield return null;
			}

            this.UnDie();
		}

		/// <summary>
		/// Toggles an effect through the effect handler and mirrors the state into the Active bool
		/// of the first animator found in this hierarchy, if it is initialised.
		/// </summary>
		public void SetStatusEffectActive(Effects effect, bool active, bool useEffectSocket = false)
		{
			if (this.effectHandler != null)
			{
				this.effectHandler.AddEffect(effect, active, useEffectSocket);
			}
		    
			Animator anim = GetComponentInChildren<Animator>();
			if (anim != null && anim.isInitialized)
			{
				//loop through all parameters in the animator
			    for (int i = 0; i < anim.parameters.Length; i++)
			    {
			        if (anim.parameters[i].name == PhysicalObject.ActiveBoolName)
			        {
                        anim.SetBool(ActiveBoolName, active);
                    }
			    }
			}
		}

		public bool IsEffectPlaying(Effects effect)
		{
			return effectHandler.IsEffectPresent(effect);
		}

		/// <summary>
		/// Looks the handler up on the visual's root if none is cached, then adds the effect with a
		/// null parent and no socket.
		/// </summary>
		public void PlayEffect(Effects effect)
		{
		    if (this.effectHandler == null)
		    {
		        this.effectHandler = this.VisualObject.GetComponent<EffectHandler>();
		    }

			this.effectHandler.AddEffect(effect, false, true, false, false);
		}

		public void PlayEffect(Effects effect, bool useEffectSocket, bool useNullParent, bool allowOnlySingleInstance, bool tryDestroyPresentEffect = false)
		{
		    if (this.effectHandler == null)
		    {
		        this.effectHandler = this.VisualObject.GetComponent<EffectHandler>();
		    }
            
            this.effectHandler.AddEffect(effect, useEffectSocket, useNullParent, allowOnlySingleInstance, tryDestroyPresentEffect);
		}

		public void StopAllEffect(bool force = true, bool stopImmediately = false)
		{
			if (this.effectHandler != null)
			{
				this.effectHandler.StopAllEffects(force, stopImmediately);
			}
		}

		public BuildingHighlighter GetHighlighter()
		{
			return this.highlighter;
		}

		/// <summary>
		/// Overwrites any remaining stun rather than adding to it.
		/// </summary>
		public void SetStun(float stunTime)
		{
			this.StunTime = stunTime;
		}

		/// <summary>
		/// Only traps in combat react; their trap animation spawns its special effect and debris.
		/// </summary>
		public void TriggerDetonation()
		{
			if (this.simulationManager.Mode == SimulationManager.SimMode.Combat && this.worldObject.IsStructure())
			{
				var structure = this.worldObject as Structure;
				if (structure.HasTag(StructureTag.Trap))
				{
					var anim = this.VisualObject.GetComponentInChildren<TrapAnimation>();
					if (anim != null)
					{
						anim.DoSpawnSpecialVFX();
						anim.DoSpawnDebris();
					}

				}
			}
        }

		/// <summary>
		/// Resets the cycle and applies the colour at once; turning flashing off leaves the
		/// position at 0, which tints back to white.
		/// </summary>
		public void SetFlashing(bool isFlashing, UnityEngine.Color flashingColour)
		{
			this.isFlashing = isFlashing;
			this.flashingColour = flashingColour;
			this.flashCycleTimePosition = 0f;

			this.UpdateFlashing();
		}

		/// <summary>
		/// Points look-at parts one unit ahead of the structure, rotated by CurrentRotation degrees
		/// about the up axis, e.g. 90 turns forward (0,0,1) into (1,0,0).
		/// </summary>
		public void SetDefaultStructureRotation()
		{
			if (!this.worldObject.IsStructure())
			{
				return;
			}

			var structure = this.worldObject as Structure;
			var direction = Vector3.forward;
			var rotationToApply = Quaternion.AngleAxis(structure.CurrentRotation, Vector3.up);
			this.SetLookAtPoint(structure.Position.Vector3() + (rotationToApply * direction));
		}

		/// <summary>
		/// Bunkers show the idle protection effect only when the current protection buff targets
		/// this object's Id.
		/// </summary>
		public void SetStructureInitialEffects(UserDataModel userData)
		{
			if ((this.worldObject as Structure).HasTag(StructureTag.Bunker))
			{
				var protection = this.buffEffectManager.GetProtectionBuff(userData);
				this.SetStatusEffectActive(Effects.BunkerProtectionEffectIdle, protection != null && protection.BuildingOrTruckId == worldObject.Id ,false);
			}
		}

		/// <summary>
		/// Exactly the builder tools matching the requested type are active; SetActive is only
		/// called when the state differs.
		/// </summary>
		public void SetBuilderTool(BuilderBehaviour.ToolType tool)
		{
			for (int i = 0; i < this.builderTools.Count; i++)
			{
				bool toolIsActive = this.builderTools[i].InstrumentType == tool;
				if (this.builderTools[i].gameObject.activeInHierarchy != toolIsActive)
				{
					this.builderTools[i].gameObject.SetActive(toolIsActive);
				}
			}
		}

		/// <summary>
		/// Tints toward the flash colour with a triangle wave capped at 60 percent, e.g. position
		/// 0.3125 of 1.25 gives 0.5 × 0.6 = 0.3. Reading Renderer.material gives each renderer its
		/// own material instance.
		/// </summary>
		private void UpdateFlashing()
		{
			//0-1f-0
			float halfCycle = FlashCycleTimeSecs / 2f;
			float percent = this.flashCycleTimePosition < halfCycle ? this.flashCycleTimePosition / halfCycle : (FlashCycleTimeSecs - this.flashCycleTimePosition) / halfCycle;
			percent *= 0.6f;
			var newColour = Color.Lerp(Color.white, this.flashingColour, percent);

			for (int i = 0; i < this.renderers.Count; i++)
			{
				if (this.renderers[i] != null)
				{
					var mat = this.renderers[i].material;
					mat.SetColor(PhysicalObject.ColorPropertyName, newColour);
				}
			}
		}

		/// <summary>
		/// Moves the visual to the front or back highlight layer, or back to Default; comparing
		/// against the root's current layer avoids repeating the change.
		/// </summary>
		public void ToggleHighlightLayer(bool enable, bool backLayer = false)
		{
			var highlightLayer = backLayer ? LayerMask.NameToLayer("BackHighlightLayer") : LayerMask.NameToLayer("FrontHighlightLayer");
			var defaultLayer = LayerMask.NameToLayer("Default");

			if (enable && this.VisualObject.layer != highlightLayer)
			{
				this.VisualObject.transform.TranslateLayer(highlightLayer, true);
			}
			else if(!enable && this.VisualObject.layer != defaultLayer)
			{
				this.VisualObject.transform.TranslateLayer(defaultLayer, true);
			}
		}

		/// <summary>
		/// Hides a non-flying pawn while any cell of the 3×3 block at x and y offsets 0, -1 and -2
		/// from its position holds a tree of at least 3 cells wide. Hiding takes effect at once,
		/// but becoming visible again waits for InvisibilityDisableDelay.
		/// </summary>
		private void UpdateInvisibility(Pawn pawn)
		{
			bool shouldBeInvisible = false;
			Vec2 pos = Vec2.zero;
			Structure occupyingStructure = null;
			for (int i = 0; i < 3; i++)
			{
				pos.x = pawn.Position.x - (1f * i);
				for (int j = 0; j < 3; j++)
				{
					pos.y = pawn.Position.y - (1f * j);
					var square = this.worldEngine.World.NavGrid.GetGridSquareContainingPosition(pos);
					occupyingStructure = square.OccupyingStructure;
					shouldBeInvisible |= occupyingStructure != null && occupyingStructure.HasTag(StructureTag.Tree) && occupyingStructure.GridSizeX >= 3;
				}
			}
			shouldBeInvisible &= !pawn.IsFlying;

			occupyingStructure = this.worldEngine.World.NavGrid.GetGridSquareContainingPosition(pawn.Position).OccupyingStructure;

			if (shouldBeInvisible && occupyingStructure != null)
			{
				 // While the pawn is hidden, the structure on its own cell is asked to play its
				 // shake trigger; animators without it ignore the call.
				 var treePO = this.simManager.GetPhysicalObjectForWorldObject(occupyingStructure);
				if (treePO != null)
				{
					treePO.PlayAnimation("playShakeAnimation");
				}
			}

			if (shouldBeInvisible && !this.isSetInvisible)
			{
				this.ToggleHighlightLayer(true);
				this.isSetInvisible = true;
				this.UpdateRenderersWithInvisibility(true);
				this.invisibilityDisableTime = 0;
			}
			else if (!shouldBeInvisible && this.isSetInvisible)
			{
				// The first uncovered tick only records the time; the pawn reappears once 0.5 s
				// have passed since then.
				if (Mathf.Approximately(this.invisibilityDisableTime, 0f))
				{
					this.invisibilityDisableTime = Time.time;
				}
				else if (Time.time - this.invisibilityDisableTime >= InvisibilityDisableDelay)
				{
					this.invisibilityDisableTime = 0;
					this.ToggleHighlightLayer(false);
					this.isSetInvisible = false;
					this.UpdateRenderersWithInvisibility(false);
				}
			}
		}

		/// <summary>
		/// Only materials with both the colour and invisible-alpha properties are changed; their
		/// RGB stays, and alpha becomes the material's invisible alpha or 1.
		/// </summary>
		private void UpdateRenderersWithInvisibility(bool isInvisible)
		{
			for (int i = 0; i < this.renderers.Count; i++)
			{
				if (this.renderers[i] != null && this.renderers[i].material.HasProperty(PhysicalObject.ColorPropertyName) && this.renderers[i].material.HasProperty(PhysicalObject.InvisibleAlphaPropertyName))
				{
					var mat = this.renderers[i].material;
					var color = mat.color;
					if (isInvisible)
					{
						color.a = this.renderers[i].material.GetFloat(InvisibleAlphaPropertyName);
					}
					else
					{
						color.a = 1f;
					}
					mat.SetColor(ColorPropertyName, color);
				}
			}
		}

		/// <summary>
		/// Waits, animator by animator, until each one with a death trigger enters its Death or Alt
		/// Death state, then waits that state's length plus padding before destroying the
		/// GameObject. With several animators the delay comes from the last one checked.
		/// </summary>
		private IEnumerator DelayDestroy(bool doDeathAnimation)
		{
			if (doDeathAnimation)
			{
				float deathDelay = 0f;
			    for (int i = 0; i < this.animators.Count; i++)
			    {
			        if (this.HasAnimationParameter(this.animators[i], DeathTriggerName))
			        {
			            doDeathAnimation = true;
			            while (!this.animators[i].GetCurrentAnimatorStateInfo(0).IsName(("Death")) && !this.animators[i].GetCurrentAnimatorStateInfo(0).IsName(("Alt Death")))
			            {
                            yield return null;
			            }

                        var hasWeaponTriggerOnDeath = false;
                        if (this.worldObject.IsPawn())
                        {
                            var pawn = (Pawn)this.worldObject;
                            if (pawn.WeaponTriggeredOnDeath != null)
                            {
                                hasWeaponTriggerOnDeath = true;
                            }
                        }

			            // Example: a 1.5 s death clip gives 2.5 s without a death-triggered weapon
			            // and 1.9 s with one.
			            deathDelay = this.animators[i].GetCurrentAnimatorStateInfo(0).length;

                        if (!hasWeaponTriggerOnDeath)
                        {
                            //sometimes auto destruct can take a different time to deal the damages. We give it an additional second to be safe
                            deathDelay += 1;
                        }
                        else
                        {
                            //sometimes frame rate affects this delay. This won't ruin anything but because of this, the animation may disapear a bit earlier than the effect
                            deathDelay += 0.4f;
                        }
                    }
                }
                
				yield return new WaitForSeconds(deathDelay);
			}

			GameObject.Destroy(gameObject);
		}

		/// <summary>
		/// Updates the visual object state (activity and position)
		/// </summary>
		private void UpdateVisualObject(bool isCombat)
		{
			if (!isCombat && this.worldObject.IsStructure())
			{
				if (this.debrisObject == null)
				{
					// Without debris a structure is always drawn outside combat, whatever its
					// destroyed state.
					SetVisualObjectActive(true);
					return;
				}
				bool destroyed = this.structureRecoveryData.IsDestroyed(this.worldObject);
				SetVisualObjectActive(!destroyed);
				this.debrisObject.SetActiveIfNot(destroyed);
			}
			else
			{
				// if it's in combat, it's just based on whether Combat allows it to be visible or not
				this.VisualObject.SetActiveIfNot(this.worldObject.Visible && !this.ForceInactive);
			}
		}

		/// <summary>
		/// Enables or disables only the structure's collected renderers, so scripts on the visual
		/// keep running; does nothing for mobiles, whose list is empty.
		/// </summary>
		public void SetVisualObjectActive(bool active)
		{
			for (int i = 0; i < this.visualObjectRenderers.Count; i++)
			{
				if (this.visualObjectRenderers[i].enabled != active)
				{
					this.visualObjectRenderers[i].enabled = active;
				}
			}
		}

		/// <summary>
		/// Sets up the debris object. This should only be called after the prefab is created.
		/// </summary>
		/// <param name="debrisPrefab"></param>
		private void InitializeDebrisObject(GameObject debrisPrefab)
		{
			bool isCombat = this.worldEngine.Mode == WorldEngine.SimMode.Combat;
			if (debrisPrefab == null && this.worldObject.IsStructure() && !isCombat)
			{
				var structure = this.worldObject as Structure;
				// Home mode uses the home site's wall debris; any other mode uses the visited
				// site's.
				var siteWallDebris = this.worldEngine.Mode == WorldEngine.SimMode.Home ? this.homeSiteManager.GetWallDebris() : this.visitSiteManager.GetWallDebris();
				if (structure.IsWall())
				{
					var wallData = this.worldEngine.SiteUserData.RecoveryData.WallData;
					for (int i = 0; i < wallData.Count; i++)
					{
						if (wallData[i].WallPosition.ToVec2().IsPracticallyEqual(this.worldObject.Position))
						{
							this.debrisObject = WallUtil.GetDebrisForDestroyedWall(structure, this.worldEngine.World, siteWallDebris, (w) =>
							{
								return w.Health == w.MaxHealth;
							});
							// The matching recovery entry is removed so it is consumed by only one
							// wall.
							wallData.RemoveAt(i);
							break;
						}
					}
				}
			}
			else if (debrisPrefab != null)
			{
				this.debrisObject = Instantiate(debrisPrefab, this.transform.position, Quaternion.identity);
			}

			if (this.debrisObject == null)
			{
				return;
			}

			this.debrisObject.transform.SetParent(this.gameObject.transform);
			this.debrisObject.SetActive(false);

			// Outside combat the debris is static, so its particle system components are removed.
			if (!isCombat)
			{
				var particles = this.debrisObject.GetComponentsInChildren<ParticleSystem>();
				for (int i = 0; i < particles.Length; i++)
				{
					GameObject.Destroy(particles[i]);
				}
			}

			if (this.highlighter != null)
			{
				this.highlighter.MeshRenderersToHighlight.AddRange(this.debrisObject.GetComponents<Renderer>());
				this.highlighter.MeshRenderersToHighlight.AddRange(this.debrisObject.GetComponentsInChildren<Renderer>(true));
			}
		}

		/// <summary>
		/// Forwards to the building's slot handler; does nothing when no handler was found during
		/// initialisation.
		/// </summary>
		public void ShowSlot(List<string> occupantsName, int slotCount, bool updatePeopleOnly = false)
		{
			//call the BuildingAssignmentSlotHandler to show the slot
			if (this.SlotHandler != null)
			{
				Structure building = (Structure)this.worldObject;
				if (building != null)
				{
					this.SlotHandler.ShowSlot(building, occupantsName, slotCount, updatePeopleOnly);
				}
			}
		}

		public void HideSlot(bool bringBackOccupants)
		{
			//call the BuildingAssignmentSlotHandler to hide the slot
			if (this.SlotHandler != null)
			{
				this.SlotHandler.HideSlot(bringBackOccupants);
			}
		}

		public void InitializeSlot()
		{
			//call the BuildingAssignmentSlotHandler to initialize the slot
			if (this.SlotHandler != null)
			{
				this.SlotHandler.Initialize();
			}
		}

		public void ShowOccupants(List<string> occupant)
		{
			//call the BuildingAssignmentSlotHandler to initialize the occupants
			if (this.SlotHandler != null)
			{
				this.SlotHandler.ShowOccupnats(occupant);
			}
		}

		public void HideOccupants(List<string> occupant)
		{
			//call the BuildingAssignmentSlotHandler to hide the occupants
			if (this.SlotHandler != null)
			{
				this.SlotHandler.HideOccupants(occupant);
			}
		}

		/// <summary>
		/// Puts a refugee on the back highlight layer while the selected structure, or the cargo
		/// truck indicator's dummy structure when none is selected, is among the defenders found in
		/// the query area around it. Skipped in combat and in detailed people management at home; a
		/// hidden visual is always unhighlighted.
		/// </summary>
		private void UpdateHighlightLayerInHomeSite()
		{
			if(simulationManager.Mode == SimulationManager.SimMode.Combat)
				return;
			
			bool isInRange = false;
			WorldObject availableSelectedStructure = this.simulationManager.Mode == SimulationManager.SimMode.Home ? this.homeSiteManager.SelectedStructure : this.visitSiteManager.SelectedStructure;
			if(availableSelectedStructure == null)
			{
				CargoTruckSpaceIndicator cargoTruckIndicator = this.simulationManager.Mode == SimulationManager.SimMode.Home ? this.homeSiteManager.GetCargoTruckIndicator() : this.visitSiteManager.GetCargoTruckIndicator();				
				if(cargoTruckIndicator != null)
				{
					availableSelectedStructure = cargoTruckIndicator.DummyStructure; 
				}
			}
			
			//don't use normal highlighting functions if people management is active
            if(this.simulationManager.Mode == SimulationManager.SimMode.Home && this.peopleManagementManager.DetailManagementMode)
                return;
           
			//if this object is already hidden, do not enable highlighting before active this object
            if (!this.VisualObject.activeSelf) 
			{
				ToggleHighlightLayer(false);
				return;
			}
			
            Bounds2 searchBounds = new Bounds2(this.worldObject.Position, HighlightProximityDistance * Vec2.one);
			this.objectsNearby.Clear();
			// The quad tree fills the reused list with objects inside the bounds; a match against
			// the selected structure ends the scan early.
			this.world.DefenderQuadTree.Query(searchBounds, this.objectsNearby);
			for (int i = 0; i < this.objectsNearby.Count; i++)
			{
				var structure = this.objectsNearby[i];
                if(structure == availableSelectedStructure)
				{
					isInRange = true;
					break;
                }
			}

			this.ToggleHighlightLayer(isInRange, true);
		}

		/// <summary>
		/// Null when the visual has no SkillEffectHandler.
		/// </summary>
		public SkillEffectHandler GetSkillEffectHandler()
		{
			return this.skillEffectHandler;
		}
	}
}
