/*
 * Switches the statistics panel between folded and unfolded with a toggle: the handler swaps the
 * toggle sprite, deselects any selected structure when opening, and fires the matching Animator
 * trigger.
 */
using Obbenor.Game.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class PeopleAbilityStatisticsButton : MonoBehaviour 
    {
        private static Obbenor.Game.IOC.Context context { get { return Obbenor.Game.IOC.MainContext.Instance; } }
        
        private BuildingInfoPopupManager buildingInfoPopupManager
        {
            get { return context.GetInstance<BuildingInfoPopupManager>(true); }
        }
        
        private HomeSiteManager homeSiteManager
        {
            get { return context.GetInstance<HomeSiteManager>(true); }
        }
        
        public UISpriteList FoldToggleImage;
        public Toggle FoldToggle;
        public Animator FoldAnimation;
        
        /// <summary>
        /// Folded means the toggle is off.
        /// </summary>
        public bool IsFolded { get { return !FoldToggle.isOn; } }

        public void OnFoldToggleClick(bool toggled)
        {
            // Sprite index 0 stands for the off state and 1 for the on state.
            FoldToggleImage.ChangeImage(toggled == false ? 0 : 1);
            if (toggled)
            {
                // Opening the panel first deselects whatever structure is selected.
                if (homeSiteManager.SelectedGameObject != null)
                {
                    homeSiteManager.DeselectStructure(true);
                }

                FoldAnimation.SetTrigger("Open");
            }
            else
                FoldAnimation.SetTrigger("Close");
        }

        /// <summary>
        /// Both methods only set the toggle; the sprite and animation change through
        /// OnFoldToggleClick.
        /// </summary>
        public void FoldOutStatisticsUI()
        {
            FoldToggle.isOn = true;
        }

        public void FoldStatisticsUI()
        {
            FoldToggle.isOn = false;
        }
    }
}
