/*
 * Tracks a single truck pawn through its visit to the site. SpawnIcecreamTruck spawns it at a
 * random outside entrance, and OnSpawnedIcecreamTruck then sends it inward toward the paired
 * inside entrance. DismissIcecreamTruck later sends it back out through the pair nearest its
 * position, and Update reports once its health has dropped to zero. The inside and outside
 * entrance arrays from SetEntrance are read as pairs by index, so SetEntrance must come before
 * spawning or dismissing. The truck reference is only filled when the spawn manager's callback
 * runs, so dismissing, destroying and releasing zombies at the truck act on it only after that.
 */
using Obbenor.Game.IOC;
using System;
using Obbenor.Game.Util;
using Obbenor.Game.Data;
using Obbenor.Game.AI;


namespace Obbenor.Game.World
{
    public class IcecreamTruckManager
    {
        /// <summary>
        /// Raised from Update once the tracked truck's health is seen at exactly zero. It is not
        /// raised when SpawnIcecreamTruck replaces a truck, because that clears the reference
        /// first.
        /// </summary>
        public Action OnIcecreamTruckDestroyed;
        private const float ReleaseOffset = -1f;
        private const float ReleaseSpreadRadius = 0f;
        /// <summary>
        /// Paired with outsideEntrances by index, so entry i inside belongs to entry i outside. The
        /// inside array therefore needs at least as many entries as the outside one.
        /// </summary>
        private Vec2[] insideEntrances;
        private Vec2[] outsideEntrances;
        private WorldEngine worldEngine;
        /// <summary>
        /// Null until the spawn callback delivers the pawn, and null again after its death is
        /// reported or a new spawn replaces it.
        /// </summary>
        private Pawn icecreamTruckPawn;
        /// <summary>
        /// Set when the exit behaviour is queued and cleared when a new truck arrives, so a truck
        /// is dismissed only once.
        /// </summary>
        private bool dismissingIcecreamTruck;
        /// <summary>
        /// Chosen in SpawnIcecreamTruck and read later in OnSpawnedIcecreamTruck, which runs only
        /// when the spawn completes.
        /// </summary>
        private int entranceIndex;

        public IcecreamTruckManager(WorldEngine worldEngine)
        {
            this.worldEngine = worldEngine;
            this.dismissingIcecreamTruck = false;
        }

        private static Context context
        {
            get { return MainContext.Instance; }
        }

        private ApoRandom rand
        {
            get { return context.GetInstance<ApoRandom>(); }
        }

        public void SetEntrance(Vec2[] insideEntrances, Vec2[] outsideEntrances)
        {
            this.insideEntrances = insideEntrances;
            this.outsideEntrances = outsideEntrances;
        }
        public void Update(float deltaSeconds)
        {
            // Health is compared with exactly 0f, the value DestroyIcecreamTruck sets, so a
            // destroyed truck is reported on the next Update. Clearing the reference before
            // invoking the event keeps it from firing twice.
            if (icecreamTruckPawn != null && icecreamTruckPawn.Health == 0f)
            {
                icecreamTruckPawn = null;
                if (OnIcecreamTruckDestroyed != null)
                {
                    OnIcecreamTruckDestroyed();
                }
            }
        }

        public bool SpawnIcecreamTruck(SpawnManager.SpawnedCallback spawnedCallback)
        {
            // Any existing truck is killed and forgotten here, so Update never raises
            // OnIcecreamTruckDestroyed for it.
            if (icecreamTruckPawn != null)
            {
                icecreamTruckPawn.Health = 0f;
                icecreamTruckPawn = null;
            }
            // Returning false means nothing was spawned, even though any previous truck is already
            // gone.
            if (outsideEntrances == null || outsideEntrances.Length == 0)
            {
                return false;
            }
            if (insideEntrances == null || insideEntrances.Length == 0)
            {
                return false;
            }
            // A fresh System.Random picks the entrance here, not the shared ApoRandom used for
            // releasing zombies.
            Random rand = new System.Random();
            entranceIndex = rand.Next(0, outsideEntrances.Length);
            Vec2 spawnPosition = outsideEntrances[entranceIndex];
            string dataName = DataUtil.GetAdvertisementTruckDataName();
            // Delegates run in the order they were combined, so OnSpawnedIcecreamTruck records the
            // pawn and queues its entry behaviour before the caller's callback sees it.
            spawnedCallback = new SpawnManager.SpawnedCallback(OnSpawnedIcecreamTruck) + spawnedCallback;
            this.worldEngine.SpawnManager.SpawnPawn(dataName, dataName, spawnPosition, WorldObject.GameTeam.Defense, spawnedCallback);
            return true;
        }

        private void OnSpawnedIcecreamTruck(WorldObject worldObject)
        {
            this.icecreamTruckPawn = (Pawn)worldObject;
            // The true flag, with the inside then outside position of the chosen pair, drives the
            // truck from its outside spawn point into the site.
            this.icecreamTruckPawn.PawnController.AddOneTimeBehaviour(new ComingInOutSiteBeaviour(worldEngine, true, insideEntrances[entranceIndex], outsideEntrances[entranceIndex]));
            this.dismissingIcecreamTruck = false;
        }

        public void DismissIcecreamTruck()
        {
            if (this.icecreamTruckPawn == null || this.dismissingIcecreamTruck)
            {
                return;
            }
            Vec2 nearestExitPosition; Vec2 nearestGlobalExitPosition;
            GetNearestExitPositionIndex(icecreamTruckPawn.Position, out nearestExitPosition, out nearestGlobalExitPosition);

            // The same behaviour with false and the nearest pair sends the truck back out of the
            // site.
            this.icecreamTruckPawn.PawnController.AddOneTimeBehaviour(new ComingInOutSiteBeaviour(worldEngine, false, nearestExitPosition, nearestGlobalExitPosition));
            this.dismissingIcecreamTruck = true;
        }

        public void DestroyIcecreamTruck()
        {
            if (this.icecreamTruckPawn == null)
            {
                return;
            }
            this.icecreamTruckPawn.Health = 0f;
            this.icecreamTruckPawn.PawnController.AttackTarget = null;
        }

        /// <summary>
        /// Linear scan of the inside entrances by squared distance, which needs no square root to
        /// compare. The strict &lt; keeps the lower index on ties. Example: a truck at (0,0) with
        /// inside entrances (3,0), (0,2) and (-2,0) gives 9, 4 and 4, so index 1 wins. At least one
        /// inside entrance is required.
        /// </summary>
        private void GetNearestExitPositionIndex(Vec2 position, out Vec2 insidePosition, out Vec2 outSidePosition)
        {
            int nearestIndex = 0;
            float distance = (insideEntrances[0] - position).sqrMagnitude;

            for (int i = 1; i < insideEntrances.Length; i++)
            {
                float newDistance = (insideEntrances[i] - position).sqrMagnitude;
                if (newDistance < distance)
                {
                    nearestIndex = i;
                    distance = newDistance;
                }
            }

            insidePosition = insideEntrances[nearestIndex];
            outSidePosition = outsideEntrances[nearestIndex];

        }

        /// <summary>
        /// The tracked truck must exist, because its position is read directly. Each of the count
        /// pawns is spawned separately, and a count of 0 spawns none.
        /// </summary>
        public void SpawnSiteZombiesOfTruck(string pawnEntityName, int count, SpawnManager.SpawnedCallback callback)
        {
            Vec2 position = this.icecreamTruckPawn.Position;
            for (int i = 0; i < count; ++i)
            {
                // The formula (r − 0.5) × 2 × R maps a value r in 0..1 onto −R..R on each axis.
                // With ReleaseSpreadRadius at 0, every pawn lands exactly on the truck's position.
                float x = (rand.NextFloat() - 0.5f) * 2f * ReleaseSpreadRadius;
                float y = (rand.NextFloat() - 0.5f) * 2f * ReleaseSpreadRadius;
                Vec2 offset = new Vec2(x, y);
                this.worldEngine.SpawnManager.SpawnPawn(pawnEntityName, null, position + offset, WorldObject.GameTeam.Defense, callback);
            }
        }

        public bool IsDismissingTruck()
        {
            return dismissingIcecreamTruck;
        }
    }
}
