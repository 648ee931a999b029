/*
 * Base class for objects placed in the world. The constructor sets an id and name, then loads
 * health and armor from static data keyed by the entity name, adjusted by optional spawn
 * attributes. Services such as the logger and static data are fetched from the world engine's
 * context on every access. Each tick, Update calls UpdateAttack, which fires the controller's
 * active weapon at its target. TakeDamage applies hits, with armor absorbing them before health.
 * Virtual query methods supply defaults that subclasses override for footprint, bounds, type
 * checks and resistance.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.AI;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;

namespace Obbenor.Game.World
{
    public abstract class WorldObject : IBoundedObject
    {
        /// <summary>
        /// Shared by every instance and incremented only when no id is given, so successive
        /// generated ids differ: for entity "Wall" the first gets "Wall-NoID-0" and the next
        /// "Wall-NoID-1".
        /// </summary>
        private static int NextNoIdNumber = 0;

        protected WorldEngine worldEngine;
        /// <summary>
        /// Reused by GetBounds, which only moves its center; its size stays zero in this class.
        /// </summary>
        private Bounds2 cachedBounds = new Bounds2(Vec2.zero, Vec2.zero);

        private const string NoIdFormat = "{0}-NoID-{1}";

        public WorldObject(WorldEngine worldEngine, string entityName, string id = null, UserSpawnAttributes spawnAttributes = null)
        {
            this.worldEngine = worldEngine;

            // An empty id is treated the same as a null one and gets a generated id.
            this.Id = !String.IsNullOrEmpty(id) ? id : String.Format(NoIdFormat, entityName, NextNoIdNumber++);
            this.Name = entityName;
            this.Destructable = false;
            this.Visible = true;

            // Runs last so that Id and Name are already set. Because this virtual call is made
            // from the constructor, an override runs before the derived class's constructor body.
            InitializeWorldObjectFromStaticData(entityName, spawnAttributes);
        }

        public enum GameTeam
        {
            Defense,
            Attack,
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public Vec2 Position { get; set; }
        public GameTeam Team { get; protected set; }

        public float MaxHealth { get; set; }
        public float Health { get; set; }

        public float MaxArmor { get; set; }
        public float Armor { get; set; }

        public bool Destructable { get; protected set; }

        public AiController Controller { get; protected set; }

        public bool Visible { get; set; }


        /// <summary>
        /// This property and the service properties below resolve from the world engine's context
        /// on each access; nothing is cached on the object.
        /// </summary>
        private Context context
        {
            get
            {
                return worldEngine.Context;
            }
        }

        protected ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<ILoggerHandler>(true);
            }
        }

        private IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>(true);
            }
        }

        private ICombatEventHandler gameEventHandler
        {
            get {
                return context.GetInstance<ICombatEventHandler>(true);
            }
        }

        protected virtual void InitializeWorldObjectFromStaticData(string entityName, UserSpawnAttributes spawnAttributes = null)
        {
            // The entity name is the lookup key; if no data is found, construction aborts with
            // ArgumentException.
            WorldObjectData structureData = staticData.GetFirstDataComponent<WorldObjectData>(entityName, true);
            if (structureData == null)
            {
                throw new ArgumentException("Could not find data for world object " + entityName);
            }

            // The percentage bonus scales base health and the flat bonus is added after it: base
            // 100, HpBonusPct 20 and HpBonus 5 give 100 + 20 + 5 = 125.
            float maxHp = structureData.Health + (spawnAttributes == null ? 0 : structureData.Health * (spawnAttributes.HpBonusPct / 100f) + spawnAttributes.HpBonus);
            // A StartingHP of -1 means start at full health. Any other value is used as given,
            // floored at 0.1 so the object starts alive, and it is not capped at the computed
            // maximum.
            this.Health = spawnAttributes != null && spawnAttributes.StartingHP != -1f ? Math.Max(.1f, spawnAttributes.StartingHP) : maxHp;
            this.MaxHealth = maxHp;

            // Armor gets only a flat bonus, no percentage, and always starts full.
            float maxArmor = structureData.Armor + (spawnAttributes == null ? 0 : spawnAttributes.ArmorBonus);
            this.Armor = maxArmor;
            this.MaxArmor = maxArmor;
        }

        public virtual void Update(float deltaSeconds)
        {
            UpdateAttack(deltaSeconds);
        }

        #region Query active state

        /// <summary>
        /// Non-destructable objects take no damage. The constructor sets Destructable to false, so
        /// a subclass must set it before this passes the base damage through.
        /// </summary>
        public virtual float GetDamage(float baseAttackDamage)
        {
            return this.Destructable ? baseAttackDamage : 0f;
        }
        

        public virtual bool IsAlive()
        {
            return this.Health > 0f;
        }

        public virtual bool IsAttackable()
        {
            return this.IsAlive();
        }

        /// <summary>
        /// Returns the closest point on this world object to a given origin point.
        /// Default behaviour is to return the position;  subclasses can override it
        /// to behave properly with a larger footprint.
        /// </summary>
        public virtual Vec2 GetClosestPointOnObject(Vec2 originPoint)
        {
            return Position;
        }

        /// <summary>
        /// Returns true when there aren't any structures in a straight path
        /// to the target.
        ///
        /// This function assumes that the target will be returned by GetBlockingStructureOnLine
        /// (will allow when the return value is the target).
        /// </summary>
        public virtual bool HasClearLineToTarget(WorldObject target, List<Structure> structuresToIgnore = null)
        {
            WorldGrid nav = worldEngine.World.NavGrid;
            Structure blocking = nav.GetBlockingStructureOnLine(this.Position, target.GetClosestPointOnObject(this.Position), true, structuresToIgnore, false);
            // The local first holds true when some structure other than the target lies on the
            // line, meaning the line is blocked; the method returns its negation. The line ends at
            // the target's closest point to this object.
            bool hasClearLineToTarget = blocking != null && blocking != target;
            // When that blocker occupies the grid square holding the target's position and the
            // target is nearer than the blocker's center, the blocker is treated as not in the
            // way.
            if (hasClearLineToTarget && nav.GetGridSquareContainingPosition(target.Position, true).OccupyingStructure == blocking)
            {
                // Check whether a shot on target would be blocked.
                if ((target.Position - this.Position).sqrMagnitude < (blocking.Position - this.Position).sqrMagnitude)
                {
                    hasClearLineToTarget = false;
                }
            }
            return !hasClearLineToTarget;
        }

        /// <summary>
        /// Returns the effective sight range for the world object.
        /// </summary>
        /// <returns>float effective sight range</returns>
        public virtual float GetEffectiveSightRange()
        {
            return worldEngine.World.GetSizeGreaterThanWorld();
        }

        #endregion

        #region Perform Actions

        /// <summary>
        /// While any armor remains, the whole hit goes to armor and any leftover is dropped: armor
        /// 5 and a hit of 8 leave armor 0 and health unchanged. Health is not clamped and can go
        /// below zero.
        /// </summary>
        public virtual void TakeDamage(float damageAmount)
        {
            if (this.Armor > 0)
            {
                this.Armor -= damageAmount;
                this.Armor = MathUtil.Clamp(this.Armor, 0, this.MaxArmor);
            }
            else
            {
                this.Health -= damageAmount;
            }
        }

        /// <summary>
        /// Objects on the same team are never enemies; with two teams, this means Defense versus
        /// Attack.
        /// </summary>
        public virtual bool IsEnemyToward(WorldObject otherObject)
        {
            return this.Team != otherObject.Team;
        }

        public virtual float GetAttackDamageMultiplier()
        {
            return 1f;
        }

        #endregion

        #region Update

        public virtual bool IsStructure()
        {
            return false;
        }

        public virtual bool IsWartruck()
        {
            return false;
        }

        public virtual bool IsPawn()
        {
            return false;
        }

        /// <summary>
        /// Perform attacks on the current target
        /// </summary>
        protected virtual void UpdateAttack(float deltaSeconds)
        {
            // Fires only when there is a controller, an attack target, and an active weapon that
            // is not recovering. The weapon's recovery state is what limits the firing rate.
            if (this.Controller != null
                && this.Controller.AttackTarget != null
                && this.Controller.ActiveWeapon != null && !this.Controller.ActiveWeapon.IsRecovering())
            {
                this.Controller.ActiveWeapon.Attack(this, this.Controller.AttackTarget);
            }
        }
        
        public virtual bool IsDisabled()
        {
            return false;    
        }       
        
        /// <summary>
        /// Gets bounds using the Position as the center.
        /// Subclasses should override this method to take their size and rotation into account.
        /// </summary>
        public virtual Bounds2 GetBounds()
        {
            // Only the center is refreshed from Position before each return.
            cachedBounds.center = this.Position;
            return cachedBounds;
        }

        #endregion
        public virtual float GetDamageResistance()
        {
            return 1.0f;
        }
    }
}
