/*
 * Places pawns on slot markers spaced evenly around a structure and later returns them to where
 * they were. ShowSlot first restores pawns that are no longer named. It then arranges the slot
 * transforms on a circle and moves each named pawn onto its slot, saving the pawn's position,
 * facing and visibility so that BackToStructure can undo the move. HideSlot hides the markers and
 * either restores those pawns or hides them. The occupant methods switch ForceInactive on the
 * physical objects of the structure's occupants, and HideOccupants keeps its own list so its next
 * call can undo the previous one.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class BuildingAssignmentSlotHandler : MonoBehaviour
    {
        public GameObject[] SlotObjects;
        public Transform[] SlotTransforms;

        /// <summary>
        /// Set by ShowSlot, cleared by HideSlot and read through IsTurnOn.
        /// </summary>
        private bool turnOn = false;

        /// <summary>
        /// Parallel to lastPositions: entry i of each list belongs to the same pawn, because
        /// CallToStructure appends to both together.
        /// </summary>
        private List<Pawn> assignedRefugees = new List<Pawn>();
        private List<PawnInformation> lastPositions = new List<PawnInformation>();
        /// <summary>
        /// Pawns forced inactive by the last HideOccupants call; they are released at the start of
        /// its next call.
        /// </summary>
        private List<Pawn> occupants = new List<Pawn>();
        private Structure structure;

        private static Context context => MainContext.Instance;

        private SimulationManager simManager => context.GetInstance<SimulationManager>();

        private WorldEngine worldEngine => context.GetInstance<WorldEngine>();

        /// <summary>
        /// Distance in world units from this object to each slot when more than one slot is shown.
        /// </summary>
        private const float RadiusFromEachSlot = 0.7f;
        /// <summary>
        /// Facing given to every pawn placed on a slot.
        /// </summary>
        private Vec2 StareDirection = new Vec2(-1, -1);

        /// <summary>
        /// Drops the saved pawn records without restoring the pawns, unlike HideSlot(true).
        /// </summary>
        public void Initialize()
        {
            assignedRefugees.Clear();
            lastPositions.Clear();
        }

        /// <summary>
        /// refugeesName holds pawn ids in slot order, and ids beyond slotCount get no slot;
        /// SlotTransforms needs at least slotCount entries. With updatePeopleOnly the markers are
        /// not switched on, and the physical objects of placed pawns are forced inactive.
        /// </summary>
        public void ShowSlot(Structure structure, List<string> refugeesName, int slotCount, bool updatePeopleOnly = false)
        {
            turnOn = true;
            this.structure = structure;
            float degreePerSlot = GetDegreeForSlot(slotCount);
            float offsetDegreeRad = (float)(GetOffsetDegreeForSlot(slotCount) * Mathf.Deg2Rad);

            // Pawns placed by an earlier call but no longer named are sent back before the lists
            // are rebuilt.
            for(int i = 0; i < assignedRefugees.Count; ++i)
            {
                if (assignedRefugees[i] != null && !refugeesName.Contains(assignedRefugees[i].Id))
                {
                    BackToStructure(assignedRefugees[i], lastPositions[i]);
                    var returnedObject = simManager.GetPhysicalObjectForWorldObject(assignedRefugees[i]);
                    if (returnedObject != null)
                    {
                        returnedObject.ToggleHighlightLayer(false);
                    }
                }
            }
            
            // Both lists are rebuilt from scratch; refugees still listed keep the state recorded
            // before they were first placed.
            var previousRefugees = new List<Pawn>(assignedRefugees);
            var previousPositions = new List<PawnInformation>(lastPositions);
            assignedRefugees.Clear();
            lastPositions.Clear();
            
            if (SlotObjects.Length > 0)
            {
                for (int i = 0; i < slotCount; ++i)
                {
                    // The angle is step*i+offset. For four slots the step is -90° and the offset
                    // -45°, which gives -45°, -135°, -225° and -315°, the four diagonals 0.7 units
                    // out. Three slots reuse the four-slot step and fill three of those diagonals.
                    if(slotCount > 1)
                    {
                        Vector3 offset = Vector3.zero;
                        offset.x = (float) Math.Cos(degreePerSlot * i + offsetDegreeRad) * RadiusFromEachSlot;
                        offset.z = (float) Math.Sin(degreePerSlot * i + offsetDegreeRad) * RadiusFromEachSlot;
                        SlotTransforms[i].position = transform.position + offset;
                    }
                    else
                    {
                        // A single slot sits on this object's origin.
                        SlotTransforms[0].localPosition = Vector3.zero;
                    }

                    if (!updatePeopleOnly)
                    {
                        SlotObjects[i].SetActive(true);
                    }

                    if (i < refugeesName.Count)
                    {
                        // Each id must resolve to a Pawn, because the cast is unchecked.
                        WorldObject target = worldEngine.GetWorldObjectFromId(refugeesName[i]);
                        CallToStructure(structure, (Pawn)target, SlotTransforms[i].position.Vec2(), true);
                        // CallToStructure has just saved the pawn's current state, which for a
                        // pawn kept from an earlier call is its old slot, so the saved record is
                        // replaced by the one taken before that pawn was first placed.
                        int previousIndex = previousRefugees.IndexOf((Pawn)target);
                        if (previousIndex >= 0)
                        {
                            lastPositions[lastPositions.Count - 1] = previousPositions[previousIndex];
                        }
                        var physicalObject = simManager.GetPhysicalObjectForWorldObject(target);
                        physicalObject.ForceInactive = updatePeopleOnly;
                        physicalObject.ToggleHighlightLayer(true, false);
                    }
                }

                // Hides the markers past slotCount. The loop is bounded by SlotTransforms.Length
                // but indexes SlotObjects, so both arrays must have the same length.
                for (int i = slotCount; i < SlotTransforms.Length; ++i)
                {
                    SlotObjects[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// With bringBackRefugees the pawns are restored and the records cleared. Otherwise the
        /// pawns are only made invisible and their records are kept, so a later ShowSlot or
        /// HideSlot(true) can still restore them.
        /// </summary>
        public void HideSlot(bool bringBackRefugees)
        {
            turnOn = false;
            for (int i = 0; i < SlotTransforms.Length; ++i)
            {
                SlotObjects[i].SetActive(false);
            }

            for (int i = 0; i < assignedRefugees.Count; ++i)
            {
                if (bringBackRefugees)
                {
                    BackToStructure(assignedRefugees[i], lastPositions[i]);
                    simManager.GetPhysicalObjectForWorldObject(assignedRefugees[i]).ToggleHighlightLayer(false);
                }
                else
                {
                    assignedRefugees[i].Visible = false;
                }
            }

            if (bringBackRefugees)
            {
                assignedRefugees.Clear();
                lastPositions.Clear();
            }
        }
        
        public bool IsTurnOn()
        {
            return turnOn;
        }

        // THE ANGLE IS REVERSED, + IS CLOCK WISE, - IS COUNTER CLOCKWISE
        float GetOffsetDegreeForSlot(int slotCount)
        {
            float offsetDegree = /*left, top */ -45.0f;
            
            if(slotCount == 5)
            {
                offsetDegree += 36.0f / 2.0f;
            }

            return offsetDegree;
        }

        // THE ANGLE IS REVERSED, + IS CLOCK WISE, - IS COUNTER CLOCKWISE
        float GetDegreeForSlot(int slotCount)
        {
            if(slotCount == 3)
            {
                ++slotCount;
            }
            float degree = Mathf.Deg2Rad*(360.0f / slotCount);
            if (slotCount >= 4)
            {
                degree = -degree;
            }

            return degree;
        }

        /// <summary>
        /// Appends the pawn and its current state to the parallel lists. It then takes the pawn off
        /// AI control, stops its navigation and parks it at the slot facing StareDirection.
        /// </summary>
        private void CallToStructure(Structure structure, Pawn pawn, Vec2 position, bool visible)
        {
            assignedRefugees.Add(pawn);
            lastPositions.Add(CreatePawnInfo(pawn.Position, pawn.LastMovedDirection, pawn.Visible));
            pawn.PawnController.IsMindless = true;
            pawn.PawnController.NavManager.Stop();
            pawn.Position = position;
            pawn.LastMovedDirection = StareDirection;
            pawn.Visible = true;
        }

        /// <summary>
        /// Gives back AI control and the saved position and facing, and keeps the pawn hidden while
        /// it is inside a building. If the pawn occupies a different building, it is moved into the
        /// structure from the latest ShowSlot.
        /// </summary>
        private void BackToStructure(Pawn pawn, PawnInformation pawnInfo)
        {
            pawn.PawnController.IsMindless = false;
            pawn.Position = pawnInfo.Position;
            pawn.LastMovedDirection = pawnInfo.LastMovedDirection;
            pawn.Visible = pawnInfo.Visible && pawn.OccupyingObject == null;
            if(pawn.OccupyingObject != null && pawn.OccupyingObject != structure)
            {
               var occupiedStructure = (Structure)pawn.OccupyingObject;
               occupiedStructure.Abandon(pawn);
               structure.Occupy(pawn, true);
            }
        }

        /// <summary>
        /// Clears ForceInactive and restores AI control for each named pawn. The occupants list
        /// that HideOccupants uses is left unchanged.
        /// </summary>
        public void ShowOccupnats(List<string> occupantsName)
        {
            for(int i = 0; i < occupantsName.Count; ++i)
            {
                WorldObject target = worldEngine.GetWorldObjectFromId(occupantsName[i]);
                var physicalObject = simManager.GetPhysicalObjectForWorldObject(target);
                physicalObject.ForceInactive = false;
                Pawn occupant = (Pawn)target;
                occupant.PawnController.IsMindless = false;
            }
        }

        /// <summary>
        /// Releases the pawns hidden by the previous call, then forces each named pawn inactive and
        /// records it. A pawn still mindless from a slot placement gets AI control back and loses
        /// its highlight.
        /// </summary>
        public void HideOccupants(List<string> occupantsName)
        {
            for(int i = 0; i < occupants.Count; ++i)
            {
                Pawn occupant = occupants[i];
                var physicalObject = simManager.GetPhysicalObjectForWorldObject(occupant);
                physicalObject.ForceInactive = false;
            }

            occupants.Clear();
            
            for (int i = 0; i < occupantsName.Count; ++i)
            {
                WorldObject target = worldEngine.GetWorldObjectFromId(occupantsName[i]);
                var physicalObject = simManager.GetPhysicalObjectForWorldObject(target);
                physicalObject.ForceInactive = true;
                Pawn occupant = (Pawn)target;
                if (occupant.PawnController.IsMindless)
                {
                    occupant.PawnController.IsMindless = false;
                    physicalObject.ToggleHighlightLayer(false);
                }
                occupants.Add(occupant);

            }

        }

        private PawnInformation CreatePawnInfo(Vec2 pos, Vec2 lastMovedDirection, bool visible)
        {
            return new PawnInformation()
            {
                Position = pos,
                LastMovedDirection = lastMovedDirection,
                Visible = visible
            };
        }

        /// <summary>
        /// State saved before a pawn is moved onto a slot and written back by BackToStructure.
        /// </summary>
        struct PawnInformation
        {
            public Vec2 Position;
            public Vec2 LastMovedDirection;
            public bool Visible;
        }
    }
}
