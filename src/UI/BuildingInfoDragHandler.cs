/*
 * Lets the player drag an assigned person out of a building's assignment slots onto the
 * people-management list, and handles drops from that list onto the slots. InitializeDragEvent
 * wires the slot entries once, and ConnectWithPeopleManagementUI subscribes to the people list's
 * end-drag event; the slot-drag handlers do nothing while not connected. BeginDrag clones the
 * picked entry under the people-management UI, Drag records the pointer target, Update eases the
 * clone toward it each frame, and EndDrag turns the drop into an unassign or an assignment call
 * and then refreshes both views. World input is blocked between begin and end, and slots holding
 * paid people are refused with an alert.
 */
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Obbenor.Game.UI
{

    public class BuildingInfoDragHandler : MonoBehaviour
    {
        [HideInInspector] public AssignmentDragEvent OnEndDrag;

        /// <summary>
        /// Set by ConnectWithPeopleManagementUI and cleared by DisconnectWithPeopleManagementUI;
        /// BeginDrag, Drag and EndDrag return early while it is false.
        /// </summary>
        private bool isConnected = false;
        /// <summary>
        /// True only when BeginDrag cloned an assigned entry; Drag and EndDrag act only while it is
        /// set.
        /// </summary>
        private bool isStartDrag = false;
        /// <summary>
        /// Set by the first Drag after a successful begin and cleared in EndDrag; Update moves the
        /// clone only while it is true.
        /// </summary>
        private bool isDragging = false;
        /// <summary>
        /// The floating clone being dragged, owned by this handler: it is destroyed when a new drag
        /// begins, when the drag ends, on an exception in EndDrag, or when focus is lost mid-drag.
        /// </summary>
        private PeopleAssignmentEntry dragEntry;
        /// <summary>
        /// World-space point under the pointer, converted through the UI camera in Drag.
        /// </summary>
        private Vector3 dragPosition;

        /// <summary>
        /// Kept from the first InitializeDragEvent call and searched again by
        /// IsLocationValidWithAssignmentSlot when something is dropped from the people list.
        /// </summary>
        private List<PeopleAssignmentEntry> buildingAssignmentSlots;
        /// <summary>
        /// Guards InitializeDragEvent so listeners are added once; any later call, even with a
        /// different list, changes nothing.
        /// </summary>
        private bool isRegistered = false;
        const string CannotUnassignRefugeeMessage = "cannot_unassign_refugee";

        #region Properties
        /// <summary>
        /// Each property below resolves its service from the main context on every access instead
        /// of caching it.
        /// </summary>
        static IOC.Context context
        {
            get { return IOC.MainContext.Instance; }
        }

        HomeSiteManager homeSiteManager
        {
            get { return context.GetInstance<HomeSiteManager>(true); }
        }

        BuildingInfoPopupManager buildingInfoPopup
        {
            get { return context.GetInstance<BuildingInfoPopupManager>(true); }
        }

        AssignmentManager assignmentManager
        {
            get { return context.GetInstance<AssignmentManager>(true); }
        }

        UserDataModel userData
        {
            get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); }
        }

        IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(true); }
        }

        PeopleManagementManager peopleManagementManager
        {
            get { return context.GetInstance<PeopleManagementManager>(true); }
        }

        PeopleManagementDragHandler peopleManagementDragHandler
        {
            get { return peopleManagementManager.PeopleManagementDragHandler; }
        }

        UserRefugeeManager userRefugeeManager
        {
            get { return context.GetInstance<UserRefugeeManager>(true); }
        }

        GameNotificationManager gameNotificationManager
        {
            get { return context.GetInstance<GameNotificationManager>(true); }
        }

        LocalizationManager localizationManager
        {
            get { return context.GetInstance<LocalizationManager>(true); }
        }
        #endregion

        public void InitializeDragEvent(List<PeopleAssignmentEntry> buildingAssignmentSlots)
        {
            if (!isRegistered)
            {
                this.buildingAssignmentSlots = buildingAssignmentSlots;

                int buildingAssignmentSlotSize = buildingAssignmentSlots.Count;
                for (int i = buildingAssignmentSlotSize - 1; i >= 0; i--)
                {
                    RegisterDragEvent(buildingAssignmentSlots[i]);
                }

                isRegistered = true;
            }
        }

        public void ConnectWithPeopleManagementUI()
        {
            // The guard keeps the listener from being added twice when this is called repeatedly.
            if (!isConnected)
            {
                isConnected = true;

                peopleManagementDragHandler.OnEndDrag.AddListener(OnRevicedEndDragEvent);
                peopleManagementDragHandler.ConnectDragEvent(PeopleManagementDragHandler.DragType.BuildingAssignement, true);
            }
        }

        public void DisconnectWithPeopleManagementUI()
        {
            // Runs without checking isConnected, so it also removes the listener and disconnects
            // when no connection was made.
            isConnected = false;

            peopleManagementDragHandler.OnEndDrag.RemoveListener(OnRevicedEndDragEvent);
            peopleManagementDragHandler.DisconnectDragEvent();
        }

        private void Update()
        {
            if (isDragging && dragEntry != null)
            {
                RectTransform rectTransform = dragEntry.rectTransform;
                // Moves 7.5 × deltaTime of the remaining distance each frame; at 60 fps that is
                // about 12.5% of the gap per frame, so the clone trails the pointer smoothly
                // instead of snapping to it.
                rectTransform.position += (dragPosition - dragEntry.rectTransform.position) * Time.deltaTime * 7.5f;
                var localPosition = dragEntry.rectTransform.localPosition;
                // Zeroing local z keeps the clone on its canvas plane after the world-space move.
                localPosition.z = 0f;
                dragEntry.rectTransform.localPosition = localPosition;
            }
        }

        void RegisterDragEvent(PeopleAssignmentEntry peopleEntry)
        {
            peopleEntry.OnBeginDrag.AddListener(BeginDrag);
            peopleEntry.OnDrag.AddListener(Drag);
            peopleEntry.OnEndDrag.AddListener(EndDrag);
        }

        public void BeginDrag(PeopleAssignmentEntry selectedEntry, PointerEventData eventData)
        {
            if (dragEntry != null)
            {
                Destroy(dragEntry.gameObject);
            }

            isStartDrag = false;
            isDragging = false;
            dragEntry = null;

            // Incremented before any early return; EndDrag decrements without conditions, so each
            // BeginDrag must be matched by an EndDrag to keep the counter balanced.
            homeSiteManager.InputManager.BlockWorldInput += 1;

            // Empty slots or a disconnected handler start no drag, leaving isStartDrag false.
            if (!isConnected || selectedEntry == null || selectedEntry.IsEmptyEntry())
                return;

            // Unassigned entries get no clone, so the following Drag and EndDrag calls do nothing
            // for them.
            if (selectedEntry.IsAssigned())
            {
                isStartDrag = true;
                dragEntry = Instantiate(selectedEntry);
                // Parented to the people-management UI so the clone can be drawn over that list;
                // because the parent changes, position is copied from the source and local scale
                // is reset to one.
                dragEntry.rectTransform.SetParent(peopleManagementManager.PeopleManagementUI.transform);
                dragEntry.rectTransform.position = selectedEntry.rectTransform.position;
                dragEntry.rectTransform.localScale = Vector3.one;

                dragEntry.DisplayAssignmentEntry(userData, selectedEntry.RefugeeData.DataName, false, false, 0, false);
            }
        }

        public void Drag(PeopleAssignmentEntry selectedEntry, PointerEventData eventData)
        {
            if (!isConnected || selectedEntry == null || selectedEntry.IsEmptyEntry())
                return;

            if (isStartDrag)
            {
                isDragging = true;
                // The screen point becomes a world point through the UI camera, which Update uses
                // as its target.
                dragPosition = homeSiteManager.UICamera.ScreenToWorldPoint(eventData.position);

                // The highlight frame is shown while the pointer is not over a valid people-list
                // location and hidden while it is.
                if (peopleManagementDragHandler.IsLocationValidWithPeopleList(eventData.position))
                    dragEntry.HideHighlightFrame();
                else
                    dragEntry.ShowHighlightFrame();
            }
        }

        public void EndDrag(PeopleAssignmentEntry selectedEntry, PointerEventData eventData)
        {
            // Clearing this first stops Update from moving the clone, even when the early return
            // below is taken.
            isDragging = false;

            homeSiteManager.InputManager.BlockWorldInput -= 1;

            if (!isConnected || selectedEntry == null || selectedEntry.IsEmptyEntry())
                return;

            if (isStartDrag && dragEntry != null)
            {
                try
                {
                    PeopleAssignmentEntry entry = null;
                    string buildingId = buildingInfoPopup.BuildingId;
                    int toIndex = -1;

                    // The drop counts only over a valid people-list location; entry is the list
                    // entry under the pointer, which may be null, and toIndex is the index
                    // reported for it.
                    if (peopleManagementDragHandler.IsLocationValidWithPeopleList(eventData.position, out entry, out toIndex))
                    {
                        // A slot holding a paid person cannot be emptied, so only the alert is
                        // shown and nothing is changed or refreshed.
                        if (IsAssignedPaidPeopleSlot(dragEntry))
                        {
                            gameNotificationManager.ShowMessage(
                                localizationManager.GetString(CannotUnassignRefugeeMessage),
                                GameNotificationManager.InGameMessageType.Alert);
                        }
                        else
                        {
                            // A drop onto no entry, or onto the same person, unassigns the dragged
                            // person; a drop onto a different person passes that person and the
                            // dragged person, with toIndex, to AssignPeopleToStructure.
                            if (entry == null || entry.RefugeeData.DataName == dragEntry.RefugeeData.DataName)
                            {
                                assignmentManager.UnassignPersonFromAssignment(userData, dragEntry.RefugeeData.DataName, dragEntry.AssignmentUserData);
                            }
                            else if (entry != null)
                            {
                                assignmentManager.AssignPeopleToStructure(userData, buildingId, entry.RefugeeData.DataName, dragEntry.RefugeeData.DataName, toIndex);
                            }

                            peopleManagementManager.RefreshPeopleList();
                            buildingInfoPopup.RefreshUI();
                        }
                    }

                    // The clone is destroyed whether or not the drop location was valid.
                    Destroy(dragEntry.gameObject);
                    dragEntry = null;
                }
                catch
                {
                    // Any exception from the assignment or refresh calls is caught, and the clone
                    // is still destroyed so it does not stay on screen.
                    Destroy(dragEntry.gameObject);
                    dragEntry = null;
                }
            }
        }

        /// <summary>
        /// Handles a drag that ends on the people-management side; the dragEntry parameter hides
        /// the field and refers to the list entry being dropped, not to this handler's clone.
        /// </summary>
        void OnRevicedEndDragEvent(PeopleAssignmentEntry dragEntry, PointerEventData eventData)
        {
            PeopleAssignmentEntry entry = null;
            string buildingId = buildingInfoPopup.BuildingId;
            int assignmentIndex = -1;

            if (IsLocationValidWithAssignmentSlot(eventData.position, dragEntry, out entry))
            {
                // The slot index comes from the assignment content, so the assignment call targets
                // the exact slot that was hit.
                assignmentIndex = buildingInfoPopup.BuildingAssignmentContent.GetAssignmentSlotIndex(entry);

                // Missing refugee data, such as an empty slot, is passed as an empty name instead
                // of dereferencing null.
                string dragRefugeeName = dragEntry.RefugeeData != null ? dragEntry.RefugeeData.DataName : string.Empty;
                string entryRefugeeName = entry.RefugeeData != null ? entry.RefugeeData.DataName : string.Empty;
                assignmentManager.AssignPeopleToStructure(userData, buildingId, dragRefugeeName, entryRefugeeName, assignmentIndex);

                // Only the building popup is refreshed here; EndDrag refreshes both the people
                // list and the popup.
                buildingInfoPopup.RefreshUI();
            }
        }

        /// <summary>
        /// Scans the slots in list order, and the first active slot containing the point decides
        /// the result. If neither side holds a paid person it returns true with entry set. If
        /// either side does, it shows the alert as a side effect and returns false, but entry is
        /// still set. When no slot is hit it returns false with a null entry.
        /// </summary>
        public bool IsLocationValidWithAssignmentSlot(Vector3 screenPos, PeopleAssignmentEntry draggedEntry, out PeopleAssignmentEntry entry)
        {
            bool result = false;
            entry = null;

            int buildingAssignmentSlotSize = buildingAssignmentSlots.Count;
            for (int i = 0; i < buildingAssignmentSlotSize; i++)
            {
                if (buildingAssignmentSlots[i].gameObject.activeInHierarchy && buildingAssignmentSlots[i].IsLocationValid(screenPos))
                {
                    entry = buildingAssignmentSlots[i];

                    if (IsAssignedPaidPeopleSlot(draggedEntry) || IsAssignedPaidPeopleSlot(entry))
                    {
                        gameNotificationManager.ShowMessage(
                            localizationManager.GetString(CannotUnassignRefugeeMessage),
                            GameNotificationManager.InGameMessageType.Alert);
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// The checks run left to right, so IsPaidPeople is consulted only for entries that are
        /// filled and assigned.
        /// </summary>
        bool IsAssignedPaidPeopleSlot(PeopleAssignmentEntry entry)
        {
            if (!entry.IsEmptyEntry() && entry.IsAssigned() && userRefugeeManager.IsPaidPeople(entry.RefugeeData))
            {
                return true;
            }
            return false;
        }

        private void OnApplicationFocus(bool focusStatus)
        {
            // Losing focus mid-drag removes the clone so it does not stay on screen; Update stops
            // moving it because dragEntry becomes null.
            if (isDragging && !focusStatus)
            {
                if (dragEntry != null)
                {
                    Destroy(dragEntry.gameObject);
                    dragEntry = null;
                }
            }
        }
    }
}
