/*
 * Steers the war truck within the L-shaped region where x is at most TravelCorner.x or y is at
 * most TravelCorner.y, with the corner two units below and left of the building minimum point.
 * Destinations are snapped into that region, and a route that would cut across the corner goes by
 * way of the corner first; GetMoveWaypoint and Arrived expose the current target. In automatic
 * mode during combat, Update picks the nearest zombie outside the buildable area that is not
 * already a passenger every ThinkInterval, while manual requests take precedence until the truck
 * arrives. EndTravel freezes the truck and refuses later requests.
 */
namespace Obbenor.Game.AI
{
    using System.Collections.Generic;
    using Core;
    using IOC;
    using World;
    using Util;

    public class WarTruckController : AiController
    {
        private const float MinDistFromTravelBounds = 2f;

        /// <summary>
        /// Compared as squared lengths: being within 0.2 units of a point (squared distance below
        /// 0.04) counts as arrived.
        /// </summary>
        private const float ArrivalThreshold = 0.2f;

        private const float ThinkInterval = 0.5f;

        /// <summary>
        /// Margin so positions within half a unit of the corner lines are not treated as beyond
        /// them.
        /// </summary>
        private const float SmallDistance = 0.5f;

        /// <summary>
        /// Intermediate target, either TravelCorner or the destination; GetMoveWaypoint swaps it
        /// for the destination once it is reached.
        /// </summary>
        private Vec2 wayPoint;
        private Vec2 destination;

        private WarTruck warTruck;

        /// <summary>
        /// Set only by EndTravel and never cleared here; once true, MoveToClosestPoint ignores
        /// every request.
        /// </summary>
        private bool travelEnded;
        private bool moveAutomatically;

        /// <summary>
        /// Zombie chosen by the last automatic pick; cleared by manual requests and by StopMoving.
        /// </summary>
        private Pawn targetToMove;

        private float thinkTime;

        public WarTruckController(WorldEngine worldEngine, WarTruck warTruck)
            : base(worldEngine, warTruck)
        {
            this.warTruck = warTruck;
            TravelCorner = worldEngine.World.ClampVectorToWorld(worldEngine.GetBuildingMinPoint() - Vec2.one * 2f);
            wayPoint = TravelCorner;
            destination = TravelCorner;
        }

        private Context context { get { return this.worldEngine.Context; } }
        private ILoggerHandler logger { get { return this.context.GetInstance<ILoggerHandler>(); } }

        public Vec2 TravelCorner { get; private set; }
        public bool MovingByInput { get; private set; }

        private bool ArrivedAt(Vec2 target)
        {
            return (warTruck.Position - target).sqrMagnitude < ArrivalThreshold * ArrivalThreshold;
        }

        public bool Arrived()
        {
            bool arrived = ArrivedAt(destination);
            if (arrived)
            {
                MovingByInput = false;
            }

            return arrived;
        }

        public Vec2 GetMoveWaypoint()
        {
            if (ArrivedAt(wayPoint))
            {
                wayPoint = destination;
            }

            return wayPoint;
        }

        public void MoveToClosestPoint(Vec2 requestedDestination, bool automaticMovement = false)
        {
            if (travelEnded)
            {
                return;
            }

            requestedDestination = this.worldEngine.World.ClampVectorToWorld(requestedDestination);

            // Only points beyond the corner on both axes are moved, onto whichever corner line is
            // closer. With the corner at (0,0), a request for (3,5) becomes (0,5) and (6,2)
            // becomes (6,0); a tie such as (4,4) snaps y.
            if (requestedDestination.x > TravelCorner.x)
            {
                if (requestedDestination.y > TravelCorner.y)
                {
                    // Target is closer to the corner on x, snap x to the corner
                    if (requestedDestination.x - TravelCorner.x < requestedDestination.y - TravelCorner.y)
                    {
                        requestedDestination.x = TravelCorner.x;
                    }
                    // Otherwise snap y to the corner
                    else
                    {
                        requestedDestination.y = TravelCorner.y;
                    }
                }
            }

            destination = requestedDestination;

            // If from wartruck to vec2 should passes the buildable area,
            // Check the line with the corner of buildable area and
            // Decide about where the point should be.
            if (warTruck.Position.x > TravelCorner.x + SmallDistance && destination.y > TravelCorner.y
                || warTruck.Position.y > TravelCorner.y + SmallDistance && destination.x > TravelCorner.x)
            {
                Vec2 direction = (destination - warTruck.Position).normalized;
                // xWhereCrossCorner holds the y value the straight path reaches at x =
                // TravelCorner.x. Truck at (5,0), corner (0,0), destination (0,5): direction is
                // (-0.707, 0.707), the value is 5, above 0.5, so the truck heads for the corner
                // first.
                float xWhereCrossCorner = ((TravelCorner.x - warTruck.Position.x) / direction.x) * direction.y + warTruck.Position.y;

                // Passes the diagonal
                if (xWhereCrossCorner > TravelCorner.y + SmallDistance)
                {
                    wayPoint = TravelCorner;
                }
                else
                {
                    wayPoint = destination;
                }
            }
            else
            {
                wayPoint = destination;
            }

            // Manual requests take over: MovingByInput pauses automatic thinking until Arrived
            // clears it, and the automatic target is dropped.
            if (!automaticMovement)
            {
                MovingByInput = true;
                targetToMove = null;
            }
        }

        public void EndTravel()
        {
            travelEnded = true;
            // Destination and waypoint become the current position, so Arrived is true at once and
            // GetMoveWaypoint returns the spot where the truck already is.
            destination = warTruck.Position;
            wayPoint = warTruck.Position;
        }

        public override void Update(float deltaSeconds)
        {
            base.Update(deltaSeconds);

            // Automatic mode only acts once combat has started; a manual trip pauses it and
            // restarts the think countdown.
            if (moveAutomatically && worldEngine.IsCombatStarted())
            {
                if (MovingByInput)
                {
                    thinkTime = 0f;
                    return;
                }

                thinkTime += deltaSeconds;

                bool isTruckFull = warTruck.IsFull();

                // Reaching a chosen zombie with room left forces an immediate new pick; a full
                // truck stops and does no thinking.
                if (targetToMove != null &&  Arrived() && !isTruckFull)
                {
                    thinkTime = ThinkInterval;
                }
                else if (isTruckFull)
                {
                    thinkTime = 0;
                    StopMoving();
                    return;
                }

                if (thinkTime >= ThinkInterval)
                {
                    thinkTime = 0f;
                    ThinkClosestZombie();
                }
            }
        }

        public void MoveToZombieAutomatically(bool turnOn)
        {
            bool isCombatStarted = worldEngine.IsCombatStarted();
            // Changing from disabled to enabled
            if (turnOn && turnOn != moveAutomatically && isCombatStarted && !warTruck.IsFull())
            {
                MovingByInput = false;
                ThinkClosestZombie();
            }
            else if (turnOn && !isCombatStarted)
            {
                // Enabled before combat: priming thinkTime makes the first Update after combat
                // starts pick a target at once.
                thinkTime = ThinkInterval;
            }
            // Disabled
            else if (!turnOn)
            {
                StopMoving();
            }

            moveAutomatically = turnOn;
        }

        private void ThinkClosestZombie()
        {
            // The search box runs from the world's bottom-left corner to half a unit inside the
            // building minimum point on each axis.
            Vec2 max = worldEngine.GetBuildingMinPoint();
            max.x -= SmallDistance;
            max.y -= SmallDistance;

            Vec2 min = new Vec2(-worldEngine.World.SizeX / 2f, -worldEngine.World.SizeY / 2f);

            List<Pawn> outsideZombies = worldEngine.ZombieManager.GetOutsideZombies(max, min);
            Pawn targetPawn = null;
            // Zombies already riding in the truck are removed by Id, walking backwards so RemoveAt
            // does not skip entries.
            for (int i = 0; i < warTruck.PassengerZombies.Count; i++)
            {
                Pawn targettingZombie = warTruck.PassengerZombies[i];
                for (int j = outsideZombies.Count - 1; j >= 0; j--)
                {
                    if (targettingZombie.Id == outsideZombies[j].Id)
                    {
                        outsideZombies.RemoveAt(j);
                    }
                }
            }

            // If no candidate remains, targetToMove keeps its previous value and no move is
            // requested.
            if (outsideZombies.Count > 0)
            {
                float distance = float.MaxValue;
                for (int i = 0; i < outsideZombies.Count; i++)
                {
                    Pawn outsideZombie = outsideZombies[i];
                    float newDistance = (warTruck.Position - outsideZombie.Position).sqrMagnitude;

                    if (newDistance < distance)
                    {
                        targetPawn = outsideZombie;
                        distance = newDistance;
                    }
                }

                if (targetPawn != null)
                {
                    MoveToClosestPoint(targetPawn.Position, true);
                }

                targetToMove = targetPawn;
            }
        }

        private void StopMoving()
        {
            // Only automatic movement is cancelled; a trip requested by input keeps going.
            if (!MovingByInput)
            {
                destination = warTruck.Position;
                wayPoint = warTruck.Position;
                targetToMove = null;
            }
        }
    }
}
