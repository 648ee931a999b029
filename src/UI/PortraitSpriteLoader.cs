/*
 * Loads the portrait sprite named by PortraitDataName into Image when the component starts, using
 * static data and UISpriteLoader.
 */
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class PortraitSpriteLoader : MonoBehaviour
    {
        public Image Image;
        public string PortraitDataName;

        #region Injection
        private static Context context { get { return MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        private UISpriteLoader uiSpriteLoader { get { return context.GetInstance<UISpriteLoader>(); } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
        #endregion



        // Use this for initialization
        void Start()
        {
            LoadPortraitImage();
        }

        private void LoadPortraitImage()
        {
            PortraitDataComponent portraitComponent = staticData.GetFirstDataComponent<PortraitDataComponent>(PortraitDataName);

            // A missing record is logged. A record whose asset is null is passed over silently,
            // and a null loaded sprite leaves Image's current sprite in place.
            if (portraitComponent != null && (false == portraitComponent.PortraitAsset.IsNull()))
            {
                uiSpriteLoader.LoadSpriteAsset(portraitComponent.PortraitAsset, (loadedSprite) =>
                {
                    if (loadedSprite != null)
                        Image.sprite = loadedSprite;
                }, true);
            }
            else if (portraitComponent == null)
            {
                logger.Log("There is no portrait data. Maybe the data name have been changed. " + PortraitDataName);
            }
        }
    }
}
