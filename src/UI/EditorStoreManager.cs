/*
 * Builds and shows the store list, routes each button to the purchase flow for its item type, and
 * closes the store when a purchase succeeds. DisplayStore clears the previous buttons, orders the
 * items and filters out the ones it skips. It then creates one EditorStoreButton per remaining
 * item and parents available buttons before unavailable ones. Edit mode changes the ordering,
 * makes every shown item available and exposes editor-only items. It also drives whether the list
 * scrolls, through the handler registered in Start.
 */
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.UI
{
    public class EditorStoreManager : UnitySingleton
    {
        #region Properties
        /// <summary>
        /// These properties resolve services from MainContext each time they are read.
        /// </summary>
        private static Context context { get { return MainContext.Instance; } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(true); } }

        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }

        private UserDataModel userData { get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); } }

        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(true); } }

        private TimerManager timerManager { get { return context.GetInstance<TimerManager>(true); } }

        private LockManager lockManager { get { return context.GetInstance<LockManager>(true); } }

        private Unity.HomeSiteManager homeSiteManager
        {
            get
            {
                return context.GetInstance<Unity.HomeSiteManager>(true);
            }
        }

        private HomeSiteUiManager homeSiteUiManager
        {
            get { return context.GetInstance<HomeSiteUiManager>(true); }
        }

        private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(true); } }

        private UserRefugeeManager refugeeManager { get { return context.GetInstance<UserRefugeeManager>(true); } }

        private WorldEngine worldEngine { get { return context.GetInstance<WorldEngine>(true); } }

        private IWorldEventHandler worldEventHandler { get { return context.GetInstance<IWorldEventHandler>(true); } }

        private CargoTruckManager cargoTruckManager { get { return context.GetInstance<CargoTruckManager>(true); } }

        private UserSiteManager userSiteManager { get { return context.GetInstance<UserSiteManager>(true); } }

        private HomeSiteAudioManager homeSiteAudioManager { get { return context.GetInstance<HomeSiteAudioManager>(true); } }

        private SimulationManager simulationManager { get { return context.GetInstance<SimulationManager>(true); } }

        private PurchaseManager purchaseManager
        {
            get { return context.GetInstance<PurchaseManager>(true); }
        }

        private GameNotificationManager gameNotificationManager { get { return context.GetInstance<GameNotificationManager>(true); } }

        private UserRefugeeManager userRefugeeManager
        {
            get { return context.GetInstance<UserRefugeeManager>(true); }
        }

        private LocalizationManager localizationManager
        {
            get
            {
                return context.GetInstance<LocalizationManager>(true);
            }
        }
        #endregion

        public GameObject ItemListContainer;
        public GameObject StoreButtonPrefab;
        public GameObject StoreUICanvas;
        public ScrollRect ScrollList;

        public void Start()
        {
            // Later changes of edit mode reach EditModeChangeEvent through this subscription.
            simulationManager.OnEditModeChangeEvent += EditModeChangeEvent;
        }

        public void DisplayStore()
        {
            StoreUICanvas.SetActive(true);
            // Destroy is deferred to the end of the frame, so old buttons are removed from the end
            // backward and may briefly coexist with the new ones.
            for (int i = ItemListContainer.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(ItemListContainer.transform.GetChild(i).gameObject);
            }

            List<GameObject> enabledStoreButtons = new List<GameObject>();
            List<GameObject> disabledStoreButtons = new List<GameObject>();
            List<StoreItem> storeItems = purchaseManager.GetAllStoreItems();

            if (!simulationManager.IsEditMode)
            {
                // Outside edit mode, items with no requirement come first, then the rest by
                // requirement name; for example null, "Farm", "Barracks" sorts to null,
                // "Barracks", "Farm".
                storeItems.Sort((item1, item2) =>
                {
                    if (item1.Requirement == null)
                    {
                        return item2.Requirement == null ? 0 : -1;
                    }

                    if (item2.Requirement == null)
                    {
                        return 1;
                    }

                    return string.Compare(item1.Requirement, item2.Requirement);
                }
                );
            }
            else
            {
                // In edit mode the list is ordered by entity name only.
                storeItems.Sort((item1, item2) =>
                {
                    return string.Compare(item1.EntityName, item2.EntityName);
                }
                );
            }

            for (int i = 0; i < storeItems.Count; i++)
            {
                // Skips items that are neither available nor tied to a named requirement, since
                // there is nothing useful to show for them.
                if (!storeItems[i].RequirementMetAndNotBuilt && string.IsNullOrEmpty(storeItems[i].Requirement))
                {
                    continue;
                }
                
                // Hide editor-only buttons outside EditMode
                if (storeItems[i].EditorModeOnly && !simulationManager.IsEditMode)
                {
                    continue;
                }

                // Available means requirement met, not built, and not editor-only; in edit mode
                // every shown item counts as available.
                bool available = (storeItems[i].RequirementMetAndNotBuilt && !storeItems[i].EditorModeOnly) || simulationManager.IsEditMode;

                Action<string> OnPurchase = null;

                if (available)
                {
                    // An item type without a case leaves OnPurchase null, so its button does
                    // nothing when clicked.
                    switch (storeItems[i].ItemType)
                    {
                        case StoreItem.StoreItemType.Building:
                            OnPurchase = StartPurchasePreview;
                            break;
                        case StoreItem.StoreItemType.CargoTruck:
                            OnPurchase = PurchaseCargoTruck;
                            break;
                        case StoreItem.StoreItemType.Person:
                            OnPurchase = PurchasePerson;
                            break;
                        case StoreItem.StoreItemType.Shield:
                            OnPurchase = PurchaseShield;
                            break;
                        case StoreItem.StoreItemType.Resources:
                            OnPurchase = PurchaseResources;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // Copied into a local because the lambda would otherwise capture the loop
                    // index, which has advanced past the list by the time the button is clicked.
                    var requirementName = storeItems[i].Requirement;
                    OnPurchase = (itemName) =>
                    {
                        gameNotificationManager.ShowMessage(string.Format("Requires {0}", requirementName), GameNotificationManager.InGameMessageType.Alert);
                    };
                }

                var requirement = storeItems[i].Requirement;
                if (simulationManager.IsEditMode && !string.IsNullOrEmpty(requirement))
                {
                    // Shortens the requirement to its first and last characters in edit mode, e.g.
                    // "Barracks" becomes "Bs".
                    requirement = requirement.Substring(0, 1) + requirement.Substring(requirement.Length - 1, 1);
                }
                GameObject storeButton = AddStoreButton(storeItems[i], OnPurchase, available, requirement);
                if (available)
                {
                    enabledStoreButtons.Add(storeButton);
                }
                else
                {
                    disabledStoreButtons.Add(storeButton);
                }
            }

            // sort is done when you instantiate, but I want to prettify the ui
            for (int i = 0; i < enabledStoreButtons.Count; i++)
            {
                SetButtonParent(enabledStoreButtons[i].transform, ItemListContainer.transform);
            }

            for (int i = 0; i < disabledStoreButtons.Count; i++)
            {
                SetButtonParent(disabledStoreButtons[i].transform, ItemListContainer.transform);
            }

            
            // Reports a "Shop" content view to both analytics services on every display.
            Util.TrackingEventListener.Instance.PushForContentview("Shop");
            Util.GoogleAnalyticsManager.Instance.PushForContentview("Shop");
        }

        private GameObject AddStoreButton(StoreItem item, Action<string> OnChooseFunction, bool available = true, string requiredStructureName = null)
        {
            // Created without a parent; DisplayStore parents it afterwards so the enabled-first
            // order can be applied.
            GameObject storeButtonGameObject = Instantiate(StoreButtonPrefab);
            EditorStoreButton storeButton = storeButtonGameObject.GetComponent<EditorStoreButton>();
            // In edit mode the button also shows the required structure name beside the item name.
            storeButton.Initialize(item,requiredStructureName, simulationManager.IsEditMode);
            storeButton.OnChooseItem = OnChooseFunction;
            storeButton.SetButtonEnable(available);
            return storeButtonGameObject;
        }

        private void SetButtonParent(Transform buttonTM, Transform parent)
        {
            buttonTM.SetParent(parent);
            // SetParent keeps world scale by default, which can alter local scale under a scaled
            // container, so it is reset to one.
            buttonTM.localScale = Vector3.one;
        }

        private void StartPurchasePreview(string itemName)
        {
            // Buildings start a placement preview instead of being bought directly, so the store
            // closes right away.
            homeSiteManager.StartStorePreview(itemName);

            CloseStore();
            homeSiteAudioManager.PlayGeneralButtonSound();
        }

        private void PurchaseCargoTruck(string itemName)
        {
            // Runs only on a successful purchase: cargo trucks are reset in the home site and the
            // store closes.
            Action success = () =>
            {
                homeSiteManager.ResetCargoTrucks();

                CloseStore();
            };

            PaymentContent paymentContent = new PaymentContent();
            paymentContent.OnSucessCallback = success;
            paymentContent.OnCheckProcess = homeSiteManager.TryStartConstructionTask;
            purchaseManager.PurchaseCargoTruck(itemName, paymentContent);

            // The click sound plays right after the request, regardless of whether the purchase
            // later succeeds.
            homeSiteAudioManager.PlayGeneralButtonSound();
        }

        private void PurchasePerson(string itemName)
        {
            PaymentContent paymentContent = new PaymentContent();
            paymentContent.OnSucessCallback = CloseStore;
            paymentContent.OnCheckProcess = homeSiteManager.TryStartConstructionTask;
            purchaseManager.PurchasePerson(itemName, paymentContent, false);
            homeSiteAudioManager.PlayGeneralButtonSound();
        }

        private void PurchaseShield(string itemName)
        {
            // CloseStore is passed as the purchase callback, so the store stays open unless that
            // callback is invoked.
            purchaseManager.PurchaseShield(itemName, CloseStore);
            homeSiteAudioManager.PlayGeneralButtonSound();
        }

        private void PurchaseResources(string itemName)
        {
            purchaseManager.PurchaseResources(itemName, () =>
            {
                // Refreshes the new-items badge before closing, since a resource purchase can
                // change what the store marks as new.
                homeSiteUiManager.UpdateStoreNewItemsBadge();
                CloseStore();
            });

            homeSiteAudioManager.PlayGeneralButtonSound();
        }

        public void CloseStore()
        {
            StoreUICanvas.SetActive(false);
        }

        private bool CanBuyRefugee(PaymentContent paymentContent)
        {
            return userRefugeeManager.CanRefugeesFitInAnyStations(userData, 1);
        }

        void EditModeChangeEvent(bool isEdit)
        {
            // ScrollList is optional; without one the handler does nothing.
            if (ScrollList == null)
            {
                return;
            }

            // Reads the current mode from simulationManager rather than the isEdit argument.
            if (simulationManager.IsEditMode)
            {
                ScrollList.enabled = true;
                return;
            }
            ScrollList.enabled = false;
            // A vertical normalized position of 1 is the top, so leaving edit mode snaps the list
            // back to the start.
            ScrollList.verticalNormalizedPosition = 1f;
        }
    }
}
