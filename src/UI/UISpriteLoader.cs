/*
 * Loads sprites and caches them. LoadSpriteAsset goes through the AssetLoader and caches by asset
 * path, while LoadPicture downloads an image from a URL in a coroutine and caches the resulting
 * sprite under the caller's id. Cached entries answer at once through the callback; others call
 * back when loading finishes.
 */
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.Assets;
using System;
using System.Collections.Generic;

namespace Obbenor.Game.UI
{
    public class UISpriteLoader : UnitySingleton<UISpriteLoader>
    {
        private Dictionary<string, Sprite> loadedSpriteImages = new Dictionary<string, Sprite>();
        private Dictionary<string, Sprite> loadedPictureImages = new Dictionary<string, Sprite>();
        
        private static Context context { get { return MainContext.Instance; } }
        private AssetLoader assetLoader { get { return context.GetInstance<AssetLoader>(); } }

        public void LoadSpriteAsset(AssetLink assetLink, Action<Sprite> loadedCallback, bool cacheSprite = true)
        {                        
            // Neither a null link nor a missing callback gets any callback.
            if (assetLink.IsNull() || loadedCallback == null)
            {
                return;
            }

            Sprite loadedSprite = null;
            if (loadedSpriteImages.TryGetValue(assetLink.AssetPath, out loadedSprite))
            {
                loadedCallback(loadedSprite);
            }
            else
            {
                if (!assetLink.IsNull())
                {
                    this.assetLoader.Load(assetLink, delegate (UnityEngine.Object loadedAsset)
                    {
                        // A failed load calls back with null; an asset that is not a Sprite also
                        // ends up null through the as cast.
                        if (loadedAsset != null)
                        {
                            Sprite sprite = null;
                            // Re-checks the cache, so if another request for the same path
                            // finished first, its sprite is used and Dictionary.Add does not throw
                            // on the duplicate key.
                            if (!this.loadedSpriteImages.TryGetValue(assetLink.AssetPath, out sprite))
                            {
                                sprite = loadedAsset as Sprite;

                                // With cacheSprite false the sprite is handed to the callback, but
                                // the next request loads it again.
                                if (cacheSprite)
                                {
                                    this.loadedSpriteImages.Add(assetLink.AssetPath, sprite);
                                }
                            }

                            loadedCallback(sprite);
                        }
                        else
                        {
                            loadedCallback(null);
                        }
                    }, false);
                }
                else
                {
                    loadedCallback(null);
                }
            }
            
        }        

        /// <summary>
        /// Returns true only when the id was cached and the callback has already run; false means a
        /// download was started and the callback, if any, comes later.
        /// </summary>
        public bool LoadPicture(string id, string url, Action<string, Sprite> callback)
        {
            bool isLoaded = false;

            Sprite loadedSprite = null;
            if (this.loadedPictureImages.TryGetValue(id, out loadedSprite))
            {                
                isLoaded = true;

                if (callback != null)
                {
                    callback(id, loadedSprite);
                }
                                
            }
            else
            {
                isLoaded = false;

                StartCoroutine(DownloadPicture(id, url, callback));
            }
            
            return isLoaded;
        }
        
        private System.Collections.IEnumerator DownloadPicture(string id, string url, Action<string, Sprite> callback)
        {
            // A null or empty url ends the coroutine without calling the callback.
            if (!string.IsNullOrEmpty(url))
            {
                Sprite sprite = null;

                using (WWW pictureURLDownload = new WWW(url))
                {
                    // Suspends the coroutine until the download completes or fails.
                    yield return pictureURLDownload;
                    
                    if (string.IsNullOrEmpty(pictureURLDownload.error))
                    {
                        // The picture is read into a texture in this format; loading sets its size to the image's.
                        int imageSize = 64;
                        Texture2D texture = new Texture2D(imageSize, imageSize, TextureFormat.PVRTC_RGBA4, false);
                        pictureURLDownload.LoadImageIntoTexture(texture);
                        sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

                        // Two downloads for the same id may both finish; the first sprite is
                        // cached, and each caller still gets its own sprite.
                        if (!loadedPictureImages.ContainsKey(id))
                        {
                            loadedPictureImages.Add(id, sprite);
                        }
                    }

                    // Runs on failure too, with a null sprite and nothing cached.
                    if (callback != null)
                    {
                        callback(id, sprite);
                    }
                }
            }
        }
    }
}
