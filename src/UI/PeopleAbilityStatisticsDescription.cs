/*
 * Toggles a shared tooltip that shows localized description text at a marker position, and closes
 * it on request.
 */
using Obbenor.Game.Unity;
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class PeopleAbilityStatisticsDescription : MonoBehaviour
    {
        private static Obbenor.Game.IOC.Context context { get { return Obbenor.Game.IOC.MainContext.Instance; } }
        
        private Core.LocalizationManager localizationManager { get { return context.GetInstance<Core.LocalizationManager>(true); }}
        
        public GameObject DescriptionPosition;
        public GeneralTooptipUI DescriptionUI;
        public string DescriptionId;

        /// <summary>
        /// Each click flips the tooltip's visibility; nothing happens when no tooltip is assigned.
        /// </summary>
        public void OnDescriptionClick()
        {
            if (DescriptionUI != null)
            {
                if (!DescriptionUI.GetActive())
                {
                    DescriptionUI.SetActive(true);
                    // The position and the text are applied only when the tooltip opens, using
                    // DescriptionId as a localization key.
                    DescriptionUI.SetPosition(DescriptionPosition.transform.position);
                    DescriptionUI.SetText(localizationManager.GetString(DescriptionId), true);
                }
                else
                {
                    DescriptionUI.SetActive(false);
                }
            }
        }

        public void CloseTooltip()
        {
            DescriptionUI.SetActive(false);
        }
    }
}
