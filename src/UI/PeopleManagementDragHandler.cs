using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Obbenor.Game.IOC;
using Obbenor.Game.Data;
using Obbenor.Game.Core;
using Obbenor.Game.Util;
using Obbenor.Game.Unity;

namespace Obbenor.Game.UI
{
	/// <summary>
	/// 인력관리에서 사용되는 드래그 기능을 가지는 클래스
	/// </summary>
	public class PeopleManagementDragHandler : MonoBehaviour
	{
		/// <summary> 인력관리에서 사용되는 드레그 타입 </summary>
		public enum DragType
		{
			/// <summary>
			/// None is the value that DisconnectDragEvent sets.
			/// </summary>
			None,
			BuildingAssignement,
			QuarantineStation,
			MissionSystem, // 임무
			PeopleManagementPreview, // 미리보기
		}

		/// <summary> 드레그 타입 확보 및 설정 </summary>
		public DragType CurrentDragType { get; set; }

		/// <summary> 드래그로 인정되는 위쪽 방향과의 최소 내적 값 </summary>
		private const float degreeToDrag = 0.5f;

		/// <summary> 최소 드래그 시 거리 </summary>
		private const float sqrDistanceToDrag = 1000f;

		/// <summary> 드래그 리스트 관리 </summary>
		public ScrollRect PeopleListScroll;

		/// <summary> 드래그 시작할 때, 이벤트 콜백 </summary>
		[HideInInspector]
		public AssignmentDragEvent OnBeginDrag;

		/// <summary> 드래그 중일 때, 이벤트 콜백 </summary>
		[HideInInspector]
		public AssignmentDragEvent OnDrag;

		/// <summary> 드래그 종료 시, 이벤트 콜백 </summary>
		[HideInInspector]
		public AssignmentDragEvent OnEndDrag;

		/// <summary> 드래그 가능 여부 </summary>
		private bool draggable = false;

		/// <summary> 드래그 시작 여부 </summary>
		private bool isStartDrag = false;

		/// <summary> 드래그 중 여부 </summary>
		private bool isDragging = false;

		/// <summary> 드래그 중인 대상 엔트리 </summary>
		private PeopleAssignmentEntry dragEntry = null;

		/// <summary> 드래그 포지션 </summary>
		private Vector3 dragPosition;

		/// <summary> 드래그 중일 때 대상 인력 엔트리 </summary>
		private PeopleAssignmentEntry currentSelectedEntry = null;

		/// <summary> 드래그 중일 때 이벤트 데이터 </summary>
		private PointerEventData currentPointerEventData = null;

		/// <summary> 인력 엔트리 리스트 </summary>
		private List<PeopleAssignmentEntry> peopleList;

		/// <summary> 드래그 시 스크린 스크롤 관련 기능 모듈 </summary>
		private ScreenScrollDuringDrag screenScroller = new ScreenScrollDuringDrag();

		#region Context, Data, manager

		private static Context context
		{
			get { return MainContext.Instance; }
		}

		private HomeSiteManager homeSiteManager
		{
			get { return context.GetInstance<HomeSiteManager>(); }
		}

		private PeopleManagementManager peopleManagementManager
		{
			get { return context.GetInstance<PeopleManagementManager>(); }
		}

		private BuildingInfoPopupManager buildingInfoPopup
		{
			get { return context.GetInstance<BuildingInfoPopupManager>(); }
		}

		private AssignmentManager assignmentManager
		{
			get { return context.GetInstance<AssignmentManager>(); }
		}

		private UserDataModel userData
		{
			get
			{
				return context.GetInstance<UserDataManager>().GetLocalUserData();
			}
		}

		private IStaticDataModel staticData
		{
			get
			{
				return context.GetInstance<IStaticDataModel>();
			}
		}

		private QuarantineStationManager quarantineStationManager
		{
			get { return context.GetInstance<QuarantineStationManager>(); }
		}

		private UserRefugeeManager userRefugeeManager
		{
			get
			{
				return context.GetInstance<UserRefugeeManager>();
			}
		}

		private MissionUIManager missionUIManager
		{
			get
			{
				return context.GetInstance<MissionUIManager>();
			}
		}

		private BuildingInfoPopupManager buildingInfoPopupManager
		{
			get
			{
				return context.GetInstance<BuildingInfoPopupManager>();
			}
		}

		#endregion

		/// <summary>
		/// 이벤트 초기화
		/// </summary>
		/// <param name="peopleList"> 인력 데이터 리스트 </param>
		public void InitializeDragEvent(List<PeopleAssignmentEntry> peopleList)
		{
			if (peopleList == null)
			{
				return;
			}

			this.peopleList = peopleList;

			int count = peopleList.Count;
			// Only listeners are added here, so calling this again on the same entries registers
			// each handler a second time.
			for (int i = count - 1; i >= 0; i--)
			{
				var peopleEntry = peopleList[i];
				RegisterDragEvent(peopleEntry);
			}
		}

		/// <summary>
		/// 연동할 드래그 이벤트 연동(Popup의 Bounds, 건물 Bounds 기타등등)
		/// </summary>
		/// <param name="type"> 드래그 타입 </param>
		/// <param name="draggable"> 드래그 가능여부 </param>
		public void ConnectDragEvent(DragType type, bool draggable)
		{
			this.CurrentDragType = type;
			this.draggable = draggable;
		}

		/// <summary>
		/// 드래그 이벤트 연동 해제
		/// </summary>
		public void DisconnectDragEvent()
		{
			this.CurrentDragType = DragType.None;
			this.draggable = false;
		}

		/// <summary>
		/// 드레그 기능 Enable
		/// </summary>
		public void ChangeDraggableState(bool value)
		{
			this.draggable = value;
		}

		private void Update()
		{
			if (isDragging && dragEntry != null)
			{
				RectTransform rectTransform = dragEntry.rectTransform;
				// Eases toward the pointer each frame at 7.5 times deltaTime of the remaining gap,
				// so the copy trails the finger instead of snapping.
				rectTransform.position = rectTransform.position + (dragPosition - dragEntry.rectTransform.position) * Time.deltaTime * 15f / 2;
				Vector3 pos = dragEntry.rectTransform.localPosition;
				// z is reset in local space so the copy stays on the UI plane after the
				// world-space move.
				pos.z = 0f;
				dragEntry.rectTransform.localPosition = pos;
			}
		}

		/// <summary>
		/// 씬 내 인력 pool List에 있는 entry에 대해서 이벤트를 연동시켜 줍니다.
		/// </summary>
		/// <param name="peopleEntry"> 연동시킬 대상 인력 엔트리 </param>
		private void RegisterDragEvent(PeopleAssignmentEntry peopleEntry)
		{
			peopleEntry.OnBeginDrag.AddListener(BeginDrag);
			peopleEntry.OnDrag.AddListener(Drag);
			peopleEntry.OnEndDrag.AddListener(EndDrag);
		}

		/// <summary>
		/// 드래그가 시작됨[커스텀]
		/// </summary>
		/// <param name="selectedEntry"> 드래그 시작시키게 된 대상 인력 엔트리 입니다. </param>
		/// <param name="eventData"> 유니티 uGUI Pointer의 이벤트 데이터 입니다. </param>
		public void BeginDrag(PeopleAssignmentEntry selectedEntry, PointerEventData eventData)
		{
			// 오브젝트 생성으로 드래깅을 시작하는데 성공했는지 여부를 담습니다.
			// isStartDrag가 true일 경우, 실제 오브젝트의 드래깅이 시작 된것입니다.
			if (dragEntry != null)
			{
				// A leftover copy from an unfinished drag is removed before a new drag starts, so
				// only one copy exists at a time.
				Object.Destroy(dragEntry.gameObject);
			}
			isStartDrag = false;
			isDragging = false;
			dragEntry = null;

			// 드래그 대상과 것을 핸들링 하기 위한 엔트리
			this.currentSelectedEntry = selectedEntry;
			this.currentPointerEventData = eventData;

			// 월드 입력을 블락 시켜 줍니다.
			++homeSiteManager.InputManager.BlockWorldInput;
			
			// 드래깅이 허용되지 않거나, 인력이 대기 중 일 때는 처리를 무시합니다.
			if (draggable == false || selectedEntry.IsDisabled)
			{
				// Disabled entries and a disconnected handler pass the gesture to the scroll view
				// so the list still scrolls.
				PeopleListScroll.OnBeginDrag(eventData);
				return;
			}

			// 터치 또는 클릭이 감지된 위치와 현재 위치의 직선 벡터.
			Vector3 distance = (eventData.position - eventData.pressPosition);
			// 직선 벡터를 정규화 합니다.
			var dragDirection = distance.normalized;
			// 직선 벡터를 정규화 한 방향벡터의 내적
			var dotY = Vector3.Dot(dragDirection, Vector3.up);

			// Only a mostly upward move past the distance threshold pulls a worker out; sideways
			// or short moves scroll the list.
			if (dotY > degreeToDrag && distance.sqrMagnitude > sqrDistanceToDrag)
			{
				StartDragObject(selectedEntry, eventData);
				if (OnBeginDrag != null)
				{
					OnBeginDrag.Invoke(dragEntry, eventData);
				}
			}
			else
			{
				PeopleListScroll.OnBeginDrag(eventData);
			}
		}

		/// <summary>
		/// 드래그가 진행 중됨[커스텀]
		/// </summary>
		/// <param name="selectedEntry"> 드래그 시작시키게 된 대상 인력 엔트리 입니다. </param>
		/// <param name="eventData"> 유니티 uGUI Pointer의 이벤트 데이터 입니다. </param>
		public void Drag(PeopleAssignmentEntry selectedEntry, PointerEventData eventData)
		{
			if (draggable == false || selectedEntry.IsDisabled)
			{
				PeopleListScroll.OnDrag(eventData);
				return;
			}

			// 터치 또는 클릭이 감지된 위치와 현재 위치의 직선 벡터.
			Vector3 distance = (eventData.position - eventData.pressPosition);
			// 직선 벡터를 정규화 합니다.
			var dragDirection = distance.normalized;
			// 직선 벡터를 정규화 한 방향벡터의 내적
			var dotY = Vector3.Dot(dragDirection, Vector3.up);

			this.currentSelectedEntry = selectedEntry;
			this.currentPointerEventData = eventData;
			// 드래깅이 시작 하지 않았을 때
			if (isStartDrag == false)
			{
				if (dotY > degreeToDrag && distance.sqrMagnitude > sqrDistanceToDrag)
				{
					// A drag that began as a scroll can still turn into a worker drag later, once
					// the pointer passes the same direction and distance test.
					StartDragObject(selectedEntry, eventData);
					if (OnDrag != null)
					{
						OnDrag.Invoke(dragEntry, eventData);
					}
				}
				else
				{
					PeopleListScroll.OnDrag(eventData);
				}
			}
			else // 드래깅이 시작한 상태
			{
				// isDragging becomes true only on the first Drag after the copy is made, so Update
				// starts moving it one event later.
				isDragging = true;
				dragPosition = homeSiteManager.UICamera.ScreenToWorldPoint(eventData.position);

				// [상세 관리 모드에서만 동작]
				// 실제로 손가락과 함께 드래깅하면서 스크린 스크롤을 조작합니다.
				// 상세 관리 모드가 아닐 경우에는 스크린 스크롤을 하지 않습니다.
				// 빌딩 상세 정보 팝업이 활성화 중일 때에는 스크린 스크롤을 처리하지 않습니다.
				if (peopleManagementManager.DetailManagementMode && !buildingInfoPopupManager.IsOpened())
                {
					// 스크린 스크롤 실행
					screenScroller.CheckDragCorner(dragPosition, homeSiteManager.UICamera, IsDragging);
				}
				

				if (OnDrag != null)
				{
					OnDrag.Invoke(dragEntry, eventData);
				}

				// 인력리스트와 No Assignment
				if (IsLocationValidWithPeopleList(eventData.position))
				{
					// 오버레이 표시 안함
					dragEntry.HideHighlightFrame();
					
				}
				else
				{
					dragEntry.ShowHighlightFrame();
				}
			}
		}

		/// <summary>
		/// 강제로 드래그하고 있던 객체를 end 시뮬레이션 합니다.
		/// </summary>
		public void CallEndDrag()
        {
			// Uses the entry and event data saved by the last BeginDrag or Drag; after EndDrag
			// both are null.
			EndDrag(currentSelectedEntry, currentPointerEventData);
		}

		/// <summary>
		/// 드래그가 종료 됨[커스텀]
		/// </summary>
		/// <param name="selectedEntry"> 드래그 시작시키게 된 대상 인력 엔트리 입니다. </param>
		/// <param name="eventData"> 유니티 uGUI Pointer의 이벤트 데이터 입니다. </param>
		public void EndDrag(PeopleAssignmentEntry selectedEntry, PointerEventData eventData)
		{
			isDragging = false;
			// 월드 입력을 블락 시켜 줍니다 (블락을 해제합니다)
			--homeSiteManager.InputManager.BlockWorldInput;

			this.currentSelectedEntry = null;
			this.currentPointerEventData = null;

			if (draggable == false || selectedEntry.IsDisabled)
			{
				PeopleListScroll.OnEndDrag(eventData);
				return;
			}

			if (isStartDrag && dragEntry != null)
			{
				try
				{
					if (OnEndDrag != null)
					{
						OnEndDrag.Invoke(dragEntry, eventData);
					}

					// Called after OnEndDrag so the list shows any assignment that handler made.
					peopleManagementManager.RefreshPeopleList();

					Object.Destroy(dragEntry.gameObject);
					dragEntry = null;
				}
				catch
				{
					Object.Destroy(dragEntry.gameObject);
					dragEntry = null;
				}
			}
			else
			{
				PeopleListScroll.OnEndDrag(eventData);
			}
		}

		/// <summary>
		/// 스크린 좌표가 인력리스트 안에 있는지 확인
		/// 다만 리스트가 존재하지 않을 경우에는 이벤트Rect 내부인지도 체크합니다.
		/// </summary>
		/// <param name="screenPos">스크린 좌표</param>
		/// <param name="targetEntry">해당 Entry</param>
		public bool IsLocationValidWithPeopleList(Vector3 screenPos, out PeopleAssignmentEntry targetEntry, out int listIndex)
		{
			targetEntry = null;
			listIndex = -1;

			// Entries are tested in list order and the first hit wins; if none is hit, a point
			// over the list background still counts as valid, with targetEntry null and listIndex
			// -1.
			int count = peopleList.Count;

			for (int i = 0; i < count; ++i)
			{
				if(UiUtil.CheckCameraRenderUIValid(screenPos, peopleList[i].rectTransform, homeSiteManager.UICamera))
                {
					targetEntry = peopleList[i];
					listIndex = i;
					return true;
				}
			}

			// 인력리스트 내부에 없다면 피플리스트 내부인지 확인해 봅니다.
			if (IsLocationValidWithPeopleList(screenPos))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// 스크린 좌표가 인력리스트 안에 있는지 확인
		/// 다만 리스트가 존재하지 않을 경우에는 이벤트Rect 내부인지도 체크합니다.
		/// </summary>
		/// <param name="screenPos">스크린 좌표</param>
		public bool IsLocationValidWithPeopleList(Vector3 screenPos)
		{
			if(UiUtil.CheckCameraRenderUIValid(screenPos, peopleManagementManager.PeopleListBackground, homeSiteManager.UICamera))
            {
				return true;
			}

			return false;
		}

		/// <summary>
		/// 드래깅을 하고 있는지 여부를 리턴합니다.
		/// </summary>
		/// <returns>현재 드래깅 하고있는지 여부</returns>
		public bool IsDragging()
		{
			return isDragging;
		}

		/// <summary>
		/// 실제 객체가 드래그 되도록 합니다.
		/// 시작 드래그의 시작
		/// </summary>
		/// <param name="selectedEntry">대상 Entry</param>
		private void StartDragObject(PeopleAssignmentEntry selectedEntry, PointerEventData eventData)
		{
			// Set before the copy exists; Drag uses this flag to switch from scrolling to moving
			// the copy.
			isStartDrag = true;

			// selectedEntry를 복사해서 생성
			// 생성한 객체를 드래깅 합니다.
			dragEntry = Instantiate(selectedEntry);
			// The copy is placed under the management UI root so it is not clipped by the scroll
			// view, then moved back to the original's world position.
			dragEntry.rectTransform.SetParent(peopleManagementManager.PeopleManagementUI.transform);
			dragEntry.rectTransform.position = selectedEntry.transform.position;
			// Scale is reset since reparenting can carry over the scroll content's scale.
			dragEntry.rectTransform.localScale = Vector3.one;
			dragEntry.DisplayAssignmentEntry(userData, selectedEntry.RefugeeData.DataName, selectedEntry.IsRefugee, false, 0, false);
		}

		private void OnApplicationFocus(bool focusStatus)
		{
			// Losing focus mid-drag removes the copy, since its end event may never arrive.
			if(IsDragging() && !focusStatus && dragEntry != null)
			{
				Object.Destroy(dragEntry.gameObject);
				dragEntry = null;
			}
		}
	}
}
