/*
 * Base for world objects that move toward a waypoint each frame. Subclasses supply the waypoint
 * and the base speed, and the controller's behaviour multiplier scales that speed. UpdatePosition
 * steps the position toward the waypoint and stops on it instead of overshooting. Rooted objects
 * don't move, and the flying and rooted flags are only set from outside through their setters.
 */
using System;

namespace Obbenor.Game.World
{
    public abstract class MobileObject : WorldObject
    {
        protected float baseSpeed;

        public MobileObject(WorldEngine worldEngine, string entityName, string id = null, UserSpawnAttributes spawnAttributes = null)
            : base(worldEngine, entityName, id, spawnAttributes)
        {
            LastMovedDirection = Vec2.east;
            IsFlying = false;
            IsRooted = false;
        }

        public Vec2 LastMovedDirection
        {
            get;
            set;
        }

        public bool IsFlying
        {
            get;
            private set;
        }

        public bool IsRooted
        {
            get;
            private set;
        }

        protected abstract Vec2 GetMoveWaypoint();

        protected virtual float GetMoveSpeed()
        {
            // Without a controller the multiplier is 1, so the speed equals baseSpeed.
            return (this.baseSpeed * (this.Controller != null ? this.Controller.BehaviourSpeedMultiplier : 1f));
        }

        public float GetBaseSpeed()
        {
            return this.baseSpeed;
        }

        public bool IsSlow()
        {
            // True when the controller multiplier lowers the speed, for example a base of 4 times
            // 0.5 gives 2, which is below 4.
            return GetMoveSpeed() < GetBaseSpeed();
        }

        public void SetFlying(bool flying)
        {
            IsFlying = flying;
        }

        public void SetRooted(bool rooted)
        {
            IsRooted = rooted;
        }

        protected void UpdatePosition(float deltaSeconds)
        {
            if (IsRooted)
            {
                return;
            }

            Vec2 target = this.GetMoveWaypoint();

            Vec2 toTarget = target - this.Position;

            float distance = this.GetMoveSpeed() * deltaSeconds;
            Vec2 dir = toTarget.normalized;

            // Squared lengths are compared to avoid a square root. With speed 2 and delta 0.5 the
            // step is 1, so a target 0.8 away is reached exactly, while one 3 away is approached
            // by 1.
            if (toTarget.sqrMagnitude < Math.Pow(distance, 2))
            {
                this.Position = target;
            }
            else
            {
                Vec2 offset = dir * distance;
                this.Position += offset;
            }

            // Keeps the last facing when the object already stands on its target or its speed is
            // zero.
            if (dir != Vec2.zero && distance > 0f)
            {
                this.LastMovedDirection = dir;
            }
        }
    }
}
