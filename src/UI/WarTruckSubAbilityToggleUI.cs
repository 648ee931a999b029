/*
 * Drives one toggle button for a war truck sub-ability. Initialize stores the ability name and a
 * callback, looks up the ability's static data by that name to set the toggle's starting state,
 * and starts loading the ability's portrait sprite. Each OnClick call shows or hides the toggled
 * effect and passes the stored data and the new toggle state to the callback. The query methods
 * read the stored data or the toggle, so Initialize should run before they are used.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Obbenor.Game.World;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;

namespace Obbenor.Game.UI
{
    public class WarTruckSubAbilityToggleUI : MonoBehaviour
    {
        public Image AbilityImage;
        public Toggle AbilityToggle;
        public GameObject ToggledEffect;

        //---------------------------------------
        // Installed Owner Properties.
        //---------------------------------------
        private string abilityName;
        /// <summary>
        /// Null until Initialize has looked it up; Initialized and GetAbilityType check it before
        /// use.
        /// </summary>
        private WarTruckSubAbilityData abilityData;
        private Action<WarTruckSubAbilityData, bool> onClickCallback;

		//---------------------------------------
		// Injected Interface Properties.
		//---------------------------------------
		private static Context context { get { return MainContext.Instance; } }
		/// <summary>
		/// Each get resolves the instance from MainContext again rather than caching it in a field.
		/// </summary>
		private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }
		private UISpriteLoader uiSpriteLoader { get { return context.GetInstance<UISpriteLoader>(true); } }
		private WorldEngine worldEngine { get { return context.GetInstance<WorldEngine>(true); } }
		private CombatUIManager combatUIManager { get { return context.GetInstance<CombatUIManager>(true); } }

        #region Owner Public.
        public void Initialize(string abilityName, Action<WarTruckSubAbilityData, bool> onClickCallback)
        {
            this.abilityName = abilityName;
            this.onClickCallback = onClickCallback;

            this.abilityData = staticData.GetFirstDataComponent<WarTruckSubAbilityData>(abilityName, false);
            // The toggle's starting state comes from the ability data, not from how the toggle was
            // set up in the scene.
            AbilityToggle.isOn = this.abilityData.TurnOnAtStart;

            LoadPortraitImage();
        }

        public void OnClick(bool toggle)
        {
            // Both the effect object and the callback are optional, and a null one is skipped.
            if(ToggledEffect != null)
            {
                ToggledEffect.SetActive(toggle);
            }
            if(onClickCallback != null)
            {
                onClickCallback(abilityData, toggle);
            }
        }
        #endregion

        #region Owner Private.
        private void LoadPortraitImage()
        {
            var portraitData = staticData.GetFirstDataComponent<PortraitDataComponent>(abilityName, true);
            // With no portrait data or an empty asset reference, no load starts and the image
            // keeps its current sprite.
            if (portraitData != null && !portraitData.PortraitAsset.IsNull())
            {
                uiSpriteLoader.LoadSpriteAsset(portraitData.PortraitAsset, (loadedSprite) =>
                {
                    // A null sprite leaves the image unchanged.
                    if (loadedSprite != null)
                    {
                        AbilityImage.sprite = loadedSprite;
                    }
                }, true);
            }
        }

        public void SetActive(bool active)
        {
            this.gameObject.SetActive(active);
        }

        public SubAbilityType GetAbilityType()
        {
            // Without ability data this reports AutoCollecting as the fallback type.
            SubAbilityType abilityType = SubAbilityType.AutoCollecting;
            if(abilityData != null)
            {
                abilityType = abilityData.AbilityType;
            }
            return abilityType;
        }
        public bool Initialized()
        {
            return abilityData != null;
        }
        public bool IsOn()
        {
            return AbilityToggle.isOn;
        }
        #endregion
    }
}
