/*
 * Building overlay used on a visited site. Initialize places the mesh-height object through the
 * base class and fills the building name. For an armory or Zlab that is not itself upgrading, it
 * finds the site's upgrade timer, loads its portrait and adds an effect to the visual.
 * UpdateStatus shows the name and normal canvases only while this structure is the visit manager's
 * selection and PlayOpenAnimation has enabled them. InitializedCollider lifts the top UI above the
 * collider.
 */
using System;
using Obbenor.Game;
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.Unity;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.World;

namespace Obbenor.Game.UI
{
	public class VisitStatusIndicator : ObjectStatusIndicator
	{
		private const int QuickCollectRefreshTimeMinutes = 10;

		public GameObject CanvasObject;
		public Text BuildingNameText;
		public RectTransform BuildingNameTransform;
		public GameObject NormalCanvas;
		public GameObject TopUIObject;
		public GameObject NameTextObject;
		public GameObject SliderPortraitObject;
		public Image SliderPortraitImage;
		public Animator OpenAnimator;

		public Structure Structure { get; private set; }
		private VisitSiteManager visitSiteManager;

		private TimerEvent busyTimerEvent;
		private bool isResourceBuilding = false;

		private bool showNormalCanvas = true;
		
		private const float ViewportTooptipPositionRatio = -0.055f;
		private const float TooltipLimitPosition = 0.65f;

		private const int BuildingNameFontSize = 38;
		private const int BuildingLevelFontSize = 30;
		
		private static Context context
		{
			get { return MainContext.Instance; }
		}

		private IStaticDataModel staticData
		{
			get { return context.GetInstance<IStaticDataModel>(true); }
		}

		private UserDataManager userDataManager
		{
			get { return context.GetInstance<UserDataManager>(true); }
		}

		private TimerManager timerManager
		{
			get { return context.GetInstance<TimerManager>(true); }
		}

		private WorldEngine worldEngine
		{
			get { return context.GetInstance<WorldEngine>(true); }
		}

		private UISpriteLoader uiSpriteLoader
		{
			get { return context.GetInstance<UISpriteLoader>(true); }
		}

		private UserRefugeeManager userRefugeeManager
		{
			get { return context.GetInstance<UserRefugeeManager>(true); }
		}

		private BuffEffectManager buffEffectManager
		{
			get { return context.GetInstance<BuffEffectManager>(true); }
		}

		public override void Initialize(GameObject visualObject, World.WorldObject worldObject, bool firstTime)
		{
			base.Initialize(visualObject, worldObject, firstTime);

			// Kept in a field for the selection check in UpdateStatus.
			visitSiteManager = context.GetInstance<VisitSiteManager>(true);

			Structure = worldObject as Structure;

			StructureData sdata = staticData.GetFirstDataComponent<StructureData>(worldObject.Name);
			// Without static data, both the name and the timer setup are skipped.
			if (sdata == null) {
				return;
			}

			// Nature objects get the plain display name. Other structures get the sized
			// name-and-level form built from the two font-size constants.
			if (!Structure.HasTag(StructureTag.Nature))
			{
				BuildingNameText.text = DataUtil.GetDisplayNameOnBuilding(sdata.EntityName, BuildingNameFontSize, BuildingLevelFontSize);
			}
			else
			{
				BuildingNameText.text = DataUtil.GetDisplayName(sdata.EntityName);
			}
			
			// Width is kept and height is set to the text's preferred height, so the rect fits
			// multi-line names.
			BuildingNameTransform.sizeDelta = new Vector2(BuildingNameTransform.sizeDelta.x, BuildingNameText.preferredHeight);

			if (sdata.HasTag(StructureTag.Armory))
			{
				// Armory shows the ability upgrade portrait and effect only while the building
				// itself is not upgrading.
				if (!timerManager.IsBuildingUpgrading(worldEngine.SiteUserData, Structure.Id))
				{
					// The timer comes from worldEngine.SiteUserData. With no running upgrade it is
					// null, and neither portrait nor effect is added.
					busyTimerEvent = timerManager.GetAbilityUpgradeTimer(worldEngine.SiteUserData);
					if (busyTimerEvent != null)
					{
						LoadPortraitImage();
					
						EffectHandler effectHandler = visualObject.GetComponentInChildren<EffectHandler>();
						if(effectHandler != null)
						{
							effectHandler.AddEffect(Effects.WarTruckAbilityUpgrading, false, false, true);
						}
					}
				}
			}
			else if (sdata.HasTag(StructureTag.Zlab))
			{
				// Zlab shows the zombie upgrade only while the building is not upgrading, the
				// same as the armory check.
				if (!timerManager.IsBuildingUpgrading(worldEngine.SiteUserData, Structure.Id))
				{
					busyTimerEvent = timerManager.GetZombieUpgradeTimer(worldEngine.SiteUserData);
					if (busyTimerEvent != null)
					{
						LoadPortraitImage();
						EffectHandler effectHandler = visualObject.GetComponentInChildren<EffectHandler>();
						if(effectHandler != null)
						{
							effectHandler.AddEffect(Effects.ZLabZombieUpgrading, false, false, true);
						}
					}
				}
			}
		}
		
		public override void InitializedCollider(Collider collider)
		{
            // A null collider casts to null and leaves the top UI where it is.
            BoxCollider buildingCollider = (BoxCollider)collider;
			if (buildingCollider != null)
			{
				Vector3 canvasPosition = TopUIObject.transform.localPosition;
				// Example: collider size.y 6 puts the top UI at local y 6.5.
				canvasPosition.y = buildingCollider.size.y + 0.5f;
				TopUIObject.transform.localPosition = canvasPosition;
			}
		}

        public override void UpdateStatus(float deltaSeconds)
		{
            if (Structure == null)
			{
				return;
			}

			bool isSelectedStructrue = (visitSiteManager.SelectedStructure == Structure);

			// Deselection clears the flag, so reselecting alone does not show the canvases again;
			// PlayOpenAnimation must set it.
			if (!isSelectedStructrue)
			{
				showNormalCanvas = false;
			}

			// Comparing first avoids calling SetActive every frame. CanvasObject always follows
			// NormalCanvas.
			if (NormalCanvas.activeSelf != (isSelectedStructrue && showNormalCanvas))
			{
				NormalCanvas.SetActive(isSelectedStructrue && showNormalCanvas);
				CanvasObject.SetActive(NormalCanvas.activeSelf);
			}

			if (NameTextObject.activeSelf != (isSelectedStructrue && showNormalCanvas))
			{
				NameTextObject.SetActive(isSelectedStructrue && showNormalCanvas);
			}
		}

		private void LoadPortraitImage()
		{
			// Upgrade timers look up the portrait in static data by the event's target, while
			// mission timers use the refugee found by BuildingOrTruckId. Other event types load
			// nothing.
			if (busyTimerEvent.Type == TimerEvent.EventType.AbilityUpgrade || busyTimerEvent.Type == TimerEvent.EventType.ZombieUpgrade)
			{
				PortraitDataComponent portraitData = staticData.GetFirstDataComponent<PortraitDataComponent>(busyTimerEvent.TargetOfEvent);
				if (portraitData != null && !portraitData.PortraitAsset.IsNull())
				{
					// The sprite arrives through a callback; a null result leaves the current
					// sprite in place.
					uiSpriteLoader.LoadSpriteAsset(portraitData.PortraitAsset, (Sprite loadedSprite) =>
					{
						if (loadedSprite != null)
						{
							SliderPortraitImage.sprite = loadedSprite;
						}
					});
				}
			} 
			else if (busyTimerEvent.Type == TimerEvent.EventType.Mission)
			{
				RefugeeData refugeeData = userRefugeeManager.GetRefugeeData(busyTimerEvent.BuildingOrTruckId);
				AssetLink portraitLink = userRefugeeManager.GetRefugeePortrait(refugeeData);
				
				if (portraitLink != null && !portraitLink.IsNull())
				{
					uiSpriteLoader.LoadSpriteAsset(portraitLink, (Sprite loadedSprite) =>
					{
						if (loadedSprite != null)
						{
							SliderPortraitImage.sprite = loadedSprite;
						}
					});
				}
			}
		}

		public void PlayOpenAnimation()
		{
			// Without an animator nothing changes, and the flag stays as UpdateStatus left it.
			if (OpenAnimator != null)
			{
				showNormalCanvas = true;
				// Both canvases turn on at once so the animation shows before the next
				// UpdateStatus, which keeps them on only if this structure is still selected.
				NormalCanvas.SetActive(true);
				CanvasObject.SetActive(true);
				OpenAnimator.SetTrigger("Open");
			}
		}
	}
}
