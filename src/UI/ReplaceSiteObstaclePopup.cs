/*
 * Shows a confirmation popup for replacing a site obstacle, with an optional cancel callback
 * supplied by the caller. Show stores the user, structure, payment and callback, then fills in the
 * message, cost, affordability colour and currency icon. Closing invokes the cancel callback.
 * Confirming looks up the structure's grid position and asks the timer manager to perform the
 * replacement, installing the cancel callback as the payment failure handler. Both paths play a
 * tap sound and then hide the popup.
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
    public class ReplaceSiteObstaclePopup : MonoBehaviour
    {
		private const string ReplaceTreeCountDescription = "home_site_replace_object_message";

        private static Context context { get { return MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
        private WorldEngine worldEngine { get { return context.GetInstance<WorldEngine>(); } }
        private AudioManager audioManager { get { return context.GetInstance<AudioManager>(); } }
        private TimerManager timerManager { get { return context.GetInstance<TimerManager>(); } }
        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }
        private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(); } }
        private GlobalManager globalManager { get { return GlobalManager.Instance; } }
        private UserSiteManager userSiteManager { get { return context.GetInstance<UserSiteManager>(); } }

		public Text Description;
		public Text NormalReplceAmountText;
        public Text ButtonDescription;
        public UISpriteList ButtonIconList;

        private UserDataModel userData;
        private Structure structure;
        private PaymentContent paymentContent;
        private CurrencyAmount instantCompletePrice;
        /// <summary>
        /// Optional: when it is null, closing does nothing extra and no failure handler is
        /// installed.
        /// </summary>
        private Action OnCancelCallback;

        public void Show(UserDataModel userDataToUse, Structure structureToReplace, PaymentContent paymentContentForRemoval, Action onCancel)
        {
            OnCancelCallback = onCancel;
			this.userData = userDataToUse;
            this.structure = structureToReplace;
            this.paymentContent = paymentContentForRemoval;
			gameObject.SetActive (true);
			Description.text = localizationManager.GetString(ReplaceTreeCountDescription);

            NormalReplceAmountText.text = this.paymentContent.Cost.Amount.ToString("n0");
			// The affordability colour is computed once here and is not updated while the popup is
			// open.
			NormalReplceAmountText.color = currencyManager.CanAfford (this.userData, this.paymentContent.Cost) ?
				UiUtil.SufficientResourceTextColor : UiUtil.InsufficientResourceTextColor;
            // The currency enum value doubles as the sprite index, so the icon list must follow
            // the enum's order.
            ButtonIconList.ChangeImage((int)this.paymentContent.Cost.Currency);
        }
        
        public void OnClose()
        {
            PlayButtonSfx();
            // Runs before Close, so the cancel callback executes while the popup is still active.
            UndoReplaceObstacle();
            Close();
        }

        public void OnNormalReplace()
        {
            PlayButtonSfx();
            // The popup hides right after the request call returns; a later payment failure
            // reaches the caller only through the installed cancel callback.
            DoReplaceObstacle();
            Close();
        }

        public bool IsOpened()
        {
            return gameObject.activeInHierarchy;
        }

        private void Close()
        {
            gameObject.SetActive(false);
        }

        private void PlayButtonSfx()
        {
            audioManager.PlayOneShot (CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon);
        }

        private void DoReplaceObstacle()
        {
            int treeX, treeY;
            var worldGrid = worldEngine.World.NavGrid;
            // The structure's minimum grid cell on the world navigation grid is the position
            // handed to the replacement request.
            worldGrid.GetMinGridCoords(structure, out treeX, out treeY);
            if (OnCancelCallback != null)
            {
                Action<PaymentErrorType> errorCallback = (PaymentErrorType errorType) => {
                    // The failure type is logged as a warning before the caller's cancel callback
                    // runs.
                    logger.LogWarning(errorType.ToString());
                    OnCancelCallback();
                };
                // Assigned onto the payment content passed to Show, replacing any fail callback it
                // already held; without a cancel callback, the existing one is left as it is.
                paymentContent.OnFailCallback = errorCallback;
            }
            timerManager.RequestObjectReplace(userData, structure, paymentContent, treeX, treeY);
        }

        private void UndoReplaceObstacle()
        {
            // Does nothing when Show received no cancel callback.
            if(OnCancelCallback != null)
            {
                OnCancelCallback();
            }
        }
    }
}
