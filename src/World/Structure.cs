/*
 * Models a placed structure in the world simulation. It reads its static data once, during
 * construction, to set footprint, tags, flags, weapon, loudspeaker and occupant cap, then places
 * saved or newly spawned pawns inside it. Update counts down a disable timer, ticks the weapon and
 * loudspeaker, heals in Home mode and drives the controller, whose attack path turns the turret
 * through UpdateAttack before firing. Pawns are held in three lists (assigned occupants,
 * residents, invaders): Occupy adds and hides them, and Abandon removes them, places them near the
 * edge and unhides queued residents. Destruction dazes every occupant, expels all three lists and
 * may spawn a replacement structure.
 */
using System;
using System.Collections.Generic;

using Obbenor.Game.AI;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;

using UnityEngine;

namespace Obbenor.Game.World {
	public class Structure : WorldObject {
		private const float DefaultAttractTime = 15.0f;
		private const string BuildingAttractTimeConstName = "BuildingAttractTime";

		private const string ZombieLeaveDelayConstName = "ZombieLeaveDelay";
		private const string BuildingDestructionDelayConstName = "BuildingDestructionDelay";
		private const string BuildingDestroyedDazeTimeConstName = "BuildingDestroyedDazeTime";
		private const float DefaultOccupantDazeTime = 4.0f;

		// This is the proportion of the space of the building that the people can be spawned in, so they dont clip into the edge of the structure
		private const float StructureStandingProportion = 0.7f;
		/// <summary>
		/// Starting and target turret angle in degrees for structures with a DefenceWeapon;
		/// UpdateAttack keeps angles in the 0 to 360 range.
		/// </summary>
		private const float DefaultRotation = 270.0f;
		private const float RadiusFromEachSlot = 0.7f;

		public List<CurrencyAmount> ContainedResources;
		public List<StructureTag> Tags { get; protected set; }

		public Loudspeaker AttachedLoudspeaker;

		/// <summary>
		/// Time stamp and random choice for the next errand, one pair for assigned and one for
		/// unassigned; ResetErrandRefugee rewrites a pair together.
		/// </summary>
		public DateTime LastAssignedRefugeeErrandTime;
		public int NextAssignedRefugeeErrandChoice;
		public DateTime LastUnassignedRefugeeErrandTime;
		public int NextUnassignedRefugeeErrandChoice;

		public bool IsBlocking { get; private set; }
		public bool IsSightBlocking { get; private set; }
		public bool IsAttachedToNeighbours { get; private set; }

		/// <summary>
		/// Null when no controller was made or the controller is of another type, since the as cast
		/// yields null.
		/// </summary>
		public StructureController StructureController { get { return Controller as StructureController; } }

		public int GridSizeX { get; private set; }
		public int GridSizeY { get; private set; }

		public Weapon DefenceWeapon { get; set; }
		public float RotationDegreesPerSecond { get; private set; }
		public float CurrentRotation { get; private set; }
		public float TargetRotation { get; set; }

		public string SpawnStructureOnDestruction { get; private set; }

		public List<Pawn> AssignedOccupants { get; private set; }
		public int InitialOccupantCount { get; private set; }
		/// <summary>
		/// Cap on visible residents for quarantine stations; every other structure gets -1, which
		/// UpdateVisibleResident treats as no limit.
		/// </summary>
		public int MaxOccupantCount { get; private set; }
		public List<Pawn> Residents { get; private set; }
		public List<Pawn> Invaders { get; private set; }
		public int MaxInvaders { get; private set; }

		public float TimeToFlee { get; private set; }
		public float TimeLeftUntilFlee { get; private set; }

		public float TotalTimeToAttract { get; private set; }
		public float TimeLeftToAttract { get; private set; }

		public int OccupantUnderAttackIndex { get; private set; }
		public float PowerReward { get; private set; }

		public float DisabledTimeRemaining { get; private set; }

		public bool IsUnderConstruction { get; private set; }

		private readonly System.Random sysRand = new System.Random();

		public bool HasEntrancePosition { get; private set; }

		public AudioDataType DestroyedSound { get; private set; }

		public PeopleAbilityCategory Category { get; protected set; }
		public int SlotCount { get; protected set; }

		public bool SafeFromAttack { get; private set; }

		public Structure(WorldEngine worldEngine, Vec2 position, string structureName, GameTeam team, string id, UserSpawnAttributes spawnAttributes = null) : base(worldEngine, structureName, id, spawnAttributes) {
			Position = position;
			Team = team;
			ContainedResources = new List<CurrencyAmount>();
			AssignedOccupants = new List<Pawn>();
			Residents = new List<Pawn>();
			Invaders = new List<Pawn>();
			TimeLeftToAttract = 1.0f;
			TotalTimeToAttract = 1.0f;

			// Runs inside the constructor, so an override executes before any derived constructor
			// body; the lists created above must already exist because the occupant loops add to
			// them.
			InitializeStructureFromStaticData(structureName, id, spawnAttributes);
			// Errand stamps are only seeded in Home mode; in other modes the four errand fields
			// keep their default values.
			if (worldEngine.Mode == WorldEngine.SimMode.Home) {
				ResetErrandRefugee(true);
				ResetErrandRefugee(false);
			}
		}

		/// <summary>
		/// Each service property resolves through the Context on every access rather than caching
		/// the instance.
		/// </summary>
		private Context context { get { return worldEngine.Context; } }
		private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }
		private TimerManager timerManager { get { return context.GetInstance<TimerManager>(true); } }
		private ApoRandom rand { get { return context.GetInstance<ApoRandom>(true); } }
		private ICombatEventHandler gameEventHandler { get { return context.GetInstance<ICombatEventHandler>(true); } }
		private IWorldEventHandler worldEventHandler { get { return context.GetInstance<IWorldEventHandler>(true); } }
		private LockManager lockManager { get { return context.GetInstance<LockManager>(true); } }
		private AssignmentManager assignmentManager { get { return context.GetInstance<AssignmentManager>(true); } }

		/// <summary>
		/// Stamps the current local time and draws a fresh random choice for either the assigned or
		/// the unassigned errand pair, leaving the other pair untouched.
		/// </summary>
		public void ResetErrandRefugee(bool assigned) {
			if (assigned) {
				LastAssignedRefugeeErrandTime = DateTime.Now;
				NextAssignedRefugeeErrandChoice = rand.Next();
			}
			else {
				LastUnassignedRefugeeErrandTime = DateTime.Now;
				NextUnassignedRefugeeErrandChoice = rand.Next();
			}
		}

		protected virtual void InitializeStructureFromStaticData(string structureName, string id, UserSpawnAttributes spawnAttributes = null) {
			var data = staticData.GetFirstDataComponent<StructureData>(structureName);
			// The false argument allows AssignmentData to be absent; then Category and SlotCount
			// keep their defaults, so SlotCount stays 0.
			var assignmentData = staticData.GetFirstDataComponent<AssignmentData>(structureName, false);
			if (assignmentData != null) {
				Category = assignmentData.AssignmentCategory;
				SlotCount = assignmentManager.GetTotalSlotCount(worldEngine.SiteUserData, id);
			}
			// Tags must be filled before the two cached flags below, which IsWall and IsBuilding
			// return without recomputing.
			Tags = new List<StructureTag>(data.Tags);
			cachedIsWall = this.HasTag(StructureTag.Wall);
			cachedIsBuilding = !this.HasAnyTag(StructureTag.Nature, StructureTag.Wall, StructureTag.Trap, StructureTag.Decoration);
			IsBlocking = data.IsBlocking;
			IsSightBlocking = data.IsSightBlocking;
			IsAttachedToNeighbours = data.IsAttachedToNeighbours;
			if (spawnAttributes != null) {
				if (spawnAttributes.ResourceContent != null) {
					for (var i = 0; i < spawnAttributes.ResourceContent.Count; i++) {
						ContainedResources.Add(new CurrencyAmount(spawnAttributes.ResourceContent[i]));
					}
				}
				IsUnderConstruction = spawnAttributes.UnderConstruction;
			}

			GridSizeX = data.GridSizeX;
			GridSizeY = data.GridSizeY;
			Visible = data.StartVisible;

			SpawnStructureOnDestruction = data.SpawnStructureOnDestruction;
			Destructable = data.IsDestructable;
			if (!string.IsNullOrEmpty(data.DefenceWeapon)) {
				var weaponData = staticData.GetFirstDataComponent<WeaponData>(data.DefenceWeapon);
				var spawnWeapon = (spawnAttributes != null) ? spawnAttributes.WeaponAttributes : null;
				DefenceWeapon = new Weapon(worldEngine, weaponData, spawnWeapon);
				CurrentRotation = DefaultRotation;
				TargetRotation = DefaultRotation;
				RotationDegreesPerSecond = data.RotationDegreesPerSecond;
			}

			var loudspeakerData = staticData.GetFirstDataComponent<LoudspeakerData>(structureName, false);
			if (loudspeakerData != null) {
				// Combat mode or a structure without spawn attributes gets no trigger radius
				// change; otherwise WeaponAttributes must be present on the spawn attributes.
				var triggerAreaDelta = (worldEngine.Mode == WorldEngine.SimMode.Combat || spawnAttributes == null) ? 0 : spawnAttributes.WeaponAttributes.TriggerRadiusDelta;
				AttachedLoudspeaker = new Loudspeaker(loudspeakerData, triggerAreaDelta);
			}

			// Only buildings and traps get a StructureController, and not while an upgrade timer
			// runs for this id; without one, Update never drives attacks and StructureController
			// stays null.
			if ((IsBuilding() || this.HasTag(StructureTag.Trap)) && !(timerManager.IsBuildingUpgrading(worldEngine.SiteUserData, id))) {
				Controller = new StructureController(worldEngine, this, structureName);
			}

			// MaxOccupantCount has to be set before the occupant loops below, because Occupy
			// compares Residents.Count against it to decide visibility.
			if (this.HasTag(StructureTag.QuarantineStation)) {
				var quarantineData = staticData.GetFirstDataComponent<QuarantineStationData>(structureName);
				MaxOccupantCount = quarantineData.MaximumCapacity;
			}
			else {
				MaxOccupantCount = -1;
			}

			// Counts the saved passengers or residents, whether or not they are later found or
			// spawned.
			InitialOccupantCount = spawnAttributes != null ? spawnAttributes.PassengersOrResidents.Count : 0;
			MaxInvaders = data.MaxZombieInvaders;

			TimeToFlee = data.TimeToFlee;
			TimeLeftUntilFlee = TimeToFlee;
			PowerReward = data.PowerReward;

			DestroyedSound = data.DestroyedSound;

			if (spawnAttributes != null) {
				// Snapshot of pawns already in the world, used to match saved ids; a match is
				// placed directly and a miss is spawned at Position and placed in the spawn
				// callback.
				var allPawns = new List<Pawn>();
				var enumerator = worldEngine.World.GetPawns();
				while (enumerator.MoveNext()) {
					allPawns.Add(enumerator.Current);
				}

				for (var i = 0; i < spawnAttributes.PassengersOrResidents.Count; i++) {
					var pawn = allPawns.Find(p => p.Id == spawnAttributes.PassengersOrResidents[i].Id);
					// Missing residents are spawned; found ones are placed unless their
					// ObsessAboutQS flag is set, in which case they are left where they are.
					if (pawn == null) {
						worldEngine.SpawnManager.SpawnPawn(spawnAttributes.PassengersOrResidents[i].Name, spawnAttributes.PassengersOrResidents[i].Id, Position, Team, newObject => {
							Occupy(newObject as Pawn, false);
						});
					}
					else if (!pawn.ObsessAboutQS) {
						Occupy(pawn, false);
					}
				}

				// Assignees are skipped only for a quarantine station in Combat mode; elsewhere
				// they become assigned occupants, which Occupy hides.
				if (!this.HasTag(StructureTag.QuarantineStation) || worldEngine.Mode != WorldEngine.SimMode.Combat) {
					for (var i = 0; i < spawnAttributes.Assignees.Count; i++) {
						var pawn = allPawns.Find(p => p.Id == spawnAttributes.Assignees[i].Id);
						if (pawn == null) {
							worldEngine.SpawnManager.SpawnPawn(spawnAttributes.Assignees[i].Name, spawnAttributes.Assignees[i].Id, Position, Team, newObject => {
								Occupy(newObject as Pawn, true);
							});
						}
						else {
							Occupy(pawn, true);
						}
					}
				}

				// Refugees are placed outside Combat mode only, as residents through the narrower
				// OccupyForQS scatter.
				if (worldEngine.Mode != WorldEngine.SimMode.Combat) {
					for (var i = 0; i < spawnAttributes.Refugees.Count; i++) {
						var pawn = allPawns.Find(p => p.Id == spawnAttributes.Refugees[i].Id);
						if (pawn == null) {
							worldEngine.SpawnManager.SpawnPawn(spawnAttributes.Refugees[i].Name, spawnAttributes.Refugees[i].Id, Position, Team, newObject => {
								OccupyForQS(newObject as Pawn, false);
							});
						}
						else {
							OccupyForQS(pawn, false);
						}
					}
				}
			}

			// In Combat mode a SpawnArea structure spawns PawnCount pawns of its PawnType, each at
			// a random offset up to GridSize times WorldToPosition on each axis, on the team its
			// data names.
			if (this.HasTag(StructureTag.SpawnArea) && worldEngine.Mode == WorldEngine.SimMode.Combat) {
				var spawnAreaData = staticData.GetFirstDataComponent<SpawnAreaData>(Name, true);
				float spawnMaxDistanceX = GridSizeX * GameConstants.WorldToPosition;
				float spawnMaxDistanceY = GridSizeY * GameConstants.WorldToPosition;
				for (int i = 0; i < spawnAreaData.PawnCount; i++) {
					Vec2 spawnPosition = Position + new Vec2((rand.NextFloat() * 2.0f - 1.0f) * spawnMaxDistanceX, (rand.NextFloat() * 2.0f - 1.0f) * spawnMaxDistanceY);
					WorldObject.GameTeam team = (spawnAreaData.Team == SpawnAreaData.SpawnTeam.Attack) ? GameTeam.Attack : GameTeam.Defense;
					worldEngine.SpawnManager.SpawnPawn(spawnAreaData.PawnType, null, spawnPosition, team);
				}
			}

			// Center means no entrance, so the offset stays zero and GetEntrancePosition returns
			// Position. Otherwise the direction is scaled by half the footprint per axis; for a 4
			// by 2 footprint the x part is multiplied by 2 and the y part by 1.
			HasEntrancePosition = data.EntrancePosition != StructureData.CardinalPosition.Center;
			if (HasEntrancePosition) {
				var offset = GetVectorForCardinal(data.EntrancePosition);
				offset.x *= 0.5f * data.GridSizeX;
				offset.y *= 0.5f * data.GridSizeY;

				entranceOffset = offset;
			}
			SafeFromAttack = data.SafeFromAttack;
		}

		private Vec2 entranceOffset = new Vec2();
		public Vec2 GetEntrancePosition() {
			return Position + entranceOffset;
		}

		private bool cachedIsBuilding;
		/// <summary>
		/// The cached flag excludes Nature, Wall, Trap and Decoration tags; passing false also
		/// excludes quarantine stations.
		/// </summary>
		public bool IsBuilding(bool includeQuarantineStations = true) {
			return cachedIsBuilding && (includeQuarantineStations || !this.HasTag(StructureTag.QuarantineStation));
		}

		public bool IsCargoTruck() {
			return this.HasTag(StructureTag.CargoTruck);
		}

		private bool cachedIsWall;
		public bool IsWall() {
			return cachedIsWall;
		}

		public override bool IsDisabled() {
			// A structure counts as disabled while DisabledTimeRemaining is above zero; Update
			// counts it down after a Disable call until it rests at or below zero.
			return DisabledTimeRemaining > 0;
		}

		/// <summary>
		/// True once any contained currency has a positive amount; an empty list gives false.
		/// </summary>
		public bool HasResource() {
			for (int i = 0; i < ContainedResources.Count; ++i) {
				if (ContainedResources[i].Amount > 0) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Two distinct structures count as the same when both are attached to neighbours,
		/// regardless of where they stand.
		/// </summary>
		public bool IsSameStructure(Structure otherStructure) {
			return (this == otherStructure || (IsAttachedToNeighbours && otherStructure.IsAttachedToNeighbours));
		}

		/// <summary>
		/// The disable timer counts down first, so a structure whose timer reaches zero this frame
		/// lets its controller run in the same Update.
		/// </summary>
		public override void Update(float deltaSeconds) {
			if (DisabledTimeRemaining > 0.0f) {
				DisabledTimeRemaining -= deltaSeconds;
			}

			// Disable the weapon if structure hasn't been created
			bool isWeaponActive = (DefenceWeapon != null) && !IsUnderConstruction;
			// The weapon updates, reloads and prepares even while the structure is disabled; only
			// the controller step at the end is gated on the timer.
			if (isWeaponActive) {
				DefenceWeapon.Update(deltaSeconds);
				DefenceWeapon.UpdateReload(deltaSeconds);
				if (DefenceWeapon.IsPreparing) {
					DefenceWeapon.UpdatePrepare(deltaSeconds);
				}
			}

			if (AttachedLoudspeaker != null && AttachedLoudspeaker.IsActive) {
				AttachedLoudspeaker.Tick(deltaSeconds);
			}

			// Home-mode healing runs only while damaged; UpdateHomeSiteRecovery clamps at
			// MaxHealth.
			if (Health < MaxHealth && worldEngine.Mode == WorldEngine.SimMode.Home) {
				UpdateHomeSiteRecovery(deltaSeconds);
			}
			base.Update(deltaSeconds);

			// The controller runs only when not disabled and either a weapon on a finished
			// structure or a loudspeaker is present.
			if (Controller != null && ((DisabledTimeRemaining <= 0.0f && isWeaponActive) || (DisabledTimeRemaining <= 0 && AttachedLoudspeaker != null))) {
				Controller.Update(deltaSeconds);
			}
		}

		/// <summary>
		/// Clamps the point into the axis-aligned footprint box, half GridSize on each side of
		/// Position. With Position (10,10), GridSizeX 2 and origin x 15, x clamps to 11; a point
		/// inside the box comes back unchanged.
		/// </summary>
		public override Vec2 GetClosestPointOnObject(Vec2 originPoint) {
			float halfGridX = (GridSizeX * 1.0f) / 2.0f;
			float clampX = MathUtil.Clamp(originPoint.x, this.Position.x - halfGridX, this.Position.x + halfGridX);

			float halfGridY = (GridSizeY * 1.0f) / 2.0f;
			float clampY = MathUtil.Clamp(originPoint.y, this.Position.y - halfGridY, this.Position.y + halfGridY);

			return new Vec2(clampX, clampY);
		}

		/// <summary>
		/// Living structures count as attackable only when they are buildings or walls.
		/// </summary>
		public override bool IsAttackable() {
			return IsAlive() && (IsBuilding() || IsWall());
		}

		/// <summary>
		/// Dazing happens before ExpelEveryone so every pawn is still in the lists being walked;
		/// the daze time comes from a named constant, falling back to 4 seconds.
		/// </summary>
		public void OnStructureDestroyed() {
			float structureDestroyedDazeTime;
			DataUtil.TryGetFloatConstantWithName(staticData, BuildingDestroyedDazeTimeConstName, out structureDestroyedDazeTime, DefaultOccupantDazeTime);

			var occupantLists = GetOccupantLists();
			for (int i = 0; i < occupantLists.Count; ++i) {
				for (int j = 0; j < occupantLists[i].Count; ++j) {
					occupantLists[i][j].Daze(structureDestroyedDazeTime);
				}
			}
			ExpelEveryone();

			// If there is a structure to spawn on destruction, spawn it on the current tile
			if (!string.IsNullOrEmpty(SpawnStructureOnDestruction)) {
				worldEngine.SpawnManager.SpawnStructure(SpawnStructureOnDestruction, string.Empty, Position, null, true);
			}
		}

		/// <summary>
		/// Uses the full footprint for the scatter; OccupyForQS shrinks it.
		/// </summary>
		public void Occupy(Pawn occupant, bool isAssigned) {
			Occupy(occupant, isAssigned, GridSizeX, GridSizeY);
		}
		
		/// <summary>
		/// Places the pawn at a random point in the middle 70 percent of the footprint: each offset
		/// is (r - 0.5) times the span, so with gridSizeX 4 the x offset falls within plus or minus
		/// 1.4 grid cells times WorldToPosition.
		/// </summary>
		public void Occupy(Pawn occupant, bool isAssigned, float gridSizeX, float gridSizeY) {
			float spawnMaxDistanceX = gridSizeX * StructureStandingProportion * GameConstants.WorldToPosition;
			float spawnMaxDistanceY = gridSizeY * StructureStandingProportion * GameConstants.WorldToPosition;
			float positionOffsetX = (rand.NextFloat() - 0.5f) * spawnMaxDistanceX;
			float positionOffsetY = (rand.NextFloat() - 0.5f) * spawnMaxDistanceY;
			occupant.Position = Position + new Vec2(positionOffsetX, positionOffsetY);

			// The pawn stays visible only as an unassigned resident of a quarantine station still
			// below its cap. The count is taken before the Add, so with a cap of 3 the first three
			// residents show and the fourth is hidden.
			if (isAssigned || !this.HasTag(StructureTag.QuarantineStation) || Residents.Count >= MaxOccupantCount) {
				occupant.Visible = false;
			}
			occupant.OccupyingObject = this;
			if (isAssigned) {
				AssignedOccupants.Add(occupant);
			}
			else {
				Residents.Add(occupant);
			}
		}

		/// <summary>
		/// Scales the footprint by 2/3 before Occupy's 0.7 proportion, so the scatter covers about
		/// 47 percent of each side.
		/// </summary>
		public void OccupyForQS(Pawn occupant, bool isAssigned) {
			Occupy(occupant, isAssigned, GridSizeX * 2 / 3.0f, GridSizeY * 2 / 3.0f);
		}

		/// <summary>
		/// DamagePct and the tower abilities dereference DefenceWeapon, so such entries require a
		/// structure that has one.
		/// </summary>
		public void SetBonusInCombat(List<RefugeeAbilityData> refugeeAbilityDataList, List<RefugeeLegendaryAbilityData> refugeeLegendaryAbilityDataList) {
			for (var i = 0; i < refugeeAbilityDataList.Count; i++) {
				var refugeeAbilityData = refugeeAbilityDataList[i];
				switch (refugeeAbilityData.Type) {
					case RefugeeAbilityType.DamagePct:
						DefenceWeapon.SetBonusDamageInCombat(refugeeAbilityData.Value);
						break;
					// Raising MaxHealth and Health by the same value keeps the missing amount
					// unchanged, so plundered resources stay the same.
					case RefugeeAbilityType.BuildingHP:
						MaxHealth += refugeeAbilityData.Value;
						Health += refugeeAbilityData.Value;
						break;
				}
			}
			
			for (var i = 0; i < refugeeLegendaryAbilityDataList.Count; i++) {
				var refugeeLegendaryAbilityData = refugeeLegendaryAbilityDataList[i];
				// Legendary abilities apply only when their BuildingWhereActive equals this
				// structure's base entity name as LockManager derives it.
				if (refugeeLegendaryAbilityData.BuildingWhereActive == lockManager.GetBaseEntityName(Name)) {
					switch (refugeeLegendaryAbilityData.Type) {
						case RefugeeAbilityType.DefenceTowerMaxRange:
							DefenceWeapon.ApplyMaxRangeModificationInCombat(refugeeLegendaryAbilityData.Value);
							break;
						case RefugeeAbilityType.DefenceTowerMaxTargets:
							DefenceWeapon.ApplyMaxTargetsModificationInCombat(refugeeLegendaryAbilityData.Value);
							break;
						case RefugeeAbilityType.DefenceTowerBuffSpeedBonus:
							DefenceWeapon.ApplySpeedSlowModificationInCombat(refugeeLegendaryAbilityData.Value);
							break;
						case RefugeeAbilityType.DefenceTowerSplashArea:
							DefenceWeapon.ApplySplashAreaModificationInCombat(refugeeLegendaryAbilityData.Value);
							break;
						case RefugeeAbilityType.DefenceTowerTriggerRadius:
							// The trigger radius change needs a loudspeaker and is dropped without
							// one.
							if (AttachedLoudspeaker != null) {
								AttachedLoudspeaker.TriggerArea += refugeeLegendaryAbilityData.Value;
							}
							break;
					}

				}
			}
		}

		/// <summary>
		/// Returns a new outer list that holds the live inner lists, so removing from an inner list
		/// changes the structure's own occupants.
		/// </summary>
		public List<List<Pawn>> GetOccupantLists() {
			return new List<List<Pawn>> { AssignedOccupants, Residents, Invaders };
		}

		/// <summary>
		/// How many occupants can be put in this structure. Includes residents and non-residents
		/// </summary>
		public int GetFreeSlots() {
			// SlotCount minus all three lists; it goes negative when more pawns are held than
			// slots, for example 0 slots with one invader gives -1.
			int occupantSlots = (SlotCount - AssignedOccupants.Count - Residents.Count - Invaders.Count);
			return occupantSlots;
		}

		/// <summary>
		/// With setAtEdge false the pawn stays where it stands; otherwise it moves to a point on
		/// the footprint edge.
		/// </summary>
		public void Abandon(Pawn occupant, bool setAtEdge = true) {
			if (setAtEdge) {
				occupant.Position = GetViablePositionAroundEdge();
			}
			occupant.Visible = true;
			occupant.OccupyingObject = null;

			// Removes the pawn from the first list that holds it; a pawn absent from every list is
			// still unhidden, detached and reported.
			var occupantLists = GetOccupantLists();
			for (int i = 0; i < occupantLists.Count; ++i) {
				if (occupantLists[i].Contains(occupant)) {
					occupantLists[i].Remove(occupant);
					break;
				}
			}
			
			//QS can become visible when an Invader is expelled from the building
			UpdateVisibleResident();

			// Add to the WorldEngine.AttackableDefenders
			var worldEngineDefenders = worldEngine.AttackableDefenders;
			// Keeps the same pawn from being added twice to the engine's defender list.
			if (!worldEngineDefenders.Contains(occupant)) {
				worldEngineDefenders.Add(occupant);
			}

			worldEventHandler.OnAbandon(this, occupant);
		}

		public bool HasResident(Pawn occupant) {
			return Residents.Contains(occupant);
		}

		/// <summary>
		/// Picks a random point on the footprint's perimeter: one axis at plus or minus half the
		/// size, the other uniform across that side, both scaled by WorldToPosition. A point
		/// outside the world's half-size minus half a WorldToPosition is retried; the 101st
		/// out-of-range candidate ends the loop and is returned as is.
		/// </summary>
		public Vec2 GetViablePositionAroundEdge() {
			Vec2 potentialBounceOffPosition = Vec2.zero;
			int maxAttempts = 100;

			//stupid workaround to ensure warzombie never tries to path outside of the world
			Vec2 origin = Position + potentialBounceOffPosition;

			while (true) {
				//popping out of the side, randomly decide whether to go out the N/S side or the E/W side
				if (rand.Next(2) == 1) {
					//pop out N/S
					//x is +0.5 or -0.5 * gridsize
					//y is r(0 to 1) * gridsize
					potentialBounceOffPosition.x = (2 * rand.Next(2) - 1) * GridSizeX * 0.5f * GameConstants.WorldToPosition;
					potentialBounceOffPosition.y = (rand.NextFloat() * 2.0f - 1.0f) * GridSizeY * 0.5f * GameConstants.WorldToPosition;
				}
				else {
					//pop out E/W
					//y is +0.5 or -0.5 * gridsize
					//x is r(0 to 1) * gridsize
					potentialBounceOffPosition.x = (rand.NextFloat() * 2.0f - 1.0f) * GridSizeX * 0.5f * GameConstants.WorldToPosition;
					potentialBounceOffPosition.y = (2 * rand.Next(2) - 1) * GridSizeY * 0.5f * GameConstants.WorldToPosition;
				}

				origin = Position + potentialBounceOffPosition;
				var borderMinPoint = worldEngine.GetBuildingMinPoint() + Vec2.one * 0.25f;

				// Except for walls, an axis at or below the building min point plus 0.25 is
				// mirrored to the opposite side; for example an x offset of -1 becomes +1.
				if (origin.x <= borderMinPoint.x || origin.y <= borderMinPoint.y) {
					if (!this.HasTag(StructureTag.Wall)) {
						if (origin.x <= borderMinPoint.x) {
							potentialBounceOffPosition.x *= -1f;
						}

						if (origin.y <= borderMinPoint.y) {
							potentialBounceOffPosition.y *= -1f;
						}

						origin = Position + potentialBounceOffPosition;
					}
				}

				if (Math.Abs(origin.x) > worldEngine.World.SizeX / 2.0f - GameConstants.WorldToPosition / 2.0f ||
						Math.Abs(origin.y) > worldEngine.World.SizeY / 2.0f - GameConstants.WorldToPosition / 2.0f)
				{
					if (maxAttempts-- <= 0)
						break;
				}
				else
					break;
			}
			return Position + potentialBounceOffPosition;
		}

		/// <summary>
		/// The caller's ignore list is not used; the base check gets a new list holding only this
		/// structure.
		/// </summary>
		public override bool HasClearLineToTarget(WorldObject target, List<Structure> structuresToIgnore = null) {
			//we are calling the version that takes a list simply to return a new list for other cases (mainly Pawn.Update())
			return base.HasClearLineToTarget(target, new List<Structure> { this });
		}

		public override float GetEffectiveSightRange() {
			if (DefenceWeapon != null) {
				return DefenceWeapon.MaxRange;
			}
			else {
				return 0;
			}
		}

		/// <summary>
		/// Plunder is the first matching currency amount times the missing health fraction, with
		/// negative health counted as zero. With 1000 stored, MaxHealth 200 and Health 50 this
		/// gives 750, while GetRemainedResource returns the other 250.
		/// </summary>
		public float GetPlunderedResource(Currency currency) {
			float plunderValue = 0;
			float currentHealth = (Health > 0.0f ? Health : 0.0f);
			for (int i = 0; i < ContainedResources.Count; ++i) {
				if (ContainedResources[i].Currency == currency) {
					plunderValue = ContainedResources[i].Amount * ((MaxHealth - currentHealth) / MaxHealth);
					break;
				}
			}
			return plunderValue;
		}

		/// <summary>
		/// Uses the same clamped health as GetPlunderedResource, so the two results sum to the
		/// stored amount.
		/// </summary>
		public float GetRemainedResource(Currency currency) {
			float remainedValue = 0;
			float currentHealth = (Health > 0.0f ? Health : 0.0f);
			for (int i = 0; i < ContainedResources.Count; ++i) {
				if (ContainedResources[i].Currency == currency) {
					remainedValue = ContainedResources[i].Amount * (currentHealth / MaxHealth);
					break;
				}
			}
			return remainedValue;
		}

		/// <summary>
		/// Overwrites the amount of the first entry with the same currency; if none matches, the
		/// passed object itself is appended, so later changes to it show up here.
		/// </summary>
		public void ResetContainedResource(CurrencyAmount currencyAmount) {
			var isContained = false;
			for (int i = 0; i < ContainedResources.Count; ++i) {
				if (ContainedResources[i].Currency == currencyAmount.Currency) {
					ContainedResources[i].Amount = currencyAmount.Amount;
					isContained = true;
					break;
				}
			}

			// In case a structure comes without containing any resource due to some reasons
			// e.g. Scientist Lab in home base
			if (!isContained) {
				ContainedResources.Add(currencyAmount);
			}
		}

		/// <summary>
		/// A new call overwrites the remaining time rather than adding to it; the loudspeaker
		/// radius reset and the attack stop happen at once.
		/// </summary>
		public void Disable(float durationSeconds, Weapon weapon) {
			if (AttachedLoudspeaker != null) {
				AttachedLoudspeaker.ResetLoudspeakerRadius();
			}
			// Structures that never got a controller (walls, nature) have no attack to stop.
			StructureController?.StopAttack();
			DisabledTimeRemaining = durationSeconds;

			gameEventHandler.OnBuildingDisabled(this, durationSeconds, weapon);
		}

		public override bool IsStructure() {
			return true;
		}

		/// <summary>
		/// Order is assignees, then invaders, then residents. Residents are not moved to the edge
		/// here, and in Combat a quarantine station's residents are killed unless
		/// killQuarantinedResidents is false.
		/// </summary>
		public void ExpelEveryone(bool killQuarantinedResidents = true) {
			ExpelSurvivingAssignees();
			ExpelZombies();
			ExpelResidents(false, killQuarantinedResidents);
		}

		/// <summary>
		/// True only when under construction and the upgrade timer for this id targets this
		/// structure's own Name; a missing timer gives false.
		/// </summary>
		public bool IsNewStructureUnderConstruction() {
			if (IsUnderConstruction) {
				var timerEvent = timerManager.GetBuildingUpgradeTimer(worldEngine.SiteUserData, Id);
				if (timerEvent == null) {
					return false;
				}

				return timerEvent.TargetOfEvent == Name;
			}
			return false;
		}

		/// <summary>
		/// Turns toward TargetRotation along the shorter arc, then fires only once aligned. From
		/// 350 to 10 the arcs are 20 and 340, so it turns positive: at 90 degrees per second and
		/// 0.1 seconds it moves to 359, then wraps to 8, then snaps to 10 because 2 is below 9.
		/// </summary>
		protected override void UpdateAttack(float deltaSeconds) {
			if (CurrentRotation != TargetRotation) {
				float rotation = (CurrentRotation > TargetRotation ? TargetRotation + (360 - CurrentRotation) : TargetRotation - CurrentRotation);
				float otherRotation = (CurrentRotation > TargetRotation ? CurrentRotation - TargetRotation : CurrentRotation + (360 - TargetRotation));
				float sign = rotation < otherRotation ? 1.0f : -1.0f;
				float rotationToPerform = rotation < otherRotation ? rotation : otherRotation;
				float rotationCanPerform = RotationDegreesPerSecond * deltaSeconds;
				if (rotationToPerform < rotationCanPerform) {
					CurrentRotation = TargetRotation;
				}
				else {
					// Adding 360 before the modulo keeps a negative step from giving a negative
					// angle; 5 minus 9 becomes 356.
					CurrentRotation = (CurrentRotation + (rotationCanPerform * sign) + 360) % 360;
				}
			}
			if (CurrentRotation == TargetRotation && Controller != null && Controller.AttackTarget != null && Controller.ActiveWeapon != null) {
				Controller.ActiveWeapon.Attack(this, Controller.AttackTarget);
			}
		}

		/// <summary>
		/// Each Abandon removes index 0, which ends the loop. In Combat the PowerReward is granted
		/// and reported even when no assignee was inside.
		/// </summary>
		private void ExpelSurvivingAssignees() {
			while (AssignedOccupants.Count > 0) {
				Abandon(AssignedOccupants[0]);
			}

			if (worldEngine.Mode == WorldEngine.SimMode.Combat) {
				var warTruck = worldEngine.World.GetWarTruck();
				if (warTruck != null) {
					warTruck.Power += PowerReward;
				}

				gameEventHandler.OnPowerWon(Position, PowerReward);
			}
		}

		private void ExpelZombies() {
			while (Invaders.Count > 0) {
				Abandon(Invaders[0]);
			}
		}

		/// <summary>
		/// In Combat a quarantine station's residents are killed in place, not moved to the edge,
		/// when killing is requested. The pawn reference is kept before Abandon because Abandon
		/// removes it from Residents.
		/// </summary>
		private void ExpelResidents(bool setAtBorder = true, bool killQuarantinedResidents = true) {
			var shouldKillQuarantinedResidents = killQuarantinedResidents && this.HasTag(StructureTag.QuarantineStation) && worldEngine.Mode == WorldEngine.SimMode.Combat;
			while (Residents.Count > 0) {
				var bossController = Residents[0];
				Abandon(Residents[0], setAtBorder && !shouldKillQuarantinedResidents);
				if (shouldKillQuarantinedResidents) {
					bossController.Health = 0;
				}
			}
		}

		/// <summary>
		/// Returns an unscaled direction; diagonals are the sum of two axes, and Center or any
		/// unlisted value gives zero.
		/// </summary>
		private Vec2 GetVectorForCardinal(StructureData.CardinalPosition cardPos) {
			Vec2 north = Vec2.north;
			Vec2 east = Vec2.east;
			switch (cardPos) {
				case StructureData.CardinalPosition.North: return north;
				case StructureData.CardinalPosition.East: return east;
				case StructureData.CardinalPosition.South: return -north;
				case StructureData.CardinalPosition.West: return -east;
				case StructureData.CardinalPosition.NorthEast: return east + north;
				case StructureData.CardinalPosition.SouthEast: return -north + east;
				case StructureData.CardinalPosition.SouthWest: return -north - east;
				case StructureData.CardinalPosition.NorthWest: return north - east;
				default:
				case StructureData.CardinalPosition.Center: return Vec2.zero;
			}
		}

		/// <summary>
		/// Looks up the recovery data each tick. RecoveredHealthPerSecondPct is a percent of
		/// MaxHealth: with 2 and MaxHealth 500 it heals 10 per second, so 5 for a 0.5 second step,
		/// capped at MaxHealth.
		/// </summary>
		private void UpdateHomeSiteRecovery(float dt) {
			var data = staticData.GetFirstDataComponent<StructureRecoveryData>(Name);
			var percentHPRecoveredPerSecond = data.RecoveredHealthPerSecondPct;
			var actualHPRecoveredPerSecond = (percentHPRecoveredPerSecond * MaxHealth) / 100.0f;
			var hpRecovered = actualHPRecoveredPerSecond * dt;
			Health = Math.Min(Health + hpRecovered, MaxHealth);
		}

		private void UpdateVisibleResident() {
			// Runs after someone leaves. It unhides hidden residents in list order until
			// MaxOccupantCount are visible. It is skipped for the -1 "no limit" value and when
			// residents are fewer than the cap, as then none is hidden.
			if (MaxOccupantCount > 0 && Residents.Count >= MaxOccupantCount) {
				var visibleResidentCount = 0;
				for (int i = 0; i < Residents.Count; i++) {
					if (Residents[i].Visible) {
						visibleResidentCount++;
					}
				}
				var k = 0;
				// Bounded by k, so it stops after one pass even if too few hidden residents
				// remain.
				while (visibleResidentCount < MaxOccupantCount) {
					if (k >= Residents.Count) {
						break;
					}

					if (Residents[k].Visible == false) {
						Residents[k].Visible = true;
						visibleResidentCount++;
					}
					k++;
				}
			}
		}

		/// <summary>
		/// Tries up to 20 random points within 3 units of Position on each axis, using the
		/// instance's own System.Random. It keeps the first point inside the building bounds whose
		/// nav grid square holds no structure, and falls back to the entrance position if none
		/// passes.
		/// </summary>
		public Vec2 GetOccupantScatterLocation() {
			Vec2 position = GetEntrancePosition();
			var borderMinPoint = worldEngine.GetBuildingMinPoint();
			for (var i = 0; i < 20; i++) {
				var randomEnemyPosition = Position + new Vec2((float)(sysRand.NextDouble() * 2 - 1) * 3f, (float)(sysRand.NextDouble() * 2 - 1) * 3f);
				if (randomEnemyPosition.x > borderMinPoint.x + 1f &&
						randomEnemyPosition.y > borderMinPoint.y + 1f &&
						randomEnemyPosition.x < worldEngine.World.SizeX / 2 &&
						randomEnemyPosition.y < worldEngine.World.SizeY / 2 &&
						worldEngine.World.NavGrid.GetGridSquareContainingPosition(randomEnemyPosition, true).OccupyingStructure == null) {
					position = randomEnemyPosition;
					break;
				}
			}

			return position;
		}

		/// <summary>
		/// Takes over the other structure's list objects themselves, so both structures then share
		/// the same Residents and AssignedOccupants lists; Invaders are not moved.
		/// </summary>
		public void MoveStructurePawns(Structure structure) {
			Residents = structure.Residents;
			AssignedOccupants = structure.AssignedOccupants;
		}

		/// <summary>
		/// HPReachHalf fires only for non-wall defence structures and only on the hit that crosses
		/// 50 percent downward: with MaxHealth 100, 55 to 45 fires, but 45 to 30 does not.
		/// </summary>
		public override void TakeDamage(float damageAmount) {
			var prevHealth = Health;
			base.TakeDamage(damageAmount);
			if (Team == GameTeam.Defense && !this.HasTag(StructureTag.Wall) && Health / MaxHealth < 0.5f && prevHealth / MaxHealth >= 0.5f) {
				gameEventHandler.HPReachHalf(this);
			}
		}
	}
}
