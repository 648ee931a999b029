/*
 * Scrolls the world map so that a chosen campaign stage sits at the horizontal center of the view.
 * That stage is either the one picked when the map opens or one named by the caller. Stage views
 * are initialized the first time either path runs, and stage button clicks keep a single selected
 * stage.
 */
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
	using Core;
	using IOC;
	using UnityEngine;
	using System.Collections;
	using Unity;

	public class WorldMapIndicator : MonoBehaviour
	{

		public WorldMapManager WorldMapManager;
		public Canvas Canvas;
		public ScrollRect WorldMapScroll;
		public GameObject CampaignListObject;
		public CampaignStageView[] CampaignList;

		private bool initialized = false;
		
		private CampaignStageView selectedStage;

		private static Context context
		{
			get { return MainContext.Instance; }
		}

		private CampaignManager campaignManager
		{
			get { return context.GetInstance<CampaignManager>(true); }
		}

		private Data.UserDataModel userData
		{
			get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); }
		}

		private WorldMapAudioManager worldMapAudioManager
		{
			get { return context.GetInstance<WorldMapAudioManager>(true); }
		}

		public void OnWorldMapOpenedFromUI()
		{
			StartCoroutine(WorldMapOpenedFromUI());
		}

		/// <summary>
		/// With an empty CampaignList nothing happens; otherwise the focus is applied one frame
		/// after initialization.
		/// </summary>
		private IEnumerator WorldMapOpenedFromUI()
		{
			if (CampaignList.Length == 0)
				yield break;
			
			if (!initialized)
				Initialize ();

			yield return null;

			var highestStage = GetLastUnlockedStage ();
			FocusCampaign (highestStage);
		}

		private void Initialize()
		{
			for (var i = 0; i < CampaignList.Length; i++)
				CampaignList [i].Initialize ();
			initialized = true;
		}
		
		public void MoveToStage(string stageName)
		{
			StartCoroutine(MoveToStageCoroutine(stageName));
		}

		private IEnumerator MoveToStageCoroutine(string stageName)
		{
			yield return null;

			if (CampaignList.Length == 0)
				yield break;

			if (!initialized)
				Initialize();

			// An unknown stage name falls back to the first stage in the list.
			var stage = CampaignList[0];

			for (var i = 0; i < CampaignList.Length; i++)
			{
				if (CampaignList[i].StageName == stageName)
				{
					stage = CampaignList[i];
					break;
				}
			}

			FocusCampaign(stage);
		}
		
		/// <summary>
		/// Walks backwards from the second-to-last stage and returns the first one that is unlocked
		/// and has a highest score of 0. If none matches, it returns the final stage.
		/// </summary>
		private CampaignStageView GetLastUnlockedStage()
		{
			var highestUnlockedStage = CampaignList [CampaignList.Length - 1];

			for (var i = CampaignList.Length - 2; i >= 0; i--)
			{
				var highestScore = campaignManager.GetHighestScoreForStage(userData, CampaignList[i].StageName);
				if (!CampaignList[i].IsLocked() && highestScore == 0)
				{
					highestUnlockedStage = CampaignList [i];
					break;
				}
			}
			
			return highestUnlockedStage;
		}

		private void FocusCampaign(CampaignStageView stage)
		{
			// When a Canvas is set, its camera is used, so the viewport-to-world conversion uses
			// the camera that renders the map.
			var activeCamera = Camera.main;
			if (Canvas != null)
				activeCamera = Canvas.worldCamera;

			var currentCenter = activeCamera.ViewportToWorldPoint (new Vector3 (0.5f, 0.5f, 0f));
			Vector2 pos = WorldMapScroll.content.position;
			// Shifts the content by the stage's offset from the view center, e.g. stage x 12 and
			// center x 2 moves the content 10 units left. The normalized clamp then keeps the
			// content within the scroll range.
			var distance = stage.transform.position.x - currentCenter.x;
			pos.x -= distance;
			WorldMapScroll.content.position = pos;
			WorldMapScroll.horizontalNormalizedPosition = Mathf.Clamp01 (WorldMapScroll.horizontalNormalizedPosition);
		}

		public void OnStageButtonClicked(CampaignStageView stage)
		{
			if (selectedStage != null)
				selectedStage.DeselectStage ();
			stage.SelectStage ();
			selectedStage = stage;

			worldMapAudioManager.PlayGeneralButtonSound();
		}
	}
}
