/*
 * Points the collecting-effect canvas at the home site's UI camera each time the component is
 * enabled.
 */
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class HomeSiteUICollectingEffectManager : CollectingEffectManager
    {
        static Context context
        {
            get { return MainContext.Instance; }
        }

        HomeSiteManager homeSiteManager
        {
            get { return context.GetInstance<HomeSiteManager>(); }
        }

        public Canvas UICavnas;

        protected void OnEnable()
        {
            // When no HomeSiteManager is registered, the canvas camera is left unchanged.
            if (homeSiteManager != null)
            {
                UICavnas.worldCamera = homeSiteManager.UICamera;
            }
        }
    }
}
