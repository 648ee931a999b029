/*
 * Lets the player drag an occupied quarantine-station slot onto the people management list to
 * accept that refugee into the site. Each slot's begin, drag and end events create a floating copy
 * of the entry. The copy eases toward the pointer every frame and is destroyed on release. Every
 * handler does nothing useful unless ConnectWithPeopleManagementUI has run and
 * DisconnectWithPeopleManagementUI has not run since. World input is blocked by a counter that
 * BeginDrag raises and EndDrag lowers, both before the connection check, so the pair stays
 * balanced either way. The copy is held in dragEntry, which Update, EndDrag and OnApplicationFocus
 * all read and may destroy.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Obbenor.Game.UI
{
	public class QuarantineStationDragHandler : MonoBehaviour
	{
		private bool isConnected = false;
		/// <summary>
		/// Set by BeginDrag only when the pressed slot holds a refugee, and reset on the next
		/// BeginDrag.
		/// </summary>
		private bool isStartDrag = false;
		/// <summary>
		/// Set by the first Drag call after a valid start; Update moves the copy only while this is
		/// true.
		/// </summary>
		private bool isDragging = false;
		private PeopleAssignmentEntry dragEntry;
		private Vector3 dragPosition;

		private static IOC.Context context
		{
			get { return IOC.MainContext.Instance; }
		}
		private HomeSiteManager homeSiteManager
		{
			get { return context.GetInstance<HomeSiteManager>(); }
		}
		private QuarantineStationManager quarantineStationManager
		{
			get { return context.GetInstance<QuarantineStationManager>(); }
		}
		private PeopleManagementManager peopleManagementManager
		{
			get { return context.GetInstance<PeopleManagementManager>(); }
		}
		private PeopleManagementDragHandler peopleManagementDragHandler
		{
			get { return peopleManagementManager.PeopleManagementDragHandler; }
		}
		private UserRefugeeManager userRefugeeManager
		{
			get { return context.GetInstance<UserRefugeeManager>(); }
		}
		private UserDataModel userData
		{
			get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
		}

		/// <summary>
		/// Each call adds listeners again through AddListener, so calling this twice on the same
		/// slots would run every handler twice per event.
		/// </summary>
		public void InitializeDragEvent(PeopleAssignmentEntry[] buildingAssignmentSlots)
		{
			int length = buildingAssignmentSlots.Length;
			for (int index = length - 1; index >= 0; --index)
			{
				RegisterDragEvent(buildingAssignmentSlots[index]);
			}
		}

		public void ConnectWithPeopleManagementUI()
		{
			isConnected = true;
			peopleManagementDragHandler.ConnectDragEvent(PeopleManagementDragHandler.DragType.QuarantineStation, false);
		}

		public void DisconnectWithPeopleManagementUI()
		{
			isConnected = false;
			peopleManagementDragHandler.DisconnectDragEvent();
		}

		private void Update()
		{
			if (isDragging && dragEntry != null)
			{
				RectTransform entryRectTransform = dragEntry.rectTransform;
				// Moves a fraction 7.5 × deltaTime of the remaining gap each frame, so the copy
				// eases in rather than snapping; at 60 fps that is 0.125, or one eighth of the
				// distance per frame.
				entryRectTransform.position = entryRectTransform.position + (dragPosition - dragEntry.rectTransform.position) * Time.deltaTime * 7.5f;
				Vector3 entryLocalPosition = entryRectTransform.localPosition;
				// The world point from the UI camera can carry depth, so local z is flattened to
				// keep the copy in the canvas plane.
				entryLocalPosition.z = 0f;
				entryRectTransform.localPosition = entryLocalPosition;
			}
		}

		private void RegisterDragEvent(PeopleAssignmentEntry peopleEntry)
		{
			peopleEntry.OnBeginDrag.AddListener(BeginDrag);
			peopleEntry.OnDrag.AddListener(Drag);
			peopleEntry.OnEndDrag.AddListener(EndDrag);
		}

		public void BeginDrag(PeopleAssignmentEntry selectedEntry, PointerEventData eventData)
		{
			// Any copy left from an earlier drag is destroyed first, so at most one floating entry
			// exists.
			if(dragEntry != null)
			{
				Destroy(dragEntry.gameObject);
			}
			isStartDrag = false;
			isDragging = false;
			dragEntry = null;

			homeSiteManager.InputManager.BlockWorldInput++;

			if (!isConnected)
			{
				return;
			}

			if (!selectedEntry.IsEmptyEntry())
			{
				isStartDrag = true;
				// The clone is parented under the people management UI so it can move over it;
				// scale is reset because the new parent's scale may differ from the slot's.
				dragEntry = Instantiate<PeopleAssignmentEntry>(selectedEntry);
				dragEntry.rectTransform.SetParent(peopleManagementManager.PeopleManagementUI.transform);
				dragEntry.rectTransform.position = selectedEntry.rectTransform.position;
				dragEntry.rectTransform.localScale = Vector3.one;
				dragEntry.DisplayAssignmentEntry(userData, selectedEntry.RefugeeData.DataName, false, false, 0, false);
			}
		}

		public void Drag(PeopleAssignmentEntry selectedEntry, PointerEventData eventData)
		{
			if (!isConnected)
			{
				return;
			}

			if (isStartDrag)
			{
				isDragging = true;

				// Only the target is stored here; Update does the movement.
				dragPosition = homeSiteManager.UICamera.ScreenToWorldPoint(eventData.position);

				// The highlight frame is hidden over a valid drop location and shown anywhere
				// else.
				if (peopleManagementDragHandler.IsLocationValidWithPeopleList(eventData.position))
				{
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

			if (!isConnected)
			{
				return;
			}

			if (isStartDrag && dragEntry != null)
			{
				try
				{
					PeopleAssignmentEntry endDragEntry = null;
					string structureId = quarantineStationManager.StructureId;

					int assignmentEntryIndex = -1;
					// The drop counts only when the pointer is released over a valid people-list
					// location; the entry and index it returns are not used here.
					if (peopleManagementDragHandler.IsLocationValidWithPeopleList(eventData.position, out endDragEntry, out assignmentEntryIndex))
					{
						userRefugeeManager.AcceptRefugee(userData, dragEntry.RefugeeData.DataName, structureId);
						quarantineStationManager.RefreshUI();
					}

					Destroy(dragEntry.gameObject);
					dragEntry = null;
				} catch
				{
					Destroy(dragEntry.gameObject);
					dragEntry = null;
				}
			}
		}

		private void OnApplicationFocus(bool focusStatus)
		{
			// isDragging stays set until the next EndDrag, but Update skips its work because
			// dragEntry is now null.
			if (isDragging && !focusStatus && dragEntry != null)
			{
				Destroy(dragEntry.gameObject);
				dragEntry = null;
			}
		}
	}
}
