/*
 * Pooled quick-action button shown over a building. Initialize stores the structure and, for
 * quarantine, resource and mission buildings, wires the click to the owning HomeStatusIndicator
 * and picks the image from the building's tags. It then fires the world camera's update callback
 * so zoom-based resizers refresh. InitializedCollider lifts the button to the collider's height
 * and re-caches the resize baseline. UpdateStatus sets the button state from the collect flag for
 * resource buildings, and PoolObjectEnable resets that state whenever the object leaves the pool.
 */
using Obbenor.Game;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
	public class QuickButtonIndicatorUI : MonoBehaviour, IUIPool
	{
		public GameObject QuickCollectCanvas;
		public Button QuickCollectButton;
		public ButtonImageList QuickCollectButtonImageList;
		public QuickButtonStateChanger QuickButtonStateChanger;
		public ResizeIndicatorByCameraZoom IndicatorResizing;

		private Structure structure;
		private TimerEvent busyTimerEvent;
		private bool isResourceBuilding = false;
		private bool canCollectResource = false;

		private WorldCamera worldCamera;

		private static Context context
		{
			get { return MainContext.Instance; }
		}

		private IStaticDataModel staticData
		{
			get { return context.GetInstance<IStaticDataModel>(true); }
		}

		private TimerManager timerManager
		{
			get { return context.GetInstance<TimerManager>(true); }
		}

		private HomeSitePoolManager homeSitePoolManager
		{
			get { return context.GetInstance<HomeSitePoolManager>(true); }
		}
		
		private HomeSiteManager homeSiteManager
		{
			get { return context.GetInstance<HomeSiteManager>(true); }
		}

		public bool IsActive()
		{
			// Reports the canvas child's own active flag, not that of the pooled root object.
			return QuickCollectCanvas.activeSelf;
		}

		public GameObject GetObject()
		{
			return gameObject;
		}

		public void PoolObjectEnable()
		{
			QuickButtonStateChanger.SetButtonState(false);
		}

		public void PoolObjectDisable()
		{
		}

		public void Initialize(HomeStatusIndicator targetIndicator, Structure structure, TimerEvent timerEvent)
		{
			this.structure = structure;

			bool isActiveMode = structure.HasAnyTag(StructureTag.QuarantineStation, StructureTag.ResourceGeneration, StructureTag.MissionBuilding);
			if (isActiveMode)
			{
				// Clearing first keeps a reused pooled button from calling several indicators on
				// one click.
				QuickCollectButton.onClick.RemoveAllListeners();
				QuickCollectButton.onClick.AddListener(() => {
					targetIndicator.OnQuickButtonClicked();
				});
				
				SetQuickButtonImage();
			}

			isResourceBuilding = structure.HasAnyTag(StructureTag.ResourceGeneration);

			// The callback invocation runs every subscribed handler, such as each
			// ResizeIndicatorByCameraZoom.ResizeUI, so all indicators rescale at once.
			worldCamera = Camera.main.GetComponent<WorldCamera>();
			if (worldCamera.UpdateCameraCallback != null)
			{
				worldCamera.UpdateCameraCallback();
			}
		}
		
		public void InitializedCollider(BoxCollider buildingCollider)
		{
			if (buildingCollider != null)
			{
				Vector3 localPosition = QuickCollectButton.transform.localPosition;
				// The button sits at the collider's full height; for example, size.y 6 gives local
				// y 6.
				localPosition.y = buildingCollider.size.y;
				QuickCollectButton.transform.localPosition = localPosition;
			}

			if (IndicatorResizing != null)
			{
				// Re-caching after the move makes later zoom offsets add to the new height rather
				// than the old one.
				IndicatorResizing.ResetPosition();
			}
		}

		public void UpdateStatus(bool structureBusy, bool isSpecialMode, bool canCollectResource)
		{
			if (structure == null)
			{
				return;
			}

			// Stored even when the button state below is left alone, so CanCollectResource can
			// differ from what the button shows.
			this.canCollectResource = canCollectResource;

			// 자원 생산 건물이면 타이머 액티브 바 대신 퀵 버튼을 사용하도록 함
			if (!structureBusy && QuickCollectCanvas.activeSelf && isResourceBuilding)
			{
				// The state passed is the inverse of the flag: a collectable building gets false,
				// the same state PoolObjectEnable sets.
				QuickButtonStateChanger.SetButtonState(!canCollectResource);
			}
		}

		private void SetQuickButtonImage()
		{
			string targetImageName = SetButtonImageListName();

			if (!string.IsNullOrEmpty(targetImageName))
			{
				QuickCollectButtonImageList.ChangeButton(targetImageName);
			}
		}

		/// <summary>
		/// Tags are checked in the order resource, quarantine, mission, so a building with several
		/// tags takes the first. A resource kind other than Gas or Supply returns empty and leaves
		/// the image unchanged.
		/// </summary>
		private string SetButtonImageListName()
		{
			string targetImageName = string.Empty;
			if (structure.HasTag(StructureTag.ResourceGeneration))
			{
				ResourceGenerationData rData = staticData.GetFirstDataComponent<ResourceGenerationData>(structure.Name);
				if (rData.ResourceKind == Currency.Gas)
				{
					targetImageName = "Gas";
				}
				else if (rData.ResourceKind == Currency.Supply)
				{
					targetImageName = "Supply";
				}
			}
			else if (structure.HasTag(StructureTag.QuarantineStation))
			{
				targetImageName = "Refugee";
			}
			else if (structure.HasTag(StructureTag.MissionBuilding))
			{
				targetImageName = "Mission";
			}
			
			return targetImageName;
		}

		public bool IsResourceCollectButton()
		{
			return isResourceBuilding;
		}

		public bool CanCollectResource()
		{
			return canCollectResource;
		}
	}
}
