/*
 * Base behaviour for a combat slot toggle: it wraps a Unity Toggle, passes value changes to a
 * click callback set by subclasses, and recolors itself through the scaler when disabled. Drag
 * events are relayed to registered callbacks. Multi-touch is switched off from a drag's begin to
 * its end. Portrait sprites are found in static data by EntityName and loaded asynchronously into
 * a given Image.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Obbenor.Game.Data;

namespace Obbenor.Game.UI
{
	public abstract class CombatSlotToggle : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
	{
		public delegate void OnToggleBeginDrag(PointerEventData eventData, CombatSlotToggle toggle);
		public delegate void OnToggleEndDrag(PointerEventData eventData, CombatSlotToggle toggle);


		private OnToggleBeginDrag beginDragCallback;
		private OnToggleEndDrag endDragCallback;

		public UIColorScaler ToggleColorScaler;
		public Toggle Toggle;

		protected Action<CombatSlotToggle, bool> onClickCallback;

		/// <summary>
		/// Set once OnDrag sees enough movement; cleared only in OnEndDrag.
		/// </summary>
		protected bool dragging;

		/// <summary>
		/// Lets OnEndDrag act only after a begin that passed the interactable check, so multi-touch
		/// is re-enabled only when it was disabled here.
		/// </summary>
		private bool dragStarted;

		private static IOC.Context context => IOC.MainContext.Instance;
		private IStaticDataModel staticData => context.GetInstance<IStaticDataModel>(true);
		private UISpriteLoader uiSpriteLoader => context.GetInstance<UISpriteLoader>(true);

		public string EntityName { get; protected set; }
		public bool IsSpawnToggle { get; protected set; }

		public void OnClick(bool toggle)
		{
			onClickCallback?.Invoke(this, toggle);
		}

		public void SetToggleState(bool enable)
		{
			Toggle.interactable = enable;
			ToggleColorScaler.ChangeColor(!enable);
		}

		public void SetColorState(bool enable)
		{
			ToggleColorScaler.ChangeColor(!enable);
		}

		protected void LoadPortraitImage(Image image)
		{
			PortraitDataComponent data = staticData.GetFirstDataComponent<PortraitDataComponent>(EntityName, true);
			if (data != null && !data.PortraitAsset.IsNull())
			{
				// Loading is asynchronous; the image keeps its current sprite unless a non-null
				// sprite arrives.
				uiSpriteLoader.LoadSpriteAsset(data.PortraitAsset, (loadedSprite) => { if (loadedSprite != null) { image.sprite = loadedSprite; } }, true);
			}
		}

		protected void LoadSkillPortraitImage(Image image)
		{
			List<PortraitDataComponent> datas = staticData.GetDataComponents<PortraitDataComponent>(EntityName);
			PortraitDataComponent resultData = null;

			// There is no break, so when several components are named Skill, the last one wins.
			for (int i = 0; i < datas.Count; i++)
			{
				if (datas[i].ConstantName == "Skill")
					resultData = datas[i];
			}

			if (resultData != null && !resultData.PortraitAsset.IsNull())
			{
				uiSpriteLoader.LoadSpriteAsset(resultData.PortraitAsset, (loadedSprite) => { if (loadedSprite != null) { image.sprite = loadedSprite; } }, true);
			}
		}

		public bool IsEnable()
		{
			return Toggle.interactable;
		}

		public bool IsActivated()
		{
			return gameObject.activeSelf;
		}

		public void SetActive(bool active)
		{
			this.gameObject.SetActive(active);
		}

		public void ToggleOn(bool toggleOn)
		{
			Toggle.isOn = toggleOn;
		}

		public void InitializeToggleEvent()
		{
			onClickCallback = null;
			Toggle.onValueChanged.RemoveListener(OnClick);
			// Toggle.group must be set when this runs; afterwards the toggle belongs to no group.
			Toggle.group.UnregisterToggle(Toggle);
			Toggle.group = null;
		}

		public virtual void RegisterDragCallback(OnToggleBeginDrag beginDrag, OnToggleEndDrag endDrag)
		{
			// Delegates are combined, so registering the same handler twice calls it twice.
			beginDragCallback += beginDrag;
			endDragCallback += endDrag;
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (!Toggle.interactable) return;
			if (beginDragCallback != null) beginDragCallback(eventData, this);
			dragStarted = true;

			Unity.InputManager.EnableMultiTouch(false);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (!dragStarted) return;
			dragStarted = false;
			if (endDragCallback != null) endDragCallback(eventData, this);
			dragging = false;

			Unity.InputManager.EnableMultiTouch(true);
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!Toggle.interactable) return;
			Vector3 dragVectorDirection = (eventData.position - eventData.pressPosition);

			// Compares the squared distance with 800, so a move from the press point to (20, 20)
			// gives exactly 800 and does not count as dragging.
			if (dragVectorDirection.sqrMagnitude > 100f * 8)
			{
				dragging = true;
			}
		}

		public virtual GameObject CreateInstantiate()
		{
			GameObject go = Instantiate(gameObject);
			return go;
		}
	}
}
