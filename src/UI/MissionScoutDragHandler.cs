/*
 * Lets a refugee be dragged between the mission scout slot and the people management list.
 * Dragging from the scout slot creates a copy under the people management UI, which Update eases
 * toward the pointer. Dropping that copy over the people list recalls the person from the mission,
 * while drops from the people management side onto the scout slot deploy that person. Connect and
 * Disconnect toggle the link with PeopleManagementDragHandler; while unlinked, the slot's drags
 * only adjust world-input blocking. BeginDrag and EndDrag pair up so BlockWorldInput returns to
 * its earlier value.
 */
using Obbenor.Game.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;

namespace Obbenor.Game.UI
{
    public class MissionScoutDragHandler : MonoBehaviour
    {
        /// <summary>
        /// Set by ConnectWithPeopleManagementUI. While false, the drag callbacks return early after
        /// their input bookkeeping.
        /// </summary>
        bool isConnected = false;
        /// <summary>
        /// True only when the drag began on a non-empty slot, so Drag and EndDrag act only on real
        /// entries.
        /// </summary>
        bool isStartDrag = false;
        bool isDragging = false;

        /// <summary>
        /// Visual copy of the dragged entry. It is destroyed at the end of the drag or by the next
        /// BeginDrag.
        /// </summary>
        PeopleAssignmentEntry dragEntry = null;

        Vector3 dragPosition;

        MissionScreenUI missionScreenUI = null;
        PeopleAssignmentEntry missionScoutSlot = null;



        private Context context { get { return MainContext.Instance; } }
        private HomeSiteManager homeSiteManager { get { return context.GetInstance<HomeSiteManager>(true); } }

        private UserDataModel userData { get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }
        private PeopleManagementManager peopleManagementManager { get { return context.GetInstance<PeopleManagementManager>(true); } }
        private PeopleManagementDragHandler peopleManagementDragHandler { get { return peopleManagementManager.PeopleManagementDragHandler; } }

        public void InitializeDragEvent(MissionScreenUI missionScreenUI, PeopleAssignmentEntry missionScoutSlot)
        {
            this.missionScreenUI = missionScreenUI;
            this.missionScoutSlot = missionScoutSlot;

            missionScoutSlot.OnBeginDrag.AddListener(BeginDrag);
            missionScoutSlot.OnDrag.AddListener(Drag);
            missionScoutSlot.OnEndDrag.AddListener(EndDrag);
        }

        public void ConnectWithPeopleManagementUI()
        {
            isConnected = true;
            
            // Receives drops that end from the people management side so they can be tested
            // against the scout slot.
            peopleManagementDragHandler.OnEndDrag.AddListener(OnRevicedEndDragEvent);
            peopleManagementDragHandler.ConnectDragEvent(PeopleManagementDragHandler.DragType.MissionSystem, true);
        }

        public void DisconnectWithPeopleManagementUI()
        {
            isConnected = false;

            peopleManagementDragHandler.OnEndDrag.RemoveListener(OnRevicedEndDragEvent);
            peopleManagementDragHandler.DisconnectDragEvent();
        }

        void Update()
        {
            if (isDragging && dragEntry != null)
            {
                RectTransform draggingRectTrans = dragEntry.rectTransform;  
                // Moves 7.5 × deltaTime of the remaining distance each frame, e.g. 12.5% per frame
                // at 60 fps, giving an eased follow. Local z is then zeroed.
                draggingRectTrans.position = draggingRectTrans.position + (dragPosition - dragEntry.rectTransform.position) * Time.deltaTime * 7.5f;
                Vector3 pos = new Vector3();
                pos = dragEntry.rectTransform.localPosition;
                pos.z = 0.0f;
                dragEntry.rectTransform.localPosition = pos;
            }
        }

        public void BeginDrag(PeopleAssignmentEntry selectedEntry, PointerEventData eventData)
        {
            if (dragEntry != null)
            {
                // Removes a copy left over from a drag that did not end through EndDrag.
                Destroy(dragEntry.gameObject);
            }
            
            isStartDrag = false;
            isDragging = false;
            dragEntry = null;

            //Even if not connected in this time, input management is must have rule.
            homeSiteManager.InputManager.BlockWorldInput++; 

            // Input is blocked before the connection check so the unconditional decrement in
            // EndDrag stays balanced.
            if(!isConnected)
            {
                return;
            }

            if (selectedEntry.IsEmptyEntry() == false)
            {  
                isStartDrag = true;
                // The copy is reparented under the people management UI, placed over the source
                // entry, and redisplayed from the refugee's data name.
                dragEntry = Instantiate<PeopleAssignmentEntry>(selectedEntry);

                dragEntry.rectTransform.SetParent(peopleManagementManager.PeopleManagementUI.transform);
                dragEntry.rectTransform.localScale = Vector3.one;
                dragEntry.rectTransform.position = selectedEntry.rectTransform.position;
                dragEntry.rectTransform.localScale = Vector3.one;

                dragEntry.DisplayAssignmentEntry(userData, selectedEntry.RefugeeData.DataName, false, false, 0);
            }
        }

        public void Drag(PeopleAssignmentEntry selectedEntry, PointerEventData eventData)
        {
            if(!isConnected)
            {
                return;
            }

            if (isStartDrag)
            {
                isDragging = true;

                // The screen pointer is converted with the UI camera; Update moves the copy toward
                // this point.
                dragPosition = homeSiteManager.UICamera.ScreenToWorldPoint(eventData.position);

                //Is the drag entry can be included in mission slot?
                if (peopleManagementDragHandler.IsLocationValidWithPeopleList(eventData.position))
                {
                    // The highlight frame is hidden while the pointer is over the people list and
                    // shown while it is outside.
                    dragEntry.HideHighlightFrame();
                }
                else
                {
                    dragEntry.ShowHighlightFrame();
                }
            }

        }

        public void EndDrag(PeopleAssignmentEntry selectedEntry, PointerEventData eventData)
        {
            isDragging = false;
            homeSiteManager.InputManager.BlockWorldInput--;

            if(!isConnected)
            {
                return;
            }

            if (isStartDrag && dragEntry != null)
            {
                //Is the drag entry can be excluded in mission slot?
                PeopleAssignmentEntry exchangedAssignmentEntry = null;
                int exchangedSlotPos = -1;
                // A drop inside the people list recalls the scout from the mission.
                if (peopleManagementDragHandler.IsLocationValidWithPeopleList(eventData.position, out exchangedAssignmentEntry, out exchangedSlotPos))
                {
                    missionScreenUI.RecallPeople();
                }

                // The copy is destroyed whether or not the drop was accepted.
                Destroy(dragEntry.gameObject);
            }
        }


        private void OnRevicedEndDragEvent(PeopleAssignmentEntry dragEntry, PointerEventData eventData)
        {
            //Is the drop position valid affected people in people management entry?

            if(IsLocationValidWithAssignmentSlot(eventData.position))
            {
                // A dragged entry without refugee data deploys an empty name.
                string peopleName = dragEntry.RefugeeData != null ? dragEntry.RefugeeData.DataName : string.Empty;

                missionScreenUI.DeployPeople(peopleName);
            }
        }


        public bool IsLocationValidWithAssignmentSlot(Vector3 screenPos)
        {
            // The slot only accepts drops while it is active in the hierarchy.
            if (missionScoutSlot.gameObject.activeInHierarchy && missionScoutSlot.IsLocationValid(screenPos))
            {
                return true;
            }

            return false;
        }
    }
}
