/*
 * Serializable record of site damage: structures with remaining health, walls by position with
 * health, grid squares where zombies died, and transporter start and end points. Each Vec2 is
 * copied into the plain Position struct so it serializes as two floats, and ToVec2 turns it back.
 * All four lists start empty, and InitNullFields restores any that a deserializer left null, so
 * code can iterate them without null checks.
 */
using Obbenor.Game.World;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class SiteRecoveryData
    {
        /// <summary>
        /// Two-float mirror of Vec2 so positions serialize as plain x and y fields.
        /// </summary>
        [Serializable]
        public struct Position
        {
            public Position(Vec2 pos)
            {
                x = pos.x;
                y = pos.y;
            }

            public float x;
            public float y;

            public Vec2 ToVec2()
            {
                return new Vec2(x, y);
            }
        }

        public List<SiteRecoveryStructure> StructureData = new List<SiteRecoveryStructure>();
        public List<SiteRecoveryWall> WallData = new List<SiteRecoveryWall>();
        public List<SiteRecoveryZombie> ZombieData = new List<SiteRecoveryZombie>();
        public List<SiteRecoveryTransporter> TransporterData = new List<SiteRecoveryTransporter>();

        /// <summary>
        /// Needed after deserialization: JSON holding an explicit null for a list replaces the
        /// initializer's empty list with null.
        /// </summary>
        public void InitNullFields()
        {
            if (StructureData == null)
            {
                StructureData = new List<SiteRecoveryStructure>();
            }

            if (WallData == null)
            {
                WallData = new List<SiteRecoveryWall>();
            }

            if (ZombieData == null)
            {
                ZombieData = new List<SiteRecoveryZombie>();
            }

            if (TransporterData == null)
            {
                TransporterData = new List<SiteRecoveryTransporter>();
            }
        }
    }

    [Serializable]
    public class SiteRecoveryStructure
    {
        public string StructureId;
        public float RemainingHealth;
        public SiteRecoveryStructure(string structureId, float remainingHealth)
        {
            this.StructureId = structureId;
            // Negative health is clamped to 0, so -12.5 is stored as 0; positive values pass
            // through unchanged.
            this.RemainingHealth = Math.Max(0, remainingHealth);
        }
    }

    [Serializable]
    public class SiteRecoveryWall
    {
        public SiteRecoveryData.Position WallPosition;
        public float RemainingHealth;

        public SiteRecoveryWall(Vec2 position, float remainingHealth)
        {
            this.WallPosition = new SiteRecoveryData.Position(position);
            // Same clamp as structures; the wall is identified by its copied position, not an id.
            this.RemainingHealth = Math.Max(0, remainingHealth);
        }
    }

    [Serializable]
    public class SiteRecoveryZombie
    {
        /// <summary>
        /// Grid square coordinates as passed to the constructor, stored in the same Position form.
        /// </summary>
        public SiteRecoveryData.Position DeathGridSquareCoordinates;

        public SiteRecoveryZombie(Vec2 deathGridSquareCoordinates)
        {
            this.DeathGridSquareCoordinates = new SiteRecoveryData.Position(deathGridSquareCoordinates);
        }
    }

    [Serializable]
    public class SiteRecoveryTransporter
    {
        public SiteRecoveryData.Position StartPosition;
        public SiteRecoveryData.Position EndPosition;

        /// <summary>
        /// Both endpoints are copied into Position values.
        /// </summary>
        public SiteRecoveryTransporter(Vec2 startPosition, Vec2 endPosition)
        {
            this.StartPosition = new SiteRecoveryData.Position(startPosition);
            this.EndPosition = new SiteRecoveryData.Position(endPosition);
        }
    }
}
