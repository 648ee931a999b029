/*
 * Highlights a building by moving its hierarchy onto highlight layers and pulsing the colour of
 * the listed mesh and sprite renderers. The component disables itself in Start and is enabled only
 * while flashing, so Update advances the 1.6-second cycle only during a flash. Each change of
 * flash state resets the cycle and repaints once. Initialize must be called first, because without
 * a parent object both SetHighlighted overloads do nothing. SetTransparent only stores a flag,
 * which the next repaint applies by lowering alpha and hiding MeshObjectsToDisable.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using UnityEngine;

namespace Obbenor.Game.Unity
{
	public class BuildingHighlighter: MonoBehaviour
	{
		public const string BackHighlightLayerName = "BackHighlightLayer";
		public const string FrontHighlightLayerName = "FrontHighlightLayer";
		private const string OutlineLayerName = "Outline";

		private const float FlashCycleTimeSecs = 1.6f;

		public List<Renderer> MeshRenderersToHighlight; //models
		public List<GameObject> MeshObjectsToDisable; //models
		public List<SpriteRenderer> SpriteRenderersToHighlight;

		public Action<bool, bool> HighlightedCallback { get; set; }

		private GameObject parentObject;
		private Color flashMax;
		private Color flashMin;
		private float flashCycleTimePosition;
		private bool transparent;

		private static Context context => MainContext.Instance;

		private ILoggerHandler logger => context.GetInstance<ILoggerHandler>();

		private void Start()
		{
			enabled = false;
		}

		public void Initialize(GameObject parentObject)
		{
			this.parentObject = parentObject;
			flashMin = Color.white;
			flashMax = Color.black;
			transparent = false;
		}

		/// <summary>
		/// Moves the parent hierarchy to the back highlight layer or back to Default. Only with
		/// accentuate are the listed renderers moved to the outline layer and flashing started.
		/// HighlightedCallback receives both flags in either case.
		/// </summary>
		public void SetHighlighted(bool highlighted, bool accentuate)
		{
			if (parentObject == null)
			{
				return;
			}

			parentObject.transform.TranslateLayer(highlighted ? BackHighlightLayerName : "Default", true);
			if (highlighted && accentuate)
			{
				for(int i = 0; i < MeshRenderersToHighlight.Count; ++i)
				{
					if(MeshRenderersToHighlight[i] != null)
					{
						MeshRenderersToHighlight[i].transform.TranslateLayer(OutlineLayerName, true);
					}
					else
					{
						logger.LogWarning("Building highlighter has null mesh entry. Building name: " + gameObject.name);
					}
				}
				
				for(int i = 0; i < SpriteRenderersToHighlight.Count; ++i)
				{
					if(SpriteRenderersToHighlight[i] != null)
					{
						SpriteRenderersToHighlight[i].transform.TranslateLayer(OutlineLayerName, true);
					}
					else
					{
						logger.LogWarning("Building highlighter has null mesh entry. Building name: " + gameObject.name);
					}
				}

				SetFlashing(true);
			}
			else
			{
				SetFlashing(false);
			}

			if(HighlightedCallback != null)
			{
				HighlightedCallback(highlighted, accentuate);
			}
		}

		/// <summary>
		/// Starts or stops flashing only, without changing layers or calling HighlightedCallback.
		/// </summary>
		public void SetHighlighted(bool highlighted)
		{
			if (parentObject == null)
			{
				return;
			}

			if(highlighted)
			{
				SetFlashing(true);
			}
			else
			{
				SetFlashing(false);
			}
		}

		protected void Update()
		{
			flashCycleTimePosition += Time.deltaTime;
			if (flashCycleTimePosition > FlashCycleTimeSecs)
			{
				// Subtracting the cycle length keeps the leftover time, so the cycle does not
				// drift.
				flashCycleTimePosition -= FlashCycleTimeSecs;
			}

			UpdateShaders();
		}

		private void SetFlashing(bool flash)
		{
			enabled = flash;
			flashCycleTimePosition = 0;

			UpdateShaders();
		}

		private void UpdateShaders()
		{
			float stayFlash = 0.8f;

			// Rises from 0 to 1 over the first 0.8 s and then falls back: at 0.4 s it is 0.5, and
			// at 1.2 s it is (1.6-1.2)/0.8 = 0.5. After the 0.4 scaling, the colour moves at most
			// 40% from white toward black.
			float flashPercentage = flashCycleTimePosition < stayFlash
				? (flashCycleTimePosition / stayFlash)
				: (FlashCycleTimeSecs - flashCycleTimePosition) / stayFlash;

			flashPercentage *= 0.4f;

			var flashColor = Color.Lerp(flashMin, flashMax, flashPercentage);

			if (!transparent)
			{
				flashColor.a = 1;
			}
			else
			{
				flashColor.a = 0.25f;
			}

			for (int i = 0; i < MeshRenderersToHighlight.Count; ++i)
			{
				if (MeshRenderersToHighlight[i] != null)
				{
					// Renderer.material gives this renderer its own material instance, so the tint
					// stays off shared materials.
					var highlightMaterial = MeshRenderersToHighlight[i].material;
					// Untextured materials keep their colour and take only the alpha, while
					// textured ones are tinted with the flash colour.
					if (highlightMaterial.GetTexture("_MainTex") == null)
					{
						var f = highlightMaterial.GetColor("_Color");
						f.a = flashColor.a;
						highlightMaterial.SetColor("_Color", f);
					}
					else
					{
						highlightMaterial.SetColor("_Color", flashColor);
					}
				}
			}
			
			for (int i = 0; i < MeshObjectsToDisable.Count; ++i)
			{
				// Toggles only the objects whose state differs, hiding them while transparent.
				if (MeshObjectsToDisable[i] != null && MeshObjectsToDisable[i].activeSelf != !transparent)
				{
					MeshObjectsToDisable[i].SetActive(!transparent);
				}
			}

			for(int i = 0; i < SpriteRenderersToHighlight.Count; ++i)
			{
				// As with the mesh list, unassigned sprite entries are skipped.
				if (SpriteRenderersToHighlight[i] != null)
				{
					SpriteRenderersToHighlight[i].color = flashColor;
				}
			}
		}

		public void SetTransparent(bool enable)
		{
			transparent = enable;
		}
	}
}
