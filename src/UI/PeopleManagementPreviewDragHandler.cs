/*
 * Shows a placement preview while a person entry from the people management list is dragged over
 * the home site, and commits the assignment when the drag ends. ConnectWithPeopleManagementUI
 * subscribes OnDrag and OnEndDrag to the shared PeopleManagementDragHandler and to the deselect
 * callback, and DisconnectWithPeopleManagementUI removes them, so the two must be called in pairs.
 * OnDrag raycasts under the pointer and keeps the targeted entity and a pooled preview widget in
 * fields between calls, rebuilding the preview only when the hit entity changes. OnEndDrag
 * releases that widget, re-runs the same eligibility checks and moves the person into the target
 * assignment, using GetPeopleToBeUnassigned to choose who is displaced from a full one.
 */
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Obbenor.Game.UI
{
    public class PeopleManagementPreviewDragHandler : MonoBehaviour
    {
        #region Member
        /// <summary>
        /// Preview widget taken from homeSitePoolManager for the current target. It must be handed
        /// back with GetObjectBack before it is replaced or dropped, which OnDrag and OnEndDrag
        /// both do.
        /// </summary>
        private BuildingChangePreviewUI currentTargetedUI;
        /// <summary>
        /// Holds the entity name (the first out value of GetEntityNameAndIdOfObject) of the last
        /// hit that passed the assignment checks, or null when none did. OnDrag compares the next
        /// hit against it to skip unchanged calls.
        /// </summary>
        private string targetedEntityId;

        /// <summary>
        /// Entry under drag, set by OnDrag and cleared by OnEndDrag; GetCategoryOfRefugeeDragged
        /// reads it.
        /// </summary>
        private PeopleAssignmentEntry refugeeBeingDragged = null;
        #endregion


        #region Injection
        /// <summary>
        /// Each property below asks MainContext for its service on every access; nothing is stored
        /// in this component.
        /// </summary>
        private static Context context { get { return MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        private UserDataModel userData { get { return context.GetInstance<Core.UserDataManager>().GetLocalUserData(); } }
        private PeopleManagementManager peopleManagementManager { get { return context.GetInstance<PeopleManagementManager>(); } }
        private PeopleManagementDragHandler peopleManagementDragHandler { get { return peopleManagementManager.PeopleManagementDragHandler; } }
        private Unity.HomeSiteManager homeSiteManager { get { return context.GetInstance<Unity.HomeSiteManager>(); } }
        private Core.AssignmentManager assignmentManager { get { return context.GetInstance<Core.AssignmentManager>(); } }
        private Core.UserRefugeeManager userRefugeeManager { get { return context.GetInstance<Core.UserRefugeeManager>(); } }
        private HomeSitePoolManager homeSitePoolManager { get { return context.GetInstance<HomeSitePoolManager>(); } }
        #endregion

        public void ConnectWithPeopleManagementUI()
        {
            // Clearing the target makes the first OnDrag after connecting treat any hit as a
            // change, so a preview is rebuilt even over the building that was targeted before.
            targetedEntityId = null;
            peopleManagementDragHandler.ConnectDragEvent(PeopleManagementDragHandler.DragType.PeopleManagementPreview, true);
            peopleManagementDragHandler.OnDrag.AddListener(OnDrag);
            peopleManagementDragHandler.OnEndDrag.AddListener(OnEndDrag);
            // Because this uses +=, connecting twice without disconnecting in between would run
            // OnDeselected twice.
            homeSiteManager.DeselectedCallback += OnDeselected;

            homeSiteManager.ReadWorldObjects();
        }

        public void DisconnectWithPeopleManagementUI()
        {
            // Mirrors each subscription made in ConnectWithPeopleManagementUI.
            peopleManagementDragHandler.DisconnectDragEvent();
            peopleManagementDragHandler.OnDrag.RemoveListener(OnDrag);
            peopleManagementDragHandler.OnEndDrag.RemoveListener(OnEndDrag);
            homeSiteManager.DeselectedCallback -= OnDeselected;
        }

        private void OnDeselected()
        {
            // Dragging is turned back on only in detail mode, where a selected world object makes
            // OnDrag and OnEndDrag ignore drags.
            if(peopleManagementManager.DetailManagementMode)
            {
                peopleManagementDragHandler.ChangeDraggableState(true);
            }
        }

        /// <summary>
        /// 드래그하는 중에 호출됩니다.
        /// 이 메서드에서는 드래그를 수행하는 대상과 타깃 간의 거리를 감지하여, '머지 가능 상태', '일반 드래그 상태'중 적절한 상태로 변경합니다.
        /// </summary>
        public void OnDrag(PeopleAssignmentEntry selectedEntry, PointerEventData eventData)
        {
            // In detail mode with a world object selected, drags are ignored entirely, so neither
            // the preview nor refugeeBeingDragged is updated.
            if (peopleManagementManager.DetailManagementMode && homeSiteManager.SelectedGameObject != null)
                return;

            // Set before the hit test, so GetCategoryOfRefugeeDragged reports the category even
            // while nothing is targeted.
            refugeeBeingDragged = selectedEntry;

            // 드래그중, 마우스의 현재 위치를 기준으로 건물을 감지합니다.
            RaycastHit[] raycastHits = homeSiteManager.InputManager.GetRaycastHits(Unity.InputAuxiliary.GetSingleInputScreenPos());
            // GetRaycastHits returns an array while GetBestHitObject takes a list, hence the copy.
            GameObject bestHitObject = homeSiteManager.GetBestHitObject(new List<RaycastHit>(raycastHits));

            // 객체에 해당하는 이름, ID를 구합니다.
            string foundEntityName;
            string foundObjectId;
            homeSiteManager.GetEntityNameAndIdOfObject(bestHitObject, out foundEntityName, out foundObjectId);

            // 드래그중, 머지 가능 상태가 갱신됨을 감지합니다.
            bool hasEntityChanged = (targetedEntityId != foundEntityName);
            // The comparison is against the stored target, which is null after an ineligible hit.
            // Hovering an ineligible building therefore counts as a change on each call, while
            // hovering the same eligible building returns at once.
            if (hasEntityChanged)
            {
                AssignmentData assignmentData = staticData.GetFirstDataComponent<AssignmentData>(foundObjectId, false);
                // A target is eligible only when static AssignmentData exists for the object id,
                // it has at least one slot, and its category equals the dragged person's ability
                // category. Otherwise the name is dropped and the hit counts as no target.
                if (assignmentData == null || assignmentData.SlotCount == 0 || assignmentData.AssignmentCategory != selectedEntry.RefugeeData.AbilityCategory)
                {
                    foundEntityName = null;
                }

                targetedEntityId = foundEntityName;

                // 이전에 표시되던 체인지 애니메이션을 종료합니다.
                if (currentTargetedUI != null)
                {
                    // The old preview goes back to the pool whenever the target changes, including
                    // a change to no target.
                    homeSitePoolManager.GetObjectBack(currentTargetedUI);
                    currentTargetedUI = null;
                }
            }
            else
            {
                // Same target as on the last call, so the preview already shown stays as it is.
                return;
            }

            // 타깃으로 잡히는 건물이 있을 때
            if (false == string.IsNullOrEmpty(targetedEntityId))
            {
                // At this point foundEntityName equals targetedEntityId, because the eligible
                // branch just assigned it.
                AssignmentUserData assignmentUserData = assignmentManager.GetAssignmentForObjectId(userData, foundEntityName);
                if (assignmentUserData == null)
                {
                    // No user assignment exists for this building, so no preview is shown and the
                    // entry is expanded, as when nothing is targeted.
                    selectedEntry.ExpandSlot();
                    return;
                }

                // This is null unless the assignment is full. In that case it names the person the
                // drop would displace.
                string peopleToBeUnassigned = GetPeopleToBeUnassigned(assignmentUserData, selectedEntry.PeopleName);

                // 재배치 UI 값을 초기화한다.
                selectedEntry.ShrinkSlot();
                // The preview is parented under the building's status indicator canvas, or else
                // under the cargo truck indicator's canvas, and that indicator's canvas
                // arrangement is repositioned.
                HomeStatusIndicator homeStatusIndicator = bestHitObject.GetComponent<HomeStatusIndicator>();
                if (homeStatusIndicator != null)
                {
                    currentTargetedUI = homeSitePoolManager.GetObject<BuildingChangePreviewUI>(homeStatusIndicator.CanvasParent);
                    homeStatusIndicator.UICanvasArrangement.SetPosition();
                }
                else
                {
                    CargoTruckSpaceIndicator cargoTruckIndicator = homeSiteManager.GetCargoTruckIndicator(foundEntityName);
                    if (cargoTruckIndicator != null)
                    {
                        currentTargetedUI = homeSitePoolManager.GetObject<BuildingChangePreviewUI>(cargoTruckIndicator.CanvasParent);
                        cargoTruckIndicator.UICanvasArrangement.SetPosition();
                    }
                    else
                    {
                        // Neither indicator exists, so the entry stays shrunk and no preview is
                        // shown. targetedEntityId keeps the name, so later calls over the same hit
                        // return early.
                        return;
                    }
                }

                if (currentTargetedUI != null)
                {
                    currentTargetedUI.Initialize(targetedEntityId);
                    // Passes the dragged person and the displaced person, which may be null.
                    currentTargetedUI.DisplayUI(true, selectedEntry.PeopleName, peopleToBeUnassigned);
                }
            }
            else
            {
                // There is no eligible target under the pointer.
                selectedEntry.ExpandSlot();
            }
        }

        /// <summary>
        /// 드래그가 끝날 때 호출됩니다.
        /// 이 메서드에서는 이동 애니메이션을 수행하도록 합니다.
        /// </summary>
        public void OnEndDrag(PeopleAssignmentEntry selectedEntry, PointerEventData eventData)
        {
            // Uses the same guard as OnDrag, so a drop made while a world object is selected in
            // detail mode changes nothing and leaves refugeeBeingDragged set.
            if (peopleManagementManager.DetailManagementMode && homeSiteManager.SelectedGameObject != null)
                return;

            refugeeBeingDragged = null; 

            // 타깃 머지 표시가 꺼지지 않은 상태라면, 끈다.
            if (targetedEntityId != null && currentTargetedUI != null)
            {
                homeSitePoolManager.GetObjectBack(currentTargetedUI);
                currentTargetedUI = null;
            }

            // 드래그중, 마우스의 현재 위치를 기준으로 건물을 감지합니다.
            RaycastHit[] raycastHits = homeSiteManager.InputManager.GetRaycastHits(Unity.InputAuxiliary.GetSingleInputScreenPos());
            // The drop target is found again from the pointer position at release instead of
            // reusing targetedEntityId, so the commit depends only on where the drag ends.
            GameObject bestHitObject = homeSiteManager.GetBestHitObject(new List<RaycastHit>(raycastHits));

            // 객체에 해당하는 이름, ID를 구합니다.
            string foundEntityName = null;
            string foundObjectId = null;
            homeSiteManager.GetEntityNameAndIdOfObject(bestHitObject, out foundEntityName, out foundObjectId);

            // 타겟팅된 게 없으면 취소한다.
            if (string.IsNullOrEmpty(foundEntityName))
            {
                return;
            }

            // 건물이 유닛을 수용할 수 없을 때
            AssignmentData assignmentData = staticData.GetFirstDataComponent<AssignmentData>(foundObjectId, false);
            // As in OnDrag, a missing record, a slot count of zero or a category mismatch cancels
            // the drop.
            if (assignmentData == null || assignmentData.SlotCount == 0 || assignmentData.AssignmentCategory != selectedEntry.RefugeeData.AbilityCategory)
            {
                return;
            }

            AssignmentUserData assignmentUserData = assignmentManager.GetAssignmentForObjectId(userData, foundEntityName);
            // Dropping on a building with no user assignment, or on the assignment the person
            // already holds, does nothing.
            if (assignmentUserData == null || (selectedEntry.AssignmentUserData != null && selectedEntry.AssignmentUserData.Id == assignmentUserData.Id))
            {
                return;
            }

            // Picked from the target's current occupants; it is null when the target still has a
            // free slot.
            string peopleToBeUnassigned = GetPeopleToBeUnassigned(assignmentUserData, selectedEntry.PeopleName);

            // 이전의 배치 정보가 있으면 제거한다.
            if (selectedEntry.IsAssigned())
            {
                // Only a person who already holds an assignment is removed from it before the new
                // assignment is made.
                assignmentManager.UnassignPersonFromAssignment(userData, selectedEntry.PeopleName, selectedEntry.AssignmentUserData, true);
            }

            // 배치 정보 추가
            assignmentManager.AssignPersonToAssignment(userData, selectedEntry.PeopleName, assignmentUserData, peopleToBeUnassigned, -1);

            // Refreshed after the data change so the entries show the new placement.
            peopleManagementManager.RefreshPeopleList();
        }

        /// <summary>
        /// Returns None when no drag is in progress; otherwise returns the dragged person's ability
        /// category.
        /// </summary>
        public PeopleAbilityCategory GetCategoryOfRefugeeDragged()
        {
            return refugeeBeingDragged == null ? PeopleAbilityCategory.None : refugeeBeingDragged.RefugeeData.AbilityCategory;
        }

        /// <summary>
        /// Returns null unless the assignment has at least one person and no unassigned slot.
        /// Otherwise it scans the occupants and picks the lowest-level occupant below the dragged
        /// person's level. Failing that, it picks the lowest-grade occupant below their grade, and
        /// failing that, the first occupant. The strict comparisons keep the earlier candidate on
        /// ties.
        /// </summary>
        private string GetPeopleToBeUnassigned(AssignmentUserData assignmentUserData, string comparisonTargetName)
        {
            string peopleToBeUnassigned = null;

            if (assignmentUserData.AssignedPeople.Count > 0 && assignmentManager.GetUnassignedSlots(assignmentUserData) == 0)
            {
                // The dragged person's data seeds both minimums, so an occupant is picked by level
                // or grade only when it is strictly lower than the dragged person's.
                RefugeeData refugeeOfComarisonTarget = userRefugeeManager.GetRefugeeData(comparisonTargetName, false);
                RefugeeData minLevelRefugee = refugeeOfComarisonTarget;
                RefugeeData minGradeRefugee = refugeeOfComarisonTarget;

                for (int i = 0; i < assignmentUserData.AssignedPeople.Count; i++)
                {
                    RefugeeData refugeeData = userRefugeeManager.GetRefugeeData(assignmentUserData.AssignedPeople[i], false);

                    if (refugeeData.Level < minLevelRefugee.Level)
                    {
                        minLevelRefugee = refugeeData;
                    }
                    if (refugeeData.Grade < minGradeRefugee.Grade)
                    {
                        minGradeRefugee = refugeeData;
                    }
                }

                // Example: the dragged person has level 5 and grade 2, and the occupants are A
                // (level 3, grade 4) and B (level 6, grade 1). A is returned for its level below
                // 5, even though B has the lower grade. With occupants A (level 7, grade 1) and B
                // (level 8, grade 3), no level is below 5, so A is returned for its grade below 2.
                peopleToBeUnassigned = assignmentUserData.AssignedPeople[0];
                // Comparing DataName shows whether the scan found anyone lower than the dragged
                // person.
                if (minLevelRefugee.DataName != refugeeOfComarisonTarget.DataName)
                {
                    peopleToBeUnassigned = minLevelRefugee.DataName;
                }
                else if (minGradeRefugee.DataName != refugeeOfComarisonTarget.DataName)
                {
                    peopleToBeUnassigned = minGradeRefugee.DataName;
                }
            }

            return peopleToBeUnassigned;
        }
    }
}
