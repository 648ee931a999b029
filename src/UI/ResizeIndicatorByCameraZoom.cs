/*
 * Scales and raises a set of transforms as the world camera zooms. Each ResizeTarget caches its
 * base scale and position, then UpdateTransform derives both from the zoom rate and the canvas
 * scale. The component binds lazily to the camera of the current simulation mode and subscribes
 * ResizeUI to its update callback, and at home also to home-site updates; OnDestroy unsubscribes
 * both. Nothing resizes until InitializedCollider has cached the targets, which Start does itself
 * when there is no collider or in combat.
 */
using System;
using Obbenor.Game;
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using UnityEngine;
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using UnityEngine.UI;
using Obbenor.Game.Assets;
using Obbenor.Game.World;

namespace Obbenor.Game.UI
{
	public class ResizeIndicatorByCameraZoom : ObjectStatusIndicator
	{
		[Serializable]
		public class ResizeTarget
		{
			public Transform TargetTransform;
			public float ZoomOutHeight;

			/// <summary>
			/// Baselines read by Initialize; ResetPosition refreshes only the position, so scale
			/// keeps its first cached value.
			/// </summary>
			private Vector3 cachedTargetScale;
			private Vector3 cachedTargetPosition;

			public void Initialize()
			{
				cachedTargetScale = this.TargetTransform.localScale;
				cachedTargetPosition = this.TargetTransform.localPosition;
			}

			public void ResetPosition()
			{
				cachedTargetPosition = this.TargetTransform.localPosition;
			}

			public void UpdateTransform(float normalizeRate, float zoomScaleRate, float screenRate)
			{
				// Example with ZoomOutScaleRate 2.5, rate 0.4 and screenRate 1: zoomScaleRate is
				// 1.5, scale becomes 2.5 times the cached scale, and y rises by 0.6 ×
				// ZoomOutHeight. At rate 1, scale is the cached scale times screenRate and there
				// is no offset.
				float newY = ZoomOutHeight * (1.0f - normalizeRate);

				TargetTransform.localScale = (cachedTargetScale + zoomScaleRate * cachedTargetScale) * screenRate;

				Vector3 position = this.TargetTransform.localPosition;
				position.y = cachedTargetPosition.y + newY;
				this.TargetTransform.localPosition = position;
			}
		}

		public ResizeTarget[] TargetObjects;						

		public float ZoomOutScaleRate = 2.5f;
		public bool HasCollider = true;

		private WorldCamera worldCamera;

		private bool isHomeSite;
		private bool isInitialized;

		private static Context context
		{
			get { return MainContext.Instance; }
		}

		private SimulationManager simulationManager
		{
			get { return context.GetInstance<SimulationManager>(true); }
		}

		private HomeSiteManager homeSiteManager
		{
			get { return context.GetInstance<HomeSiteManager>(true); }
		}
		
		private VisitSiteManager visitSiteManager
		{
			get { return context.GetInstance<VisitSiteManager>(true); }
		}

		private HomeSiteUiManager homeSiteUiManager
		{
			get { return context.GetInstance<HomeSiteUiManager>(true); }
		}

		private CombatUIManager combatUIManager
		{
			get { return context.GetInstance<CombatUIManager>(true); }
		}

		private void Start()
		{
			// In other cases the targets stay uncached until an outside InitializedCollider call,
			// such as the one made once a building collider exists.
			if (!this.HasCollider || simulationManager.Mode == SimulationManager.SimMode.Combat)
			{
				InitializedCollider(null);	
			}
			InitializeWorldCamera();
        }

		private void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus == false)
			{
				// Resizes again when the app resumes (pauseStatus false).
				ResizeUI();
			}
		}

		private void InitializeWorldCamera()
		{
			// A non-null camera skips rebinding, so handlers are not subscribed twice.
			if (worldCamera == null)
			{
				if (simulationManager.Mode == SimulationManager.SimMode.Home)
				{
					worldCamera = homeSiteManager.WorldCamera;
					homeSiteManager.UpdatedHomeSite += ResizeUI;
					isHomeSite = true;
				}
				else if (simulationManager.Mode == SimulationManager.SimMode.Combat)
				{
					worldCamera = combatUIManager.WorldCamera;
					isHomeSite = false;
				}
				else if (simulationManager.Mode == SimulationManager.SimMode.Visit)
				{
					worldCamera = visitSiteManager.WorldCamera;
					isHomeSite = false;
				}
				worldCamera.UpdateCameraCallback += ResizeUI;
			}
		}

		public override void InitializedCollider(Collider collider)
		{
			// The collider argument is ignored. The guard keeps cached baselines from being
			// overwritten later by already-resized values.
			if (!isInitialized)
			{
				for (int i=0; i<TargetObjects.Length; i++)
				{
					TargetObjects[i].Initialize();
				}
				isInitialized = true;
				ResizeUI();
			}
		}

		public void ResetPosition()
		{
			for (int i = 0; i < TargetObjects.Length; i++)
			{
				TargetObjects[i].ResetPosition();
			}
			
			if (isInitialized)	// Initialized collider가 이전에 호출됐을 수도 있으므로
			{
				ResizeUI();
			}
		}
		
        public override void UpdateStatus(float deltaSeconds)
		{
		}

		protected void OnDestroy()
		{
			if (worldCamera != null)
			{
				worldCamera.UpdateCameraCallback -= ResizeUI;
			}

			if (isHomeSite && homeSiteManager != null)
			{
				homeSiteManager.UpdatedHomeSite -= ResizeUI;
			}
		}
		
		public void ResizeUI()
		{
			// Called here too because ResizeUI can run from InitializedCollider before Start has
			// bound the camera.
			InitializeWorldCamera();

			if (!isInitialized)
			{
				return;
			}

			float normalizeRate = worldCamera.GetCameraZoomRate();
			float zoomScaleRate = ZoomOutScaleRate * (1.0f - normalizeRate);
			// The canvas x scale multiplies every target's scale so indicators follow screen
			// scaling.
			float screenRate = worldCamera.MainCanvas.transform.localScale.x;

			for (int i=0; i<TargetObjects.Length; i++)
			{
				TargetObjects[i].UpdateTransform(normalizeRate, zoomScaleRate, screenRate);
			}
		}
	}
}
