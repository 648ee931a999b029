/*
 * A dynamic image that also runs in edit mode and, when enabled with no image loaded, queues its
 * own unload as a pre-scene-change step with the scene navigation manager before enabling as
 * usual.
 */
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;

namespace Obbenor.Game.UI
{
    [ExecuteInEditMode]
    public class TutorialDynamicImage : DynamicImage
    {
        private static Context context { get { return MainContext.Instance; } }

        private SceneNavigationManager sceneNavigationManager { get { return context.GetInstance<SceneNavigationManager>(); } }

        protected void OnEnable()
        {
            // Check for default values.
            if (loadedImage == null)
            {
                sceneNavigationManager.PreSceneChangeActions.Enqueue(OnPreSceneChange);
                base.OnEnable();
            }

        }

        protected void OnDisable()
        {
        }
        
        protected void OnPreSceneChange()
        {
            // The image is unloaded before the manager is told the step is done, so it is gone
            // before the scene changes.
            UnloadImage();
            sceneNavigationManager.NotifyPreSceneChangeStepComplete();
        }
    }
}
