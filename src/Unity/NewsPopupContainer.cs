/*
 * Wraps one NewsPopupData record for display: read-only properties expose its fields, the
 * constructor picks a button handler from the news type, starts loading the popup prefab through
 * the asset loader, and starts loading the news image from local persistent storage on a
 * coroutine. Image callers go through GetNewsImage, which either queues the callback until
 * LoadImage finishes or answers at once with the stored sprite. A button press goes through
 * DoButtonAction to the chosen handler, and the services it uses are looked up from MainContext on
 * every access rather than cached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Obbenor.Game.Data;
using Obbenor.Game.Assets;
using Obbenor.Game.UI;
using Obbenor.Game.Network;
using Obbenor.Game.Util;
using Obbenor.Game.Tutorial;

namespace Obbenor.Game.Unity
{
    public class NewsPopupContainer {
		
		/// <summary>
		/// Handler chosen in the constructor; stays null for types with no case of their own and
		/// for MaintenanceBreak.
		/// </summary>
		private System.Action buttonAction = null;
		/// <summary>
		/// Set to true up front and cleared only in the default branch, so MaintenanceBreak reports
		/// a button even though it has no handler.
		/// </summary>
		private bool hasButton = false;
		private Sprite loadedImage = null;
		/// <summary>
		/// True from construction until LoadImage ends, whether or not a sprite was made.
		/// </summary>
		private bool loadingImage = false;
		/// <summary>
		/// Holds a single pending callback; a second GetNewsImage call during loading replaces the
		/// first.
		/// </summary>
		private System.Action<Sprite> onCompleteImageLoading = null;
		
		
		/// <summary>
		/// NewsData must be assigned before the switch, since NewsType reads through it.
		/// </summary>
		public NewsPopupContainer(NewsPopupData newsData)
		{
			NewsData = newsData;
			hasButton = true;
			
			switch (NewsType)
			{
				case NewsPopupType.GoToStore:
					buttonAction = GoToStore;
					break;
				
				case NewsPopupType.LinkOut:
				case NewsPopupType.VideoLink:
					buttonAction = OpenLink;
					break;
				
				case NewsPopupType.DEPRECATED_LinkIn:
					buttonAction = GoToNewsTap;
					break;
					
				case NewsPopupType.ArrowGuide:
					buttonAction = DoArrowGuide;
					break;
				
				case NewsPopupType.MaintenanceBreak:
					hasButton = true;
					break;
					
				case NewsPopupType.GoToHelpshift:
					buttonAction = GoToHelpshift;
					break;
				
				default:
					hasButton = false;
					break;
			}
			// PopupPrefab stays null until the loader's callback runs, and stays null if the
			// loaded object is not a GameObject.
			assetLoader.Load( PopupPrefabAsset, delegate(UnityEngine.Object loadedObject) {
				PopupPrefab = loadedObject as GameObject;
			},
			true);
			
			// The flag is raised before the coroutine starts so that GetNewsImage calls made
			// meanwhile are queued instead of answered with null.
			loadingImage = true;
			ImageDownloaded();
			
		}
		
		private static Obbenor.Game.IOC.Context context { get{ return Obbenor.Game.IOC.MainContext.Instance; } }
		private Obbenor.Game.Util.TaskManager taskManager { get{ return context.GetInstance<Obbenor.Game.Util.TaskManager>(); } }
		private Obbenor.Game.Assets.AssetLoader assetLoader { get{ return context.GetInstance<Obbenor.Game.Assets.AssetLoader>(); } }
		private StoreUIManager storeUIManager { get{ return context.GetInstance<StoreUIManager>(); } }
		private SettingNewsUIManager settingNewsUIManager { get{ return context.GetInstance<SettingNewsUIManager>(); } }
		private HomeSiteManager homeSiteManager { get{ return context.GetInstance<HomeSiteManager>(); } }
		private HomeSiteUiManager homeSiteUiManager { get{ return context.GetInstance<HomeSiteUiManager>(); } }
		private WorldMapManager worldMapManager { get{ return context.GetInstance<WorldMapManager>(); } }
		private LeagueUIManager leagueUIManager { get{ return context.GetInstance<LeagueUIManager>(); } }
		private Obbenor.Game.Core.LocalizationManager localizationManager { get{ return context.GetInstance<Obbenor.Game.Core.LocalizationManager>(); } }
		private NetworkManager networkManager { get{ return context.GetInstance<NetworkManager>(); } }
		private SimulationManager simulationManager { get{ return context.GetInstance<SimulationManager>(); } } 
		private TutorialManager tutorialManager { get{ return context.GetInstance<TutorialManager>(); } }
		
		#region NewsPopupData Wrapper
		
		public NewsPopupData NewsData 
		{
			get;
			private set;
		}
		public string NewsDataName {
			get { return NewsData.EntityName; }
		}
		
		public NewsPopupType NewsType {
			get { return NewsData.NewsType; }
		}
		
		public int PrioirtyInt {
			get { return (int)NewsData.Prioirty; }
		}
		
		public AssetLink PopupPrefabAsset {
			get { return NewsData.PopupPrefab; }
		}
		
		public string Title {
			get { return NewsData.Title; }
		}
		
		public string ImageUrl {
			get { return NewsData.ImageUrl; }
		}
		
		public string Description {
			get { return NewsData.Description; }
		}
		
		public bool HaveDontShowAgain {
			get { return NewsData.HaveDontShowAgain; }
		}
		
		public bool HaveDontShowAgainToday {
			get { return NewsData.HaveDontShowAgainToday; }
		}
		
		public string ToggleMessage {
			get { return NewsData.ToggleMessage; }
		}
		
		public string ButtonLabel {
			get { return NewsData.ButtonLabel; }
		}
		
		public StoreData.StoreCategory ItemCategory {
			get { return NewsData.ItemCategory; }
		}
		
		/// <summary>
		/// ItemName and LinkURL both read StringItem; it holds an item or stage name for store and
		/// arrow pages and a URL for link types.
		/// </summary>
		public string ItemName {
			get { return NewsData.StringItem; }
		}
		
		public string LinkURL {
			get { return NewsData.StringItem; }
		}
		
		public int NewsIndexToFocus {
			get { return NewsData.IntItem; }
		}
		
		public AssetLink ArrowPrefab {
			get { return NewsData.ArrowPrefab; }
		}
		
		public NewsPopupData.GoToPage Page {
			get { return NewsData.Page; }
		}
		
		public bool ObjectNameBaseArrow {
			get { return NewsData.ObjectNameBaseArrow; }
		}
		
		public string ParentObjectNameForArrow {
			get { return NewsData.ParentObjectNameForArrow; }
		}
		
		public string ObjectNameForArrow {
			get { return NewsData.ObjectNameForArrow; }
		}
		
		public float ArrowPositionX {
			get { return NewsData.ArrowPositionX; }
		}
		
		public float ArrowPositionY {
			get { return NewsData.ArrowPositionY; }
		}
		
		public float ArrowAnchorX {
			get { return NewsData.ArrowAnchorX; }
		}
		
		public float ArrowAnchorY {
			get { return NewsData.ArrowAnchorY; }
		}
		
		#endregion
		
		#region METHOD
		
		public GameObject PopupPrefab {
			get; private set;
		}
		
		/// <summary>
		/// Does nothing when no handler was chosen for this news type.
		/// </summary>
		public void DoButtonAction()
		{
			if (buttonAction != null) {
				buttonAction();
			}
		}
		
		private void GoToStore()
		{
			if (storeUIManager != null) {
				tutorialManager.IgnoreTriggersBriefly();
				storeUIManager.GoToItem(ItemCategory, ItemName);
			}
		}
		
		private void OpenLink()
		{
			Application.OpenURL(LinkURL);
		}

		private void GoToNewsTap()
		{
		}

		/// <summary>
		/// Opens the page named by Page, takes a UI object from it as the anchor, then loads and
		/// places the guide arrow. The camera is set only in Home mode and is otherwise passed as
		/// null.
		/// </summary>
		private void DoArrowGuide()
		{
			GameObject referenceObject = null;
			Camera camera = null;

			if (simulationManager.Mode == SimulationManager.SimMode.Home) {
				camera = homeSiteManager.UICamera;
			}


			switch (Page)
			{
				case NewsPopupData.GoToPage.Store :
					if (storeUIManager != null) {
						tutorialManager.IgnoreTriggersBriefly();
						storeUIManager.GoToItem(ItemCategory, ItemName);
						referenceObject = storeUIManager.StoreUIObject;
					}
					break;
					
				// ItemName is used here as the stage to move the world map to.
				case NewsPopupData.GoToPage.WorldMapStage :
					if (homeSiteUiManager != null) {
						tutorialManager.IgnoreTriggersBriefly();
						homeSiteUiManager.OpenWorldMap();
						worldMapManager.MoveToStage(ItemName);
						referenceObject = worldMapManager.WorldMapIndicator.gameObject;
					}
					break;
					
				case NewsPopupData.GoToPage.WorldMapHUD :
					if (homeSiteUiManager != null) {
						tutorialManager.IgnoreTriggersBriefly();
						homeSiteUiManager.OpenWorldMap();
						referenceObject = worldMapManager.gameObject;
					}
					break;
				
				case NewsPopupData.GoToPage.LeaguePopup :
					if (leagueUIManager != null) {
						leagueUIManager.DisplayUI();
						referenceObject = leagueUIManager.UIObject;
					}
					break;	

				case NewsPopupData.GoToPage.HomeSiteHUD :
					if (homeSiteUiManager != null) {
						referenceObject = homeSiteUiManager.gameObject;
					}
					break;
			}
			
			// The arrow is loaded only when a page produced an anchor object and an arrow asset is
			// configured.
			if (referenceObject != null && !ArrowPrefab.IsNull()) {
				assetLoader.Load( ArrowPrefab, delegate(UnityEngine.Object loadedObject) {
					if (loadedObject != null) {
						GameObject prefab = loadedObject as GameObject;
						
						GameObject arrowInst = GameObject.Instantiate(prefab);
						
						NewsPopupGuideArrow arrow = arrowInst.GetComponent<NewsPopupGuideArrow>();
						// Either finds the target by parent and object name under the anchor, or
						// places the arrow at the stored position and anchor values.
						if (ObjectNameBaseArrow) {
							arrow.SetArrowPlace(camera, referenceObject.transform, ParentObjectNameForArrow, ObjectNameForArrow);
						}
						else {
							arrow.SetArrowPlace(referenceObject, ArrowPositionX, ArrowPositionY, ArrowAnchorX, ArrowAnchorY);
						}
					}
				},
				true);
			}
		}
		
		
		/// <summary>
		/// A FAQ id wins over a section id; -1 means unset, so when both are -1 nothing opens.
		/// </summary>
		private void GoToHelpshift() 
		{	
			if (settingNewsUIManager != null) {
				if (NewsData.HelpShiftLandingFAQID != -1) {
					settingNewsUIManager.OpenHelpShiftFAQ(NewsData.HelpShiftLandingFAQID);
				} else if (NewsData.HelpShiftLandingFAQSectionID != -1) {
					settingNewsUIManager.OpenHelpShiftFAQSection(NewsData.HelpShiftLandingFAQSectionID);
				}
			}
		}
		
		/// <summary>
		/// True when a handler exists or the type set the flag.
		/// </summary>
		public bool HasButton() {
			return buttonAction != null || hasButton;
		}

		/// <summary>
		/// A null callback is ignored; otherwise it gets the sprite now or when loading ends.
		/// </summary>
		public void GetNewsImage(System.Action<Sprite> onImageLoaded) {
			if( onImageLoaded == null )
				return;
				
			if( loadingImage ) {
				onCompleteImageLoading = onImageLoaded;
			}
			else {
				onImageLoaded(loadedImage);
			}
		}
		
		/// <summary>
		/// Only the texture is destroyed; the sprite field keeps its reference.
		/// </summary>
		public void UnloadImage() {
			if (loadedImage != null) {
				Object.Destroy(loadedImage.texture);
			}
		}
		
		private void ImageDownloaded() {
			// ImageUrl is a localization key when LocalizeImage is set, otherwise a file name, and
			// in both cases it is resolved to a path in the persistent news folder.
			string backgroundPath = MonobehaviourUtil.GetPersistentNewsPath( NewsData.LocalizeImage ? localizationManager.GetString(NewsData.ImageUrl) : NewsData.ImageUrl );
			taskManager.StartCoroutine(LoadImage(backgroundPath));

		}
		
		private IEnumerator LoadImage(string backgroundPath) {
			// The image is read from disk through a file URL, and the request is disposed when the
			// block exits.
			using (WWW www = new WWW("file://" + backgroundPath)) {
				yield return www;
				// Input source 파일이 뭔지는 잘 모르겠지만 Source 파일 size가 0 이상일 때만 load
				if (www.bytes.Length > 0) {
					Texture2D texture = www.texture;
					texture.name = "NewsPopupLoadedTexture";
					
					// The sprite covers the whole texture with its pivot at the centre.
					loadedImage = Sprite.Create(texture, new Rect(0,0,texture.width, texture.height), new Vector2(0.5f,0.5f));
					loadedImage.name = "NewsPopupLoadedSprite";
				}
			}
			
			// Cleared even when no sprite was made, so later callers get an immediate answer,
			// possibly null.
			loadingImage = false;
			
			if( onCompleteImageLoading != null ) {
				onCompleteImageLoading(loadedImage);
			}
	    }
		
		#endregion
	}
}
