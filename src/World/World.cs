/*
 * Keeps one game world's pawns, structures, nature objects, a single war truck and its combat
 * processables, and mirrors them in a navigation grid and in two quad trees split by team. Add and
 * remove methods update the lists, the id lookup and the spatial indexes together. Removed pawns
 * and structures go into their own lists, so the GetAll helpers can yield them ahead of the
 * current ones. Structural changes set a dirty flag, and CheckWorldChanged later uses it up by
 * making each pawn recheck its path and then firing OnWorldChanged.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.AI;
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;

#pragma warning disable 0109

namespace Obbenor.Game.World
{
    public class World
    {
        public const float GridSpacing = 1.0f;
        public const float WallToNatureDistance = 5f;
        public const float OffGridDistance = 10f;
        
        public delegate void WorldChangedCallback();

        /// <summary>
        /// The dirty flag is only cleared when this callback is set, so changes made before anyone
        /// subscribes are still reported on the first CheckWorldChanged after subscribing.
        /// </summary>
        public WorldChangedCallback OnWorldChanged;

        float sizeX;
        float sizeZ;

        private WorldEngine worldEngine;

        /// <summary>
        /// Set by structure changes and MarkWorldDirty; cleared only in CheckWorldChanged.
        /// </summary>
        private bool worldDirty;
        private List<Pawn> pawns;
        private List<Structure> structures;
        /// <summary>
        /// Holds every removed structure, nature included, and is never emptied here, so it grows
        /// for the life of the world.
        /// </summary>
        private List<Structure> removedStructures;
        private List<Structure> nature;
        private WarTruck warTruck;
        private List<CombatProcessable> combatProcessables;
        
        /// <summary>
        /// Entries are never removed here, so lookups still find removed structures, and a later
        /// structure with the same Id replaces the earlier entry.
        /// </summary>
        private Dictionary<string, Structure> structuresById;
        private List<Pawn> removedPawn;
        
        private Context context => worldEngine.Context;
        private ILoggerHandler logger => context.GetInstance<ILoggerHandler>();

        public World(WorldEngine worldEngine, float sizeX, float sizeZ)
        {
            this.worldEngine = worldEngine;

            this.sizeX = sizeX;
            this.sizeZ = sizeZ;
            
            pawns = new List<Pawn>();
            removedPawn = new List<Pawn>();
            structures = new List<Structure>();
            removedStructures = new List<Structure>();
            structuresById = new Dictionary<string, Structure>();
            nature = new List<Structure>();
            combatProcessables = new List<CombatProcessable>();

            TotalOriginalDefenders = 0;
            
            NavGrid = new WorldGrid(worldEngine, sizeX, sizeZ, GridSpacing);

            // Both trees span the world size plus 20 on each axis; for example, a 100 by 80 world
            // gets 120 by 100 bounds.
            DefenderQuadTree = new QuadTree<WorldObject>(new Bounds2(Vec2.zero, new Vec2((float)sizeX + 20f, (float)sizeZ + 20f)), null);
            AttackerQuadTree = new QuadTree<WorldObject>(new Bounds2(Vec2.zero, new Vec2((float)sizeX + 20f, (float)sizeZ + 20f)), null);

            AllWallsInTact = true;
        }

        public float SizeX => sizeX;

        /// <summary>
        /// Returns the z extent; the world's z axis maps to the y component of Vec2, as
        /// ClampVectorToWorld shows.
        /// </summary>
        public float SizeY => sizeZ;

        public WorldGrid NavGrid { get; private set; }

        public int TotalOriginalDefenders { get; private set; }

        public QuadTree<WorldObject> DefenderQuadTree { get; private set; }
        public QuadTree<WorldObject> AttackerQuadTree { get; private set; }

        public bool AllWallsInTact { get; private set; }

        /// <summary>
        /// For example, sizes 100 and 80 give 200.
        /// </summary>
        public float GetSizeGreaterThanWorld()
        {
            return Math.Max(sizeX, sizeZ) * 2f;
        }

        /// <summary>
        /// Any team other than Defense goes into the attacker tree.
        /// </summary>
        public void AddPawn(Pawn pawn)
        {
            pawns.Add(pawn);
            
            if (pawn.Team == WorldObject.GameTeam.Defense)
            {
                DefenderQuadTree.Insert(pawn);
            }
            else
            {
                AttackerQuadTree.Insert(pawn);
            }
            
            // Counts only non-refugee defenders; RemovePawn never lowers this total.
            if (pawn.Team == WorldObject.GameTeam.Defense && pawn.IsRefugee == false)
            {
                TotalOriginalDefenders++;
            }
        }

        /// <summary>
        /// The pawn is recorded as removed even if it was never in the live list, and it is also
        /// dropped from the engine's attackable defenders.
        /// </summary>
        public void RemovePawn(Pawn pawn)
        {
            removedPawn.Add(pawn);
            
            pawns.Remove(pawn);
            
            if (pawn.Team == WorldObject.GameTeam.Defense)
            {
                DefenderQuadTree.Remove(pawn);
            }
            else
            {
                AttackerQuadTree.Remove(pawn);
            }

            if (worldEngine.AttackableDefenders.Contains(pawn))
                worldEngine.AttackableDefenders.Remove(pawn);
        }
        
        /// <summary>
        /// Overwrites any earlier entry with the same Id instead of throwing on a duplicate key.
        /// </summary>
        void AddStructureById(Structure structure)
        {
            if (structuresById.ContainsKey(structure.Id))
                structuresById[structure.Id] = structure;
            else
                structuresById.Add(structure.Id, structure);
        }

        /// <summary>
        /// Returns whether the structure was accepted. Nature goes into the nature list and the id
        /// map before the grid is asked, and only grid acceptance marks the world dirty. Other
        /// blocking structures must be accepted by the grid first; if not, they are added nowhere.
        /// Non-blocking structures skip the grid but still mark the world dirty.
        /// </summary>
        public bool AddStructure(Structure structure)
        {
            var natureStructure = structure.HasTag(StructureTag.Nature);

            if (natureStructure)
            {
                nature.Add(structure);
                AddStructureById(structure);

                if (NavGrid.AddStructure(structure))
                {
                    worldDirty = true;
                    
                    return true;
                }
            }
            else
            {
                if (structure.IsBlocking)
                {
                    if (NavGrid.AddStructure(structure) == false)
                        return false;
                }

                structures.Add(structure);

                // Only attackable structures are indexed, so defender tree queries never return
                // the rest.
                if (structure.IsAttackable())
                    DefenderQuadTree.Insert(structure);

                worldDirty = true;
                
                AddStructureById(structure);

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Nature removal always updates the grid and sets the dirty flag.
        /// </summary>
        public void RemoveStructure(Structure structure)
        {
            var natureStructure = structure.HasTag(StructureTag.Nature);

            if (natureStructure)
            {
                nature.Remove(structure);
                removedStructures.Add(structure);
                NavGrid.RemoveStructure(structure);
                worldDirty = true;
            }
            else
            {
                structures.Remove(structure);
                removedStructures.Add(structure);

                // The grid removal and the dirty flag happen only for blocking structures; any
                // structure leaves the defender quad tree.
                if (structure.IsBlocking)
                {
                    NavGrid.RemoveStructure(structure);
                    worldDirty = true;
                }
                DefenderQuadTree.Remove(structure);

                // Once any wall is removed this flag stays false, since nothing here sets it back
                // to true.
                if (structure.HasTag(StructureTag.Wall))
                {
                    AllWallsInTact = false;
                }
            }
        }

        /// <summary>
        /// Only one truck is held; RemoveWarTruck takes it out of the attacker tree before clearing
        /// the field.
        /// </summary>
        public void AddWarTruck(WarTruck warTruck)
        {
            this.warTruck = warTruck;
            AttackerQuadTree.Insert(warTruck);
        }

        public void RemoveWarTruck()
        {
            AttackerQuadTree.Remove(warTruck);
            this.warTruck = null;
        }

        public IEnumerator<Pawn> GetPawns()
        {
            return pawns.GetEnumerator();
        }

        public IEnumerator<Pawn> GetRemovedPawns()
        {
            return removedPawn.GetEnumerator();
        }

        /// <summary>
        /// Removed pawns come first, then live ones; both are read lazily, so changing either list
        /// mid-iteration makes the List enumerator throw.
        /// </summary>
        public IEnumerable<Pawn> GetAllPawns()
        {
            var removedPawns = GetRemovedPawns();

            while (removedPawns.MoveNext())
            {
                yield return removedPawns.Current;
            }

            var pawns = GetPawns();

            while (pawns.MoveNext())
            {
                yield return pawns.Current;
            }
        }

        public IEnumerator<Structure> GetStructures()
        {
            return structures.GetEnumerator();
        }

        public IEnumerator<Structure> GetRemovedStructures()
        {
            return removedStructures.GetEnumerator();
        }

        public IEnumerable<Structure> GetAllStructures()
        {
            var removedStructures = GetRemovedStructures();

            while (removedStructures.MoveNext())
            {
                yield return removedStructures.Current;
            }

            var structures = GetStructures();

            while (structures.MoveNext())
            {
                yield return structures.Current;
            }
        }

        public IEnumerator<WorldObject> GetWorldObjects(bool includeNature = false)
        {
            return GetWorldObjectsEnumerable(includeNature).GetEnumerator();

        }


        /// <summary>
        /// Yields the truck if present, then pawns, then structures, with nature after them only
        /// when includeNature is set; removed objects are left out.
        /// </summary>
        public IEnumerable<WorldObject> GetWorldObjectsEnumerable(bool includeNature = false)
        {
            if (warTruck != null)
                yield return warTruck;

            var pawns = GetPawns();

            while (pawns.MoveNext())
            {
                yield return pawns.Current;
            }

            var structures = includeNature ? GetStructuresIncludingNature().GetEnumerator() : GetStructures();

            while (structures.MoveNext())
            {
                yield return structures.Current;
            }
        }

        public IEnumerable<Structure> GetStructuresIncludingNature()
        {
            var structures = GetStructures();

            while (structures.MoveNext())
            {
                yield return structures.Current;
            }

            var nature = this.nature.GetEnumerator();

            while (nature.MoveNext())
            {
                yield return nature.Current;
            }
        }

        /// <summary>
        /// Counts live pawns, non-nature structures and the truck; nature and removed objects are
        /// not counted.
        /// </summary>
        public int GetWorldObjectCount()
        {
            return pawns.Count + structures.Count + (warTruck == null ? 0 : 1);
        }

        public WarTruck GetWarTruck()
        {
            return warTruck;
        }

        public List<CombatProcessable> GetCombatProcessables()
        {
            return combatProcessables;
        }

        public void AddCombatProcessable(CombatProcessable combatProcessable)
        {
            combatProcessables.Add(combatProcessable);
        }

        public void RemoveCombatProcessable(CombatProcessable combatProcessable)
        {
            combatProcessables.Remove(combatProcessable);
        }

        /// <summary>
        /// Yields only the combat processables that are Flare instances, in list order.
        /// </summary>
        public IEnumerator<Flare> GetFlares()
        {
            var cpEnum = combatProcessables.GetEnumerator();

            while (cpEnum.MoveNext())
            {
                var flare = cpEnum.Current as Flare;

                if (flare != null)
                {
                    yield return flare;
                }
            }
        }


        /// <summary>
        /// Keeps the point inside a world centred on the origin; with SizeX 100 and SizeY 80, (70,
        /// -10) becomes (50, -10) and (0, -55) becomes (0, -40).
        /// </summary>
        public Vec2 ClampVectorToWorld(Vec2 position)
        {
            var newPos = position;
            newPos.x = MathUtil.Clamp(newPos.x, -SizeX * 0.5f, SizeX * 0.5f);
            newPos.y = MathUtil.Clamp(newPos.y, -SizeY * 0.5f, SizeY * 0.5f);

            return newPos;
        }

        /// <summary>
        /// Checks the live lists rather than the id map, because the map still holds removed
        /// structures; both checks scan the lists linearly.
        /// </summary>
        public bool IsStructureCurrent(Structure structure)
        {
            return structures.Contains(structure) || nature.Contains(structure);
        }

        /// <summary>
        /// Returns null for an unknown id; a null id makes the Dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public Structure GetStructureFromId(string id)
        {
            Structure result = null;
            structuresById.TryGetValue(id, out result);
            return result;
        }

        public void MarkWorldDirty()
        {
            worldDirty = true;
        }

        /// <summary>
        /// Each pawn rechecks its path before the listeners run, so handlers see paths already
        /// updated; with no listener nothing runs and the flag stays set.
        /// </summary>
        public void CheckWorldChanged()
        {
            if (worldDirty == true)
            {
                if (OnWorldChanged != null)
                {
                    for (var i = 0; i < pawns.Count; i++)
                    {
                        pawns[i].PawnController.NavManager.RecalculatePathIfObstructed();
                    }
                        
                    OnWorldChanged();

                    worldDirty = false;
                }
            }
        }
    }
}
