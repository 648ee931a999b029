/*
 * Shows a row of slot icons for a defending structure in combat, colouring assigned and empty
 * slots and sizing a background to fit, then hides the row once combat starts. Initialize looks up
 * the defender's assignment for the structure once and caches it; DisplayAssignInfo draws the
 * slots, and UpdateStatus hides the canvas after combat begins.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Tutorial;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine;
using Obbenor.Game.Assets;
using Obbenor.Game.World;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class CombatAssignInfoIndicator : ObjectStatusIndicator
    {
        public GameObject AssignInfoCanvas;
        public RectTransform BackgroundTransform;
        public float OffsetDistance;

        public float SlotSize;
        public float Space;
        public Image[] AssignSlots;
        public Color AssignedColor;
        public Color EmptyColor;

        private Structure structure;
        private AssignmentUserData assignmentUserData;

        #region private properties

        private static Context context
        {
            get { return MainContext.Instance; }
        }

        private WorldEngine worldEngine
        {
            get { return context.GetInstance<WorldEngine>(); }
        }

        private ILoggerHandler logger
        {
            get {return context.GetInstance<ILoggerHandler>(); }
        }

        private CombatModel combatModel
        {
            get { return context.GetInstance<CombatModel>(); }
        }

        private AssignmentManager assignmentManager
        {
            get { return context.GetInstance<AssignmentManager>(); }
        }

        #endregion

        /// <summary>
        /// The structure's slot count already holds the paid bonus slots. When the defender has no
        /// assignment for the building, nothing is displayed.
        /// </summary>
        public override void Initialize(GameObject visualObject, WorldObject worldObject, bool firstTime)
        {
            // Once an assignment has been found it is kept, so later calls skip the lookup and
            // only redraw. With no assignment, nothing is drawn and the canvas stays as it was.
            structure = worldObject as Structure;
            if (assignmentUserData == null)
            {
                assignmentUserData = assignmentManager.GetAssignmentForObjectId(combatModel.DefenderData, structure.Id);
                if (assignmentUserData == null)
                    return;
            }

            DisplayAssignInfo(structure.SlotCount, structure.AssignedOccupants.Count);
        }

        /// <summary>
        /// Example: 3 slots with 1 assigned and 5 visual slots. Slots 0 to 2 are shown and 3 to 4
        /// are hidden; slot 0 gets the assigned colour and slots 1 and 2 get the empty colour. The
        /// background width becomes 2 * OffsetDistance + 3 * SlotSize + 2 * Space. A structure with
        /// 0 slots hides the canvas instead.
        /// </summary>
        private void DisplayAssignInfo(int maxSlotCount, int assignedSlotCount)
        {
            if (maxSlotCount == 0)
            {
                AssignInfoCanvas.SetActive(false);
                return;
            }

            // Slots up to the maximum are shown and any further slots are hidden.
            for (int i = 0; i < AssignSlots.Length; i++)
            {
                AssignSlots[i].gameObject.SetActive(i < maxSlotCount);
            }
            AssignInfoCanvas.SetActive(true);

            for (int i = 0; i < assignedSlotCount; i++)
            {
                // More assignments than visual slots logs an error and stops colouring, instead of
                // indexing past the array.
                if(i >= AssignSlots.Length)
                {
                    logger.LogError(string.Format("Building has more assignments than CombatAssignInfoIndicator can handle. {0} has {1} assignments and only {2} visual slots",
                        structure.Name, assignedSlotCount, AssignSlots.Length));
                    break;
                }
                AssignSlots[i].color = AssignedColor;
            }

            for (int i = assignedSlotCount; i < maxSlotCount; i++)
            {
                if (i >= AssignSlots.Length)
                {
                    logger.LogError(string.Format("Building has more assign slots than CombatAssignInfoIndicator can handle. {0} has {1} slots and only {2} visual slots",
                        structure.Name, maxSlotCount, AssignSlots.Length));
                    break;
                }
                AssignSlots[i].color = EmptyColor;
            }

            var backgroundSize = BackgroundTransform.sizeDelta;
            // Spacing is added only between slots, hence maxSlotCount - 1 gaps.
            backgroundSize.x = OffsetDistance * 2 + SlotSize * maxSlotCount + Space * (maxSlotCount - 1);
            BackgroundTransform.sizeDelta = backgroundSize;
        }

        /// <summary>
        /// The frame time is not used. Once hidden, the canvas stays hidden until DisplayAssignInfo
        /// shows it again.
        /// </summary>
        public override void UpdateStatus(float deltaSeconds)
        {
            if (worldEngine.IsCombatStarted() && AssignInfoCanvas.activeSelf)
            {
                AssignInfoCanvas.SetActive(false);
            }
        }
    }
}
