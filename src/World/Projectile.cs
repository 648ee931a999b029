/*
 * Moves a weapon's shot in a straight line from the attacker toward a fixed target point at the
 * weapon's projectile speed. When the next step would reach or pass the target, the shot snaps
 * there and hands itself to the weapon's impact handler, and that arrival is also the removal
 * condition.
 */
using System;

namespace Obbenor.Game.World
{
    public class Projectile : CombatProcessable
    {
        float speed;

        public Projectile(WorldObject attacker, Vec2 targetPosition, Weapon weapon)
        {
            SourceLocation = attacker.Position;
            Position = SourceLocation;
            Destination = targetPosition;
            // The direction is fixed at creation, so the projectile does not follow a moving
            // target.
            this.travelDirection = (Destination - SourceLocation).normalized;
            speed = weapon.ProjectileSpeed;
            Attacker = attacker;
            SourceWeapon = weapon;
            FiresStraight = weapon.ProjectileFiresStraight;
            FinishingHeight = weapon.ProjectileFinishingHeight;
            RandomTargetPositionInArea = weapon.RandomTargetPositionInArea;
        }

        public Vec2 Position { get; private set; }
        public WorldObject Attacker { get; private set; }
        public Weapon SourceWeapon { get; private set; }
        public Vec2 SourceLocation { get; private set; }
        public Vec2 Destination { get; private set; }

        public bool FiresStraight { get; private set; }
        public float FinishingHeight { get; private set; }
        public bool RandomTargetPositionInArea { get; private set; }

        public Vec2 travelDirection { get; private set; }

        public override void Update(float deltaSeconds)
        {
            if (ShouldBeRemoved()) return;
            float distance = speed * deltaSeconds;

            // If it's going past the target, just have the projectile impact there and remove it instead.
            if ((Destination - Position).sqrMagnitude < Math.Pow(distance, 2.0f))
            {
                Position = Destination;
                SourceWeapon.OnProjectileImpact(this);
                return;
            }

            // Just move the projectile in the direction it's supposed to travel in.
            Vec2 addedDisplacement = distance * travelDirection;

            Position += addedDisplacement;
        }

        public override bool ShouldBeRemoved()
        {
            // Exact equality holds only after the snap in Update, which also turns further Update
            // calls into no-ops.
            return Position == Destination;
        }

        public override float GetDestroyTime()
        {
            return 0.0f;
        }
    }
}
