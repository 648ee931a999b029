/*
 * Fills one store entry with an item's display name, cost, optional count and required-structure
 * text, and reports clicks back through OnChooseItem with the item's entity name. The StoreItem
 * overload delegates to the string overload first. For resource packs it then appends the amount
 * the pack would add, capped by free storage. All services are fetched from MainContext on each
 * property access, not cached.
 */
using Obbenor.Game.Assets;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Obbenor.Game.Util;
using Obbenor.Game.Core;
using System.Text;

namespace Obbenor.Game.UI
{
    public class EditorStoreButton : MonoBehaviour
    {
        /// <summary>
        /// Each service property below looks its instance up again on every access, so the same
        /// call may be made several times per Initialize.
        /// </summary>
        private static Context context { get { return MainContext.Instance; } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(true); } }

        private UserDataModel userDataModel
        {
            get
            {
                return context.GetInstance<UserDataManager>(true).GetLocalUserData();
            }
        }

        private IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>(true);
            }
        }

        private GameNotificationManager gameNotificationManager
        {
            get { return context.GetInstance<GameNotificationManager>(true); }
        }

        private CurrencyManager currencyManager
        {
            get { return context.GetInstance<CurrencyManager>(true); }
        }

        private LocalizationManager localizationManager
        {
            get
            {
                return context.GetInstance<LocalizationManager>(true);
            }
        }

        /// <summary>
        /// Set by the owner after Initialize; OnClick passes ItemName to it and does nothing while
        /// it is null.
        /// </summary>
        public Action<string> OnChooseItem;
        public Button button;
        public Text DescriptionText;
        public Text CostText;
        public Text ItemCountText;
        public GameObject UnavailablePanelImage;
        public Text RequireStructureText;

        private const string FreeCost = "free";

        public string ItemName { get; private set; }

        private string requiredBuilding;

        /// <summary>
        /// For example, a count of 5 reads "x 5".
        /// </summary>
        private string itemCountDescription = "x {0}";

        /// <summary>
        /// requiredEntityName is shown in the description when showRequiredInfo is true and also
        /// drives the "requires" label.
        /// </summary>
        public void Initialize(StoreItem item, string requiredEntityName = null, bool showRequiredInfo = false)
        {
            var staticData = context.GetInstance<IStaticDataModel>(true);
            // Must run first: it assigns DescriptionText, which the resource branch below extends
            // with +=.
            Initialize(item.EntityName, item.Cost, 0, requiredEntityName,showRequiredInfo);

            if (item.ItemType == StoreItem.StoreItemType.Resources)
            {
                var paidResoucesData = staticData.GetFirstDataComponent<PaidResourcesData>(item.EntityName);
                int currencyMax = currencyManager.GetCurrencyMax(userDataModel, paidResoucesData.ResourceType);
                // Example: storage max 1000 at 25 percent gives 250; with 900 already held only
                // 100 fits, so Math.Min shows 100.
                int currentAmount = (int)(currencyMax * (double)paidResoucesData.PercentageOfStorage / 100d);
                int fillableResources = currencyMax - currencyManager.GetCurrencyAmount(userDataModel, paidResoucesData.ResourceType);
                currentAmount = Math.Min(currentAmount, fillableResources);

                DescriptionText.text += ": "  + new CurrencyAmount(paidResoucesData.ResourceType, currentAmount).ToDescriptiveString();
            }
        }

        public void Initialize(string itemName, CurrencyAmount cost, int itemCount = 0, string requiredEntityName = null, bool showRequiredInfo = false)
        {
            // A null cost is shown as the localized "free" string.
            var freeCostString = localizationManager.GetString(FreeCost);
            string costString = freeCostString;
            if (cost != null)
            {
                costString = cost.ToDescriptiveString();
            }

            ItemName = itemName;

            // Falls back to the raw entity name when the item has no display-name data.
            var displayNameComponent = staticData.GetFirstDataComponent<DisplayNameData>(itemName, true);
            string displayName;
            if (displayNameComponent != null)
            {
                displayName = displayNameComponent.GetEntireDisplayName();
            }
            else
            {
                displayName = itemName;
            }

            if(!showRequiredInfo)
            {
                DescriptionText.text = displayName;
            }
            else
            {
                DescriptionText.text = string.Format("{0:n0} ({1:n0})", displayName, requiredEntityName);
            }

            CostText.text = costString;
            // Zero or a negative count hides the count label entirely.
            if (itemCount > 0)
            {
                ItemCountText.gameObject.SetActive(true);
                ItemCountText.text = string.Format(itemCountDescription, itemCount);
            }
            else
            {
                ItemCountText.gameObject.SetActive(false);
            }

            requiredBuilding = requiredEntityName;
            if (!string.IsNullOrEmpty(requiredBuilding))
            {
                // The localized "requires_stuff" text is formatted with the required structure
                // name; an empty or null name clears the label.
                RequireStructureText.text = string.Format(localizationManager.GetString("requires_stuff"), requiredBuilding);
            }
            else
            {
                RequireStructureText.text = string.Empty;
            }
        }

        public void SetButtonEnable(bool interactable)
        {
            button.interactable = true;
            UnavailablePanelImage.gameObject.SetActive(!interactable);
        }

        public void OnClick()
        {
            if(OnChooseItem != null)
            {
                OnChooseItem(ItemName);
            }
        }
    }
}
