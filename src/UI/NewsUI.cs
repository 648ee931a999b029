/*
 * Builds the scrollable news list from the CurrentNews static data and drives the "new news"
 * badges. Each news item's image is expected as a file in persistent storage; DisplayUI makes one
 * element per item, showing a loading element when that file is not there yet, and DisableUI
 * destroys them. Whether news is new is decided by comparing a string of all image URLs with the
 * one stored in PlayerPrefs the last time the list was shown.
 */
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class NewsUI : MonoBehaviour
    {
        /// <summary>
        /// Name of the static data entity from which Init reads the news list.
        /// </summary>
        public const string NewsEntityName = "CurrentNews";

        /// <summary>
        /// PlayerPrefs key that holds the URL string from the last time the list was displayed.
        /// </summary>
        private const string LastNewsPrefName = "LastViewedNews";

        #region Dependencies

        private static Obbenor.Game.IOC.Context context { get { return Obbenor.Game.IOC.UnityContext.Instance; } }
        
        private static ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(true); } }
        
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }
        
        private Network.NetworkManager networkManager { get { return context.GetInstance<Network.NetworkManager>(true); } }
        
        private Core.LocalizationManager localizationManager { get { return context.GetInstance<Core.LocalizationManager>(true); } }

        #endregion
        
        public GameObject UIObject;
        public GameObject ElementPanel;
        public GameObject NewsElementPrefab;
        public GameObject NewsButtonBadge;
        public GameObject NewsTabBadge;
        public ScrollRectContentResizer ContentResizer;
        public ScrollRect NewsScrollRect;

        /// <summary>
        /// Kept in the same order as NewsItems, because Init finds an element by the item's index
        /// in that list.
        /// </summary>
        private List<NewsElementUI> newsElementObjects = new List<NewsElementUI>();
        private CurrentNewsData newsData;


        /// <summary>
        /// Reloads the news data and refreshes the badges; elements that already exist get their
        /// item data again only while this object is active.
        /// </summary>
        public void Init()
        {
            newsData = staticData.GetFirstDataComponent<CurrentNewsData>(NewsEntityName, false);

            for (int i = 0; i < newsData.NewsItems.Count; i++)
            {
                var newsItem = newsData.NewsItems[i];

                var newsItemPath = GetPersistentNewsPath(newsItem);

                if (this.gameObject.activeInHierarchy)
                {
                    // Looks the item up again by image path; when two items share a path, Find
                    // returns the first one, so both refresh the element at that first index.
                    var newsElementItemData = newsData.NewsItems.Find(item =>  GetPersistentNewsPath(item) == newsItemPath);

                    var index = newsData.NewsItems.IndexOf(newsElementItemData);

                    newsElementObjects[index].Initialize(newsElementItemData, newsItemPath);
                }

                // Badges are set inside the loop, so the last pass decides their state; with no
                // news items they keep their previous state.
                bool newNewsAvailable = NewNewsAvailable();
                
                NewsButtonBadge.SetActive(newNewsAvailable);
                NewsTabBadge.SetActive(newNewsAvailable);
            }
        }
        
        public void DisplayUI()
        {
            UIObject.SetActive(true);

            // Creates exactly one element per item so indices match NewsItems; an item whose image
            // file is missing gets a loading element instead.
            for (int i = 0; i < newsData.NewsItems.Count; i++)
            {
                var newsItem = newsData.NewsItems[i];

                var newsItemPath = GetPersistentNewsPath(newsItem);

                if (File.Exists(newsItemPath))
                {
                    CreateNewsElementObject(newsItem);
                }
                else
                {
                    CreateNewsElementObject(null);
                }
            }

            // Storing the current URL string marks this set of news as seen, so NewNewsAvailable
            // returns false until the set changes.
            PlayerPrefs.SetString(LastNewsPrefName, GetDownloadUrlConcatenation());
            
            NewsButtonBadge.SetActive(false);
            NewsTabBadge.SetActive(false);

            // Content height is sized for the item count, which equals the number of elements just
            // created.
            ContentResizer.UpdateSize(newsData.NewsItems.Count);
        }

        public void UnloadImages()
        {
            for (int i = 0; i < newsElementObjects.Count; i++)
            {
                newsElementObjects[i].UnloadImage();
            }
        }

        /// <summary>
        /// Destroys the child objects and clears newsElementObjects, so a second DisplayUI
        /// starts from an empty list.
        /// </summary>
        public void DisableUI()
        {
            UIObject.SetActive(false);
            
            // Destroying all instantiated objects
            for (int i = ElementPanel.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(ElementPanel.transform.GetChild(i).gameObject);
            }

            newsElementObjects.Clear();
        }

        /// <summary>
        /// With LocaliseImageUrl set, NewsImageUrl is treated as a localization key, so each
        /// language can map to a different image file.
        /// </summary>
        private string GetPersistentNewsPath(NewsItemData newsItem)
        {
            return MonobehaviourUtil.GetPersistentNewsPath(newsItem.LocaliseImageUrl ? localizationManager.GetString(newsItem.NewsImageUrl) : newsItem.NewsImageUrl);
        }

        private void CreateNewsElementObject(NewsItemData newsItem)
        {
            GameObject elementObject = Instantiate(NewsElementPrefab);
            elementObject.transform.SetParent(ElementPanel.transform);
            elementObject.transform.localScale = Vector3.one;
            NewsElementUI newsElement = elementObject.GetComponent<NewsElementUI>();

            if (newsItem != null)
            {
                newsElement.Initialize(newsItem, GetPersistentNewsPath(newsItem));
            }
            else
            {
                newsElement.InitializeLoading();
            }
            
            newsElementObjects.Add(newsElement);
        }

        /// <summary>
        /// Any difference from the stored string counts as new, including the first run, when
        /// nothing has been stored yet.
        /// </summary>
        private bool NewNewsAvailable()
        {
            return GetDownloadUrlConcatenation() != PlayerPrefs.GetString(LastNewsPrefName);
        }

        /// <summary>
        /// Used to detect if there's a new News available or the latest news has been viewed
        /// </summary>
        /// <returns>THe concatenation of all news image urls</returns>
        private string GetDownloadUrlConcatenation()
        {
            // Example: URLs "a.png" and "b.png" give "a.pngb.png"; adding, removing, reordering or
            // relocalizing an image changes the result.
            string urls = string.Empty;
            
            for (int i = 0; i < newsData.NewsItems.Count; i++)
            {
                var newsItem = newsData.NewsItems[i];

                string imageUrl = newsItem.LocaliseImageUrl ? localizationManager.GetString(newsItem.NewsImageUrl) : newsItem.NewsImageUrl;

                urls += imageUrl;
            }

            return urls;
        }

        /// <summary>
        /// Only the vertical scroll position changes; the content's x position is kept.
        /// </summary>
        public void GoToSpecificNews(int index)
        {
            Vector2 contentPosition = NewsScrollRect.content.localPosition;
            contentPosition.y = ContentResizer.GetPosition(index).y;
            NewsScrollRect.content.localPosition = contentPosition;
        }
    }
}
