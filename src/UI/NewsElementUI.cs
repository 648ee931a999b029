/*
 * Displays one news banner. InitializeLoading shows a loading look. Initialize sets up the button
 * from a NewsItemData and starts a coroutine that loads the background picture from a local file
 * path. OnClick opens the item's link. The button text and the link go through localization only
 * when the item's flags ask for it.
 */
using System.Collections;
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
	public class NewsElementUI : MonoBehaviour
	{
		public Image BackgroundImage;
		public GameObject Button;
		public Text ButtonText;
		public Text LoadingText;

		/// <summary>
		/// Set by Initialize; OnClick reads it, so Initialize must run before a click.
		/// </summary>
		private NewsItemData newsItemData;

		#region Properties

		private static Context context
		{
			get { return UnityContext.Instance; }
		}

		private LocalizationManager localizationManager
		{
			get { return context.GetInstance<LocalizationManager>(); }
		}

		#endregion

		public void InitializeLoading()
		{
			Button.SetActive(false);
			LoadingText.gameObject.SetActive(true);
		}

		public void Initialize(NewsItemData newsItem, string backgroundPath)
		{
			newsItemData = newsItem;

			Button.SetActive(newsItem.ShowButton);

			// Localise button content
			string buttonContent = newsItem.LocaliseButtonText ? localizationManager.GetString(newsItem.ButtonText) : newsItem.ButtonText;

			ButtonText.text = buttonContent;
			LoadingText.gameObject.SetActive(false);

			StartCoroutine(LoadImage(backgroundPath));
		}

		public void OnClick()
		{
			string webViewUrl = newsItemData.LocaliseClickUrl ? localizationManager.GetString(newsItemData.NewsClickUrl) : newsItemData.NewsClickUrl;
			Application.OpenURL(webViewUrl);
		}

		public void UnloadImage()
		{
			// Destroys the texture that LoadImage created and assigned to this Image's material.
			Destroy(BackgroundImage.material.mainTexture);
		}

		private IEnumerator LoadImage(string backgroundPath)
		{
			// The 4x4 size is only a starting point; LoadImageIntoTexture replaces the contents
			// with the downloaded image at its own size.
			Texture2D tex = new Texture2D(4, 4, TextureFormat.DXT1, false);
			tex.name = "NewsBannerImage";

			// The "file:" prefix makes WWW read the picture from local storage.
			var contentPath = "file:" + backgroundPath;
			using (WWW www = new WWW(contentPath))
			{
				yield return www;
				www.LoadImageIntoTexture(tex);
			}

			// The material is copied first, so the new texture changes only this Image and not
			// other graphics that share the original material.
			BackgroundImage.material = new Material(BackgroundImage.material);
			BackgroundImage.material.mainTexture = tex;
			BackgroundImage.SetAllDirty();
		}
	}
}
