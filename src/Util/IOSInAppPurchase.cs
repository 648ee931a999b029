/*
 * Unity component with static access to the shared IAPManager and LocaleUtil instances; its Start
 * method does nothing.
 */
using UnityEngine;

namespace Obbenor.Game.Util
{
    public class IOSInAppPurchase : MonoBehaviour
    {
        private static IAPManager iapManager { get { return IAPManager.Instance; } }
        private static LocaleUtil localeUtil { get { return LocaleUtil.Instance; } }

        // Use this for initialization
        void Start()
        {

        }
    }
}
