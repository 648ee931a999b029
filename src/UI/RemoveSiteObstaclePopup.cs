/*
 * Shows a confirmation popup for removing a site obstacle. Show stores the user, structure and
 * payment, activates the popup and fills in the cost, an affordability colour, the currency icon,
 * a removal duration looked up by HQ level, and a removed-versus-maximum count. The confirm
 * handler passes that stored state and the computed duration to the timer manager, then hides the
 * popup, so Show must run before OnNormalRemoval.
 */
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.Data;
using Obbenor.Game.Core;
using UnityEngine.UI;
using System;
using Obbenor.Game.Util;
using Obbenor.Game.AI;
using Obbenor.Game.World;
using Obbenor.Game.Unity;

namespace Obbenor.Game.UI
{
    public class RemoveSiteObstaclePopup : MonoBehaviour
    {
		private const string PopupMessage = "home_site_remove_object_message";
		private const string RemovedTreeCountDescription = "home_site_removed_tree_description";

        /// <summary>
        /// Each manager getter calls the context on every read rather than caching, so it always
        /// returns whatever instance the context currently holds.
        /// </summary>
        private static Context context { get { return MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }
        private AudioManager audioManager { get { return context.GetInstance<AudioManager>(); } }
        private TimerManager timerManager { get { return context.GetInstance<TimerManager>(); } }
        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }
        private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(); } }
        private GlobalManager globalManager { get { return GlobalManager.Instance; } }
        private UserSiteManager userSiteManager { get { return context.GetInstance<UserSiteManager>(); } }

		public Text DescriptionText;

		public Text NormalRemovalAmountText;
		public UISpriteList NormalRemovalIcon;
		public GeneralTooptipUI NormalRemovalDuration;

		public Text RemovedTreeCountText;

        private UserDataModel userData;
        private Structure structure;
        private PaymentContent paymentContent;
        private CurrencyAmount instantCompletePrice;

        /// <summary>
        /// Computed in Show and reused by OnNormalRemoval, so the duration the player was shown is
        /// the one requested.
        /// </summary>
        private TimeSpan removeTime;

        public void Show(UserDataModel userDataToUse, Structure structureToRemove, PaymentContent paymentContentForRemoval)
        {
			this.userData = userDataToUse;
			this.structure = structureToRemove;
			this.paymentContent = paymentContentForRemoval;
			gameObject.SetActive(true);

			NormalRemovalAmountText.text = this.paymentContent.Cost.Amount.ToString("n0");
			// The colour reflects affordability only at the moment Show runs and is not refreshed
			// while the popup stays open.
			NormalRemovalAmountText.color = currencyManager.CanAfford(this.userData, this.paymentContent.Cost) ?
				UiUtil.SufficientResourceTextColor : UiUtil.InsufficientResourceTextColor;
			// The currency enum value is used directly as the sprite index, so the sprite list
			// must follow the enum's order.
			NormalRemovalIcon.ChangeImage((int) this.paymentContent.Cost.Currency);

            // Get remove time
            var intListData = staticData.GetDataComponents<IntListData>("ObstacleRemoveData");
            // Stays 0 if no list with the expected name is found, which gives a zero-length
            // removal time.
            int removeSeconds = 0;
            for(int i = 0; i < intListData.Count; ++i)
            {
                if (intListData[i].ListName == "ObstacleRemoveTimesPerHqLevel")
                {
                    int hqLevel = userSiteManager.GetHqLevel();
                    // HQ levels start at 1 and the list at 0, so level 3 reads Ints[2]; the level
                    // must lie between 1 and the list length or the index is out of range.
                    removeSeconds = intListData[i].Ints[hqLevel - 1];  // 0 base
                    break;
                }
            }
            // For example, 150 seconds gives a span of 2 minutes 30 seconds.
            removeTime = new TimeSpan(0, 0, removeSeconds);
			NormalRemovalDuration.SetText(UiUtil.GetTimeStringWithStringBuilder(removeTime));

			DescriptionText.text = string.Format(localizationManager.GetString(PopupMessage));

            var removedCount = userData.GetRemovedObstaclesCount();
            var maxRemove = userSiteManager.GetMaxRemovals();
			// The removed count and the maximum are passed as the first and second format
			// arguments.
			RemovedTreeCountText.text = string.Format(localizationManager.GetString(RemovedTreeCountDescription),
                removedCount, maxRemove);
        }
        
        public void OnClose()
        {
            PlayButtonSfx();
            Close();
        }

        public void OnNormalRemoval()
		{
            // Uses the state stored by Show; the popup closes as soon as this call returns.
            timerManager.RequestObjectRemoval(userData, structure, paymentContent, removeTime, false);
            OnClose();
        }

        public bool IsOpened()
        {
            // activeInHierarchy is also false when a parent is inactive, even if this object
            // itself is active.
            return gameObject.activeInHierarchy;
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        private void PlayButtonSfx()
        {
            audioManager.PlayOneShot (CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon);
        }
    }
}
