/*
 * Runs the attacker's war truck, a destructible mobile object that follows waypoints from its
 * WarTruckController. Each metre it moves costs Power. Update handles one frame in a fixed order:
 * weapon, then abilities, then base and controller updates, then movement and collisions, and
 * finally the arrival event. While moving, the truck either picks up eligible zombies in its hull
 * or shoves and stuns other free pawns. Picked-up zombies ride at the truck's position until the
 * catapult ability takes them through GetCurrentPassengersForCatapult, which empties the list. The
 * abilities and sub-abilities come from the attacker's user data and are triggered by name or type
 * through DoAbility and DoSubAbility.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.AI;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.World
{
    public class WarTruck : MobileObject
    {
        public const float EmbarkDistance = 0.5f;

        /// <summary>
        /// These constant names are looked up in static data. The paired defaults are passed as the
        /// fallback values for those lookups.
        /// </summary>
        private const string HitZombieStunTimeConstName = "HitZombieStunTime";
        private const float DefaultHitZombieStunTime = 5f;

        private const string ZombieWaitTimeConstName = "ReleasedZombieMaxWaitTime";
        private const float ReleasedZombieDefaultMaxWaitTime = 5f;

        private const string TruckPickUpDistanceFromCenterConstName = "TruckPickUpDistanceFromCenter";

        /// <summary>
        /// The ability code reads ZombieReleaseRadius when it scatters catapulted zombies. It reads
        /// ReleasedZombieMaxWaitTime as the upper bound of each released zombie's random wait.
        /// </summary>
        public float ZombieReleaseRadius;
        public float ZombieReleaseInterval;
        public float ReleasedZombieMaxWaitTime;

        /// <summary>
        /// Power drops by the distance moved times this value. A value of zero or below lets the
        /// truck move with no Power at all.
        /// </summary>
        private float powerConsumptionPerMeter;

        private float hitZombieStunTime;

        /// <summary>
        /// Holds the arrival state from the previous Update. Because it starts at true, no arrival
        /// event fires until the controller has first reported that it is not arrived.
        /// </summary>
        private bool arrived = true;
        
        /// <summary>
        /// This multiplier is set through SetTruckSpeedBonus. GetMoveSpeed applies it only when the
        /// truck is not being moved by input, and a value of 1 leaves the speed unchanged.
        /// </summary>
        private float truckMovementSpeedBonus = 1f; 

        public float Length { get; private set; }

        public float Width { get; private set; }

        public Weapon Weapon { get; private set; }

        public List<Pawn> PassengerZombies { get; private set; }
        public float Power { get; set; }
        public float MaxPower { get; private set; }

        /// <summary>
        /// Stays 0 unless a ZombieCatapult ability or SetZombiePassengerMax sets it. At 0,
        /// CanPickUpZombie is always false.
        /// </summary>
        public int MaxPassengerZombies { get; private set; }

        public bool AttractingZombies { get; set; }

        public Dictionary<string, WarTruckAbility> Abilities { get; private set; }
        public Dictionary<string, WarTruckSubAbility> SubAbilities { get; private set; }

        /// <summary>
        /// These services are resolved from the world engine's context on every access, not cached.
        /// </summary>
        private Context context => worldEngine.Context;
        private IStaticDataModel staticData => context.GetInstance<IStaticDataModel>(true);
        private ICombatEventHandler combatEventHandler => context.GetInstance<ICombatEventHandler>(true);
        private Core.AssignmentBonusManager assignmentBonusManager => context.GetInstance<Core.AssignmentBonusManager>(true);

        public WarTruck(WorldEngine worldEngine, string truckName) : base(worldEngine, truckName)
        {
            Destructable = true;
            Team = GameTeam.Attack;

            WarTruckData truckData = staticData.GetFirstDataComponent<WarTruckData>(truckName);

            Length = truckData.Length;
            Width = truckData.Width;
            baseSpeed = truckData.Speed;

            WeaponData weaponData = staticData.GetFirstDataComponent<WeaponData>(truckData.DefaultWeapon);
            Weapon = new Weapon(worldEngine, weaponData, null);

            // The controller must be assigned before Position is set, because the
            // WarTruckController property is a cast of Controller.
            Controller = new WarTruckController(worldEngine, this);
            Position = WarTruckController.TravelCorner;

            DataUtil.TryGetFloatConstantWithName(staticData, HitZombieStunTimeConstName,
                out hitZombieStunTime, DefaultHitZombieStunTime);
            DataUtil.TryGetFloatConstantWithName(staticData, ZombieWaitTimeConstName,
                out ReleasedZombieMaxWaitTime, ReleasedZombieDefaultMaxWaitTime);

            PassengerZombies = new List<Pawn>();
            // MaxPower is the truck's data power plus the attacker's assignment bonus, and Power
            // starts full. For example, data power 100 with a bonus of 20 gives MaxPower and Power
            // of 120.
            MaxPower = truckData.Power + assignmentBonusManager.GetTotalWarTruckPowerIncrease(worldEngine.AttackerUserData);
            Power = MaxPower;
            powerConsumptionPerMeter = truckData.PowerConsumptionPerMeter;
            ZombieReleaseRadius = truckData.ZombieReleaseRadius;
            ZombieReleaseInterval = truckData.ZombieReleaseInterval;

            Abilities = new Dictionary<string, WarTruckAbility>();
            SubAbilities = new Dictionary<string, WarTruckSubAbility>();

            AttractingZombies = true;
            // Each ability name in the attacker's data is matched against static data. A missing
            // name is only logged. A sub-ability is stored under its own EntityName, not under the
            // name of the ability that references it.
            for(int i = 0; i < worldEngine.AttackerUserData.Abilities.Count; i++)
            {
                string ability = worldEngine.AttackerUserData.Abilities[i];
                WarTruckAbilityData abilityData = staticData.GetFirstDataComponent<WarTruckAbilityData>(ability);
                if(abilityData != null)
                {
                    // If the same name is listed twice, Dictionary.Add throws on the second
                    // occurrence.
                    Abilities.Add(worldEngine.AttackerUserData.Abilities[i], new WarTruckAbility(worldEngine, abilityData));
                    if(!String.IsNullOrEmpty(abilityData.SubAbilityName ))
                    {
                        WarTruckSubAbilityData subAbilityData =staticData.GetFirstDataComponent<WarTruckSubAbilityData>(abilityData.SubAbilityName );
                        if( subAbilityData != null)
                        {
                            SubAbilities.Add(subAbilityData.EntityName, new WarTruckSubAbility(worldEngine, subAbilityData));
                        }
                    }

                    // When more than one catapult ability is listed, the last one in the list
                    // decides the passenger cap.
                    if(abilityData.AbilityType == WarTruckAbility.AbilityType.ZombieCatapult)
                    {
                        MaxPassengerZombies = abilityData.MaxZombies;
                    }
                }
                else
                {
                    logger.LogError("War truck ability not found with name " + ability);
                }
            }
        }

        /// <summary>
        /// The "as" cast yields null when Controller is not a WarTruckController.
        /// </summary>
        public WarTruckController WarTruckController
        {
            get { return Controller as WarTruckController; }
        }

        protected override Vec2 GetMoveWaypoint()
        {
            return WarTruckController.GetMoveWaypoint();
        }

        public override void Update(float deltaSeconds)
        {
            // Removing the truck does not return early, so the rest of this frame's update still
            // runs.
            if (Health <= 0)
            {
                worldEngine.World.RemoveWarTruck();
            }

            if(Weapon != null)
            {
                Weapon.Update(deltaSeconds);
                Weapon.UpdateReload(deltaSeconds);
            }

            IEnumerator<string> abilityEnum = Abilities.Keys.GetEnumerator();
            while (abilityEnum.MoveNext())
            {
                Abilities[abilityEnum.Current].Update(deltaSeconds);
            }

            base.Update(deltaSeconds);

            if (WarTruckController != null)
            {
                WarTruckController.Update(deltaSeconds);
            }

            if (!WarTruckController.Arrived())
            {
                // The truck moves only while Power remains or while movement costs nothing.
                if (Power > 0 || powerConsumptionPerMeter <= 0)
                {
                    Vec2 oldPosition = Position;
                    UpdatePosition(deltaSeconds);
                    // Passengers are kept at the truck's new position so they are in the right
                    // place when released.
                    for(int i = 0; i < PassengerZombies.Count; i++)
                    {
                        PassengerZombies[i].Position = Position;
                    }
                    // The frame's displacement is passed along as the distance to push pawns.
                    UpdateCollisions(Position - oldPosition);

                    if (Position != oldPosition)
                    {
                        // Example: moving 2 m at 3 power per metre removes 6 Power. The result is
                        // clamped at 0, and reaching exactly 0 with a positive cost ends the
                        // travel.
                        float distanceMoved = (Position - oldPosition).magnitude;
                        Power -= distanceMoved * powerConsumptionPerMeter;
                        Power = Math.Max(Power, 0);

                        if (Power == 0 && powerConsumptionPerMeter > 0)
                        {
                            WarTruckController.EndTravel();
                        }
                    }
                }
            }

            // The event fires only on the frame where the state changes from not arrived to
            // arrived.
            if (WarTruckController.Arrived() != arrived && WarTruckController.Arrived())
            {
                combatEventHandler.OnWarTruckArrived(Id);
            }

            arrived = WarTruckController.Arrived();
        }

        /// <summary>
        /// Returns a copy and clears the truck's own list, so the caller owns the returned zombies.
        /// A second call returns an empty list.
        /// </summary>
        public List<Pawn> GetCurrentPassengersForCatapult()
        {
            List<Pawn> passengers = new List<Pawn>(PassengerZombies);
            PassengerZombies.Clear();
            return passengers;
        }

        public bool IsFull()
        {
            return PassengerZombies.Count >= MaxPassengerZombies;
        }

        /// <summary>
        /// Capacity is not checked here; UpdateCollisions calls this only after CanPickUpZombie
        /// succeeds. The zombie is hidden, tied to the truck and stopped, and then the pickup event
        /// is raised.
        /// </summary>
        public void PickUpZombie(Pawn zombie)
        {
            PassengerZombies.Add(zombie);
            zombie.Visible = false;
            zombie.OccupyingObject = this;
            zombie.PawnController.NavManager.Stop();

            combatEventHandler.OnZombiePickedUp(zombie);
        }

        /// <summary>
        /// Lowering the cap below the current passenger count does not eject anyone. It only blocks
        /// further pickups.
        /// </summary>
        public void SetZombiePassengerMax(int count)
        {
            MaxPassengerZombies = count;
        }

        /// <summary>
        /// Execute runs only when CanExecute returns OK. An unknown name or a failed check is
        /// logged and returns false. Execute itself can still return false when the target is
        /// rejected.
        /// </summary>
        public bool DoAbility(string abilityName, Vec2 targetLocation)
        {
            if(Abilities.ContainsKey(abilityName) && Abilities[abilityName].CanExecute() == WarTruckAbility.AbilityExecuteState.OK)
            {
                return Abilities[abilityName].Execute(targetLocation);
            }
            else
            {
                logger.LogError("War truck does not have or cannot execute ability " + abilityName);
            }
            return false;
        }

        public void DoSubAbility(string abilityName, bool toggleOn)
        {
            if(SubAbilities.ContainsKey(abilityName))
            {
                SubAbilities[abilityName].Execute(toggleOn);
            }
            else
            {
                logger.LogError("War truck does not have " + abilityName);
            }
        }

        /// <summary>
        /// Toggles every sub-ability of the given type. If none match, nothing happens and nothing
        /// is logged.
        /// </summary>
        public void DoSubAbility(SubAbilityType abilityType, bool toggleOn)
        {
            Dictionary< string, WarTruckSubAbility >.Enumerator enuma = SubAbilities.GetEnumerator();
            while(enuma.MoveNext())
            {
                if(enuma.Current.Value.AbilityType == abilityType)
                {
                    enuma.Current.Value.Execute(toggleOn);
                }
            }
        }

        /// <summary>
        /// A zombie can board only if it is on the attack team, was not spawned by the user, and
        /// there is room below MaxPassengerZombies.
        /// </summary>
        public bool CanPickUpZombie(Pawn zombie)
        {
            return zombie.Team == GameTeam.Attack && !zombie.IsSpawnedByUser &&
                   PassengerZombies.Count < MaxPassengerZombies;
        }

        /// <summary>
        /// Gathers nearby pawns from the attacker quad tree using a box sized from twice the larger
        /// of Width and Length. It then tests each pawn against the truck's rectangle, oriented
        /// along its last movement direction.
        /// </summary>
        private void UpdateCollisions(Vec2 deltaMovement)
        {
            List<Pawn> pawnsCollidingWithTankTreads = new List<Pawn>();

            List<WorldObject> objectsAroundTruck = new List<WorldObject>(20);
            float maybeCollisionRadius = Math.Max(Width, Length);
            worldEngine.World.AttackerQuadTree.Query(new Bounds2(Position, Vec2.one * maybeCollisionRadius * 2), objectsAroundTruck);
            for(int i = 0; i < objectsAroundTruck.Count; i++)
            {
                if(objectsAroundTruck[i].IsPawn())
                {
                    Pawn pawn = objectsAroundTruck[i] as Pawn;
                    // Only free pawns are considered: those not inside another object and carrying
                    // no passengers.
                    if(pawn.OccupyingObject == null && pawn.Passengers.Count == 0)
                    {
                        pawnsCollidingWithTankTreads.Add(pawn);
                    }
                }
            }

            // The perpendicular of the movement direction is the truck's side axis. It builds the
            // rectangle's width and chooses which way a pawn is pushed.
            Vec2 start = LastMovedDirection.GetPerpendicular();

            Vec2 halfFrontLast = LastMovedDirection * (Length / 2f);
            Vec2 halfSideLast = start * Width / 2f;
            // Example: with Length 4, the front edge is 2 ahead of Position and this line is 1.5
            // ahead. centerCorners therefore spans the front 0.5 units of the hull across its full
            // width.
            Vec2 halfPickupLast = LastMovedDirection * ((Length / 2f) - 0.5f);

            // The corners are listed in order around the full hull, which IsPointWithinVerts
            // requires.
            List<Vec2> hitboxCorners = new List<Vec2>
            {
                Position + halfFrontLast + halfSideLast,
                Position + halfFrontLast - halfSideLast,
                Position - halfFrontLast - halfSideLast,
                Position - halfFrontLast + halfSideLast
            };

            List<Vec2> centerCorners = new List<Vec2>
            {
                Position + halfFrontLast + halfSideLast,
                Position + halfFrontLast - halfSideLast,
                Position + halfPickupLast - halfSideLast,
                Position + halfPickupLast + halfSideLast
            };

            float pawnPushSpeed = deltaMovement.magnitude;

            float truckPickUpDistanceFromCenter;
            // The constant is looked up on every collision pass. A warning is logged when it is
            // missing.
            if (!DataUtil.TryGetFloatConstantWithName(staticData, TruckPickUpDistanceFromCenterConstName, out truckPickUpDistanceFromCenter, 0.8f))
            {
                logger.LogWarning("Could not get constant for truck pick up distance from center: " + TruckPickUpDistanceFromCenterConstName);
            }

            for (int i = 0; i < pawnsCollidingWithTankTreads.Count; i++)
            {
                if (IsPointWithinVerts(pawnsCollidingWithTankTreads[i].Position, hitboxCorners))
                {
                    if(CanPickUpZombie(pawnsCollidingWithTankTreads[i]))
                    {
                        PickUpZombie(pawnsCollidingWithTankTreads[i]);
                    }
                    else
                    {
                        // A pawn in the front strip is carried forward by the truck's
                        // displacement. If that would put it on a grid square holding a structure,
                        // the pawn is skipped for this frame, with no side push and no stun.
                        if (IsPointWithinVerts(pawnsCollidingWithTankTreads[i].Position, centerCorners))
                        {
                            Vec2 newPosition = pawnsCollidingWithTankTreads[i].Position + deltaMovement;
                            bool isStructure = worldEngine.World.NavGrid.GetGridSquareContainingPosition(newPosition).OccupyingStructure != null;
                            if (isStructure)
                            {
                                continue;
                            }                            
                            pawnsCollidingWithTankTreads[i].Position = newPosition;
                        }
                        // The sign of the pawn's offset along the side axis picks the push
                        // direction. Example: the truck moved 1 m and the pawn is on the positive
                        // side, so it is pushed 0.3 along the side axis.
                        float dotWithTruckPerp = Vec2.Dot(pawnsCollidingWithTankTreads[i].Position - Position, start);
                        float dir = dotWithTruckPerp < 0f ? -1f : 1f;
                        pawnsCollidingWithTankTreads[i].Position += start * (dir*pawnPushSpeed*0.3f);

                        // The pawn's navigation and scripted behaviour are cleared before the wait
                        // is queued, so it stays still for hitZombieStunTime seconds.
                        pawnsCollidingWithTankTreads[i].PawnController.NavManager.Stop();
                        pawnsCollidingWithTankTreads[i].PawnController.ClearScriptedBehaviour();
                        pawnsCollidingWithTankTreads[i].PawnController.AddOneTimeBehaviour(new WaitBehaviour(worldEngine, hitZombieStunTime));

                        combatEventHandler.OnPawnStunned(pawnsCollidingWithTankTreads[i], hitZombieStunTime);
                    }
                }
            }
        }

        /// <summary>
        /// For each edge, this checks which side of the edge the point lies on. It returns false as
        /// soon as one edge gives a different side from the previous edge. This holds only for
        /// convex polygons whose vertices are listed in a consistent order around the shape.
        /// </summary>
        private bool IsPointWithinVerts(Vec2 point, List<Vec2> verts)
        {
            bool firstLine = true;
            bool clockwise = true;
            for (int i = 0; i < verts.Count; i++)
            {
                int i_1 = (i + 1) % verts.Count;
                bool isClockwise = !Vec2.IsLeft(verts[i_1] - verts[i], point - verts[i_1]);
                if(!firstLine && isClockwise != clockwise)
                {
                    return false;
                }
                firstLine = false;
                clockwise = isClockwise;
            }
            return true;
        }

        public override bool IsWartruck()
        {
            return true;
        }

        public override bool IsAttackable()
        {
            return false;
        }

        /// <summary>
        /// The stored value is used as a plain multiplier, not a percentage: 1 means normal speed.
        /// </summary>
        public void SetTruckSpeedBonus(float speedSlowPercentage)
        {
            truckMovementSpeedBonus = speedSlowPercentage;
        }

        /// <summary>
        /// Example: base speed 5 with a bonus of 1.5 gives 7.5 while auto-driving. Under input
        /// control the result stays 5.
        /// </summary>
        protected override float GetMoveSpeed()
        {
            float speedMultiplier = 1.0f;
            if (WarTruckController == null || WarTruckController.MovingByInput == false)
            {
                speedMultiplier *= truckMovementSpeedBonus;
            }

            return base.GetMoveSpeed() * speedMultiplier;
        }
    }
}
