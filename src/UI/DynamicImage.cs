/*
 * Loads a prefab by Resources path asynchronously, then instantiates it as this object's first
 * child. It runs in edit mode too, so previews show in the scene view without being saved.
 * OnEnable starts the load and OnDisable destroys the instance. When this object is inactive, the
 * coroutine runs on GlobalManager.Instance instead, because an inactive object cannot start
 * coroutines. ImageLoadedCallback runs after each successful instantiation.
 */
using System;
using System.Collections;
using System.IO;
using Obbenor.Game.Core;
using UnityEngine;

namespace Obbenor.Game.UI
{
    [ExecuteInEditMode]
    public class DynamicImage : MonoBehaviour
    {
        /// <summary>
        /// For example, ImagePrefabPath "Icons/Farm" names the instance "Farm (dynamic)".
        /// </summary>
        private const string DynamicObjectNameFormat = "{0} (dynamic)";

        public string ImagePrefabPath;

        public Action ImageLoadedCallback;

        protected GameObject loadedImage;
        private bool awaitingDestroy;
        private Coroutine coroutine;

        public void PreloadImage()
        {
            MonoBehaviour runner = this;
            // The same inactive-object check is repeated in CancelLoading so that both methods
            // pick the runner by the same rule.
            if (!gameObject.activeInHierarchy)
            {
                runner = GlobalManager.Instance; // For editor only
            }

            // Only starts a load when no instance exists; a loaded image must be unloaded before
            // the path can take effect again.
            if (loadedImage == null)
            {
                ResourceRequest loadRequest = Resources.LoadAsync(ImagePrefabPath);
                coroutine = runner.StartCoroutine(DisplayWhenLoaded(loadRequest));
            }
        }

        protected void OnEnable()
        {
            PreloadImage();
        }

        protected void OnDisable()
        {
            UnloadImage();
        }

        public void CheckEditor()
        {
        }

        private IEnumerator DisplayWhenLoaded(ResourceRequest loadRequest)
        {
            yield return loadRequest;
            // Removes any previous instance before adding the new one, so a second finished load
            // replaces the first rather than stacking beside it.
            UnloadImage();
            if (loadRequest.asset != null)
            {
                // The cast expects the Resources asset to be a GameObject prefab.
                loadedImage = (GameObject)Instantiate(loadRequest.asset, transform);

                SetLoadedImageProperties();
                if (ImageLoadedCallback != null)
                {
                    ImageLoadedCallback();
                }
            }

            yield break;
        }

        private void SetLoadedImageProperties()
        {
            if (loadedImage != null)
            {
                loadedImage.transform.localScale = Vector3.one;
                loadedImage.transform.localPosition = Vector3.zero;
                loadedImage.name = string.Format(DynamicObjectNameFormat, Path.GetFileNameWithoutExtension(ImagePrefabPath));

                // Under a Canvas the first child is drawn behind its siblings, so the loaded image
                // sits beneath the object's other children.
                loadedImage.transform.SetAsFirstSibling();

                // Keeps edit-mode instances out of the saved scene, since they are rebuilt on
                // every enable.
                loadedImage.hideFlags = HideFlags.DontSaveInEditor;
            }
        }

        protected void UnloadImage()
        {
            if (loadedImage != null)
            {
                // Destroy cannot be used outside play mode, so edit mode needs DestroyImmediate.
                if (Application.isPlaying)
                {
                    Destroy(loadedImage);
                }
                else
                {
                    DestroyImmediate(loadedImage);
                }
                loadedImage = null;

                // Lets Unity release the prefab's assets now that the instance no longer
                // references them.
                Resources.UnloadUnusedAssets();
            }
        }

        public void CancelLoading()
        {
            if (coroutine != null)
            {
                MonoBehaviour runner = this;
                if (!gameObject.activeInHierarchy)
                {
                    runner = GlobalManager.Instance; // For editor only
                }

                runner.StopCoroutine(coroutine);
            }
        }
    
    }
    
}
