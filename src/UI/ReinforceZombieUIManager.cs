/*
 * Runs a popup that assigns a zombie type to a cargo truck, with three views: the truck's current
 * passengers, a running reinforce timer, and a grid for choosing a zombie.
 * DisplayReinforceUI(string) is the entry point. It stores the truck's user data and its reinforce
 * timer in fields that the private display methods, OnChangeButtonClick and OnPortraitClick later
 * read, so it must run first. The passenger and timer views load a high-poly model asynchronously
 * and place its name label and shadow from the model's renderer bounds. ClosePopup undoes the
 * input block and callback subscription made when the popup opens.
 */
using System;
using System.Collections.Generic;
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;
using Context = Obbenor.Game.IOC.Context;
using MainContext = Obbenor.Game.IOC.MainContext;

namespace Obbenor.Game.UI
{
    public class ReinforceZombieUIManager : Obbenor.Game.IOC.UnitySingleton
    {
        #region Variables

        /// <summary>
        /// Root of the popup; its activeSelf serves as the open flag that guards the
        /// BlockWorldInput counter and callback subscription in DisplayReinforceUI(string) and
        /// ClosePopup.
        /// </summary>
        public GameObject ReinforceUIObject;
        /// <summary>
        /// Shown only by DisplayReinforceUI(); the passenger and timer views both hide it and show
        /// ReinforcedUIObject instead.
        /// </summary>
        public GameObject ReinforcingUIObject;
        public GameObject ReinforcedUIObject;
        public ResizingUIByText DescriptionUI;

        [Header("Reinforced")]
        public RectTransform ZombieNameTransform;
        public Text ZombieNameText;
        public Text ZombieCountText;
        public Text RefundTooltipText;
        public Transform ZombieModelSlot;
        public RectTransform ZombieModelShadowTransform;

        [Header("Reinforcing")]
        public ScrollRect ZombieListScrollRect;
        public UILayoutGroup SlotLayoutGroup;
        public ZombieSlotEntry[] ZombieSlotEntries;

        /// <summary>
        /// Count text format, e.g. PassengerCount 3 becomes "x3".
        /// </summary>
        private const string CountDescription = "x{0}";
        /// <summary>
        /// These are keys looked up through localizationManager.GetString, not display text.
        /// </summary>
        private const string ReinforcedDescription = "reinforce_zombie_description";
        private const string ReinforcingDescription = "reinforce_in_progress";
        private const string ReinforceDescription = "reinforce_select_zombie";
        private const string ReinforcedRefundDescription = "reinforce_refund_description";
        private const string ReinforcingRefundDescription = "reinforcing_refund_description";

        /// <summary>
        /// The list scrolls only with more than 10 zombies; with 10 or fewer the scroll rect is
        /// disabled.
        /// </summary>
        private const int MaxSlotCountForFixedView = 10;

        /// <summary>
        /// Truck whose popup is open, set by DisplayReinforceUI(string).
        /// </summary>
        private CargoTruckUserData truckUserData;
        /// <summary>
        /// Model now in ZombieModelSlot; it is destroyed before a new one loads and read by
        /// UpdateUIOfModel for placement.
        /// </summary>
        private GameObject currentZombieModel;

        /// <summary>
        /// Each service property below resolves from this container on every access instead of
        /// caching.
        /// </summary>
        private static Context context
        {
            get { return MainContext.Instance; }
        }

        private UserDataManager userDataManager
        {
            get { return context.GetInstance<UserDataManager>(); }
        }

        private UserDataModel userData
        {
            get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
        }

        private CargoTruckManager cargoTruckManager
        {
            get { return context.GetInstance<CargoTruckManager>(); }
        }

        private IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(); }
        }

        private LockManager lockManager
        {
            get { return context.GetInstance<LockManager>(); }
        }

        private TimerManager timerManager
        {
            get { return context.GetInstance<TimerManager>(); }
        }

        private HomeSiteAudioManager homeSiteAudioManager
        {
            get { return context.GetInstance<HomeSiteAudioManager>(); }
        }

        private AssetLoader assetLoader
        {
            get { return context.GetInstance<AssetLoader>(); }
        }

        private ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(); }
        }

        private HomeSiteManager homeSiteManager
        {
            get { return context.GetInstance<HomeSiteManager>(); }
        }

        private HomeSiteUiManager homeSiteUiManager
        {
            get { return context.GetInstance<HomeSiteUiManager>(); }
        }

        private LocalizationManager localizationManager
        {
            get { return context.GetInstance<LocalizationManager>(); }
        }

        /// <summary>
        /// Reinforce timer for truckUserData captured when the popup opens; null when none is
        /// running.
        /// </summary>
        private TimerEvent reinforcingEvent;

        #endregion Variables

        #region Methods

        /// <summary>
        /// Places the name label above the model and the shadow at its base, re-enabling both after
        /// InstantiateZombie hid them; does nothing while no model exists.
        /// </summary>
        public void UpdateUIOfModel()
        {
            if (currentZombieModel != null)
            {
                ZombieNameTransform.gameObject.SetActive(true);
                ZombieModelShadowTransform.gameObject.SetActive(true);

                ModelTransformOnUI modelTransform = currentZombieModel.GetComponent<ModelTransformOnUI>();

                Renderer zombieRenderer = modelTransform.ModelBasisRenderer;
                Vector3 namePosition = zombieRenderer.bounds.center;
                // The label sits 1.8 half-heights above the basis transform: extents.y 1.0 and
                // basis y 0.5 put it at y 2.3.
                namePosition.y =
                    zombieRenderer.bounds.extents.y * 1.8f +
                        modelTransform.ModelBasisTransform.position.y;
                // Keeps the label's own depth so only x and y follow the model.
                namePosition.z = ZombieNameTransform.position.z;
                ZombieNameTransform.position = namePosition;

                Vector3 shaodowPosition = modelTransform.ModelBasisTransform.position;
                shaodowPosition.z = ZombieModelShadowTransform.position.z;
                ZombieModelShadowTransform.position = shaodowPosition;
            }
        }

        /// <summary>
        /// Opens the popup for one truck and picks a view: passengers on board win over a running
        /// timer, which wins over the selection grid.
        /// </summary>
        public void DisplayReinforceUI(string truckId)
        {
            InputManager.EnableMultiTouch(false);
            homeSiteUiManager.OnOpenUI();

            // Only an opening from the closed state increments BlockWorldInput and subscribes
            // ClosePopup, so reopening an open popup does not stack them and one ClosePopup undoes
            // both.
            if (ReinforceUIObject.activeSelf == false)
            {
                homeSiteManager.InputManager.BlockWorldInput++;
                homeSiteUiManager.OnEnterUICallback += ClosePopup;
            }

            ReinforceUIObject.SetActive(true);

            // Both fields must be set here before the display methods below read them.
            truckUserData = cargoTruckManager.GetTruckFromId(userData, truckId);
            reinforcingEvent = timerManager.GetCargoTruckReinforceTimer(userData, truckUserData.Id);

            if (truckUserData.PassengerCount > 0)
            {
                DisplayReinforcedUI();
            }
            else if (reinforcingEvent != null)
            {
                DisplayReinforcingUI();
            }
            else
            {
                DisplayReinforceUI();
            }
        }

        private void DisplayReinforcedUI()
        {
            // A passenger count with no type falls back to the selection grid.
            if (String.IsNullOrEmpty(truckUserData.PassengerType))
            {
                DisplayReinforceUI();
                return;
            }

            ReinforcingUIObject.SetActive(false);
            ReinforcedUIObject.SetActive(true);

            PawnData zombieData = staticData.GetFirstDataComponent<PawnData>(truckUserData.PassengerType);

            InstantiateZombie(zombieData);

            ZombieNameText.text =
                DataUtil.GetDisplayNameIncludingLevel(truckUserData.PassengerType, ZombieNameText.fontSize, (ZombieNameText.fontSize * 2 / 3));
            ZombieCountText.text = String.Format(CountDescription, truckUserData.PassengerCount);
            RefundTooltipText.text = localizationManager.GetString(ReinforcedRefundDescription);

            DescriptionUI.SetText(localizationManager.GetString(ReinforcedDescription));
        }

        private void DisplayReinforcingUI()
        {
            ReinforcingUIObject.SetActive(false);
            ReinforcedUIObject.SetActive(true);

            PawnData zombieData = staticData.GetFirstDataComponent<PawnData>(reinforcingEvent.TargetOfEvent);

            InstantiateZombie(zombieData);

            // Shows how many of the target type can still be added to the truck, not a stored
            // passenger count.
            int targetZombieAmount = cargoTruckManager.GetAddableZombieCount(userData, truckUserData.Id, reinforcingEvent.TargetOfEvent);

            ZombieNameText.text =
                DataUtil.GetDisplayNameIncludingLevel(reinforcingEvent.TargetOfEvent, ZombieNameText.fontSize, (ZombieNameText.fontSize * 2 / 3));
            ZombieCountText.text = String.Format(CountDescription, targetZombieAmount);

            // The refund tooltip receives DataUtil's cancel value as its {0} argument.
            RefundTooltipText.text =
                String.Format(localizationManager.GetString(ReinforcingRefundDescription), DataUtil.GetCancelBuildingActioValue());
            DescriptionUI.SetText(localizationManager.GetString(ReinforcingDescription));
        }

        /// <summary>
        /// Builds the selection grid. It is also reached from OnChangeButtonClick and from the
        /// empty-PassengerType fallback.
        /// </summary>
        private void DisplayReinforceUI()
        {
            ReinforcingUIObject.SetActive(true);
            ReinforcedUIObject.SetActive(false);
            
            // Maps each owned zombie name to its IntConstantData and sorts by Value ascending, so
            // slot order follows that value rather than ownership order.
            List<IntConstantData> sortedSlots = userData.Zombies.ConvertAll
                (
                    zombieName => staticData.GetFirstDataComponent<IntConstantData>(zombieName)
                );
            sortedSlots.Sort((item1, item2) => item1.Value - item2.Value);
            
            int zombieCount = sortedSlots.Count;

            for (int i = 0; i < zombieCount; i++)
            {
                // Slots are pre-placed objects; zombies beyond ZombieSlotEntries.Length are logged
                // once and left out.
                if (i >= ZombieSlotEntries.Length)
                {
                    logger.LogError("ReinfoceSlotEntries is not enough. Please create the ReinfoceSlotEntries manually");
                    break;
                }

                string zombieName = sortedSlots[i].EntityName;
                ZombieSlotEntries[i].gameObject.SetActive(true);
                AttackZombieData zombieData = staticData.GetFirstDataComponent<AttackZombieData>(zombieName);

                // Slot state priority: the current reinforce target, then the truck's passenger
                // type, then unlocked for this truck, else locked. Only unlocked slots receive
                // OnPortraitClick.
                if (reinforcingEvent != null && reinforcingEvent.TargetOfEvent == zombieName)
                {
                    ZombieSlotEntries[i].DisplayProducingContent(truckUserData.Id, zombieName, true);
                }
                else if (truckUserData.PassengerType == zombieName && truckUserData.PassengerCount > 0)
                {
                    ZombieSlotEntries[i].DisplayReinforcedContent(truckUserData.Id, zombieName);
                }
                else if (lockManager.DoesCargoTruckReachRequirement(zombieData, truckUserData.TruckName))
                {
                    ZombieSlotEntries[i].DisplayReinforceContent(truckUserData.Id, zombieName, OnPortraitClick);
                }
                else
                {
                    ZombieSlotEntries[i].DisplayUnableContent(truckUserData.Id, zombieName);
                }
            }

            // Hides leftover slots; when there are more zombies than slots this loop does not run.
            for (int i = zombieCount; i < ZombieSlotEntries.Length; i++)
            {
                ZombieSlotEntries[i].gameObject.SetActive(false);
            }

            ZombieListScrollRect.enabled = zombieCount > MaxSlotCountForFixedView;
            // Columns are count/2 rounded up, giving two rows: 7 zombies give 3 + 1 = 4 columns.
            SlotLayoutGroup.MaxColumnNumber = (zombieCount / 2) + (zombieCount % 2);
            SlotLayoutGroup.UpdateObjectPosition();

            DescriptionUI.SetText(localizationManager.GetString(ReinforceDescription));
        }

        /// <summary>
        /// Replaces the shown model. It destroys the old one, hides the label and shadow until
        /// loading finishes, then parents the new instance at the slot's origin and moves it to the
        /// UI_EnableModel layer. Null data leaves the old model in place.
        /// </summary>
        private void InstantiateZombie(PawnData zombieData)
        {
            if (zombieData == null)
            {
                return;
            }

            if (currentZombieModel != null)
            {
                GameObject.Destroy(currentZombieModel);
            }

            ZombieNameTransform.gameObject.SetActive(false);
            ZombieModelShadowTransform.gameObject.SetActive(false);

            // If loading fails, nothing is instantiated and the label and shadow stay hidden.
            assetLoader.Load(zombieData.HighPolyPrefab, (loadedObject) =>
                {
                    GameObject zombiePrefab;

                    if (loadedObject == null)
                    {
                        logger.LogError("Prefab could not be loaded");
                        zombiePrefab = null;
                    }
                    else
                    {
                        zombiePrefab = (GameObject)loadedObject;
                    }

                    if (zombiePrefab != null)
                    {
                        GameObject zombie = GameObject.Instantiate<GameObject>(zombiePrefab);
                        currentZombieModel = zombie;

                        zombie.transform.SetParent(ZombieModelSlot);
                        zombie.transform.localPosition = Vector3.zero;
                        SetZombieTransform(zombie);
                        MonobehaviourUtil.TranslateLayer(zombie.transform, "UI_EnableModel", true);

                        // Runs only after the model is parented and transformed, since placement
                        // reads its renderer bounds and basis position.
                        UpdateUIOfModel();
                    }
                }, true);
        }

        /// <summary>
        /// Applies the model's UI transform settings only when the prefab carries a
        /// ModelTransformOnUI.
        /// </summary>
        private void SetZombieTransform(GameObject zombieObject)
        {
            ModelTransformOnUI modelTransform = zombieObject.GetComponent<ModelTransformOnUI>();

            if (modelTransform != null)
            {
                modelTransform.SetTransformOnUI(true, false, true);
            }
        }

        /// <summary>
        /// Multi-touch is re-enabled on every call, but the input counter and subscription are
        /// undone only while the popup is open, matching the single increment on opening.
        /// Subscribing this method to OnEnterUICallback closes the popup when another UI is
        /// entered.
        /// </summary>
        public void ClosePopup()
        {
            InputManager.EnableMultiTouch(true);

            if (ReinforceUIObject.activeSelf)
            {
                homeSiteManager.InputManager.BlockWorldInput--;
                homeSiteUiManager.OnEnterUICallback -= ClosePopup;

                ReinforceUIObject.SetActive(false);
                ReinforcingUIObject.SetActive(false);
                ReinforcedUIObject.SetActive(false);
            }
        }

        /// <summary>
        /// Switches to the selection grid using the truck and timer already stored.
        /// </summary>
        public void OnChangeButtonClick()
        {

            DisplayReinforceUI();
        }

        /// <summary>
        /// Handler for unlocked slots: replaces any running reinforce timer on this truck with one
        /// for the chosen zombie, then closes the popup.
        /// </summary>
        private void OnPortraitClick(string zombieName)
        {
            homeSiteAudioManager.PlayGeneralButtonSound();

            // Fetches the timer afresh instead of using reinforcingEvent.
            TimerEvent timerEvent = timerManager.GetCargoTruckReinforceTimer(userData, truckUserData.Id);

            bool bCancelSucceed = true;
            if (timerEvent != null)
            {
                // if timer already exists, cancel that.
                bCancelSucceed = timerManager.CancelTimerEvent(userData, timerEvent);
            }
            
            // If cancelling fails, no new request is made, but the popup still closes.
            if (bCancelSucceed)
            {
                // create timer for new timer.
                timerManager.RequestCargoTruckReinforce(userData, truckUserData.Id, zombieName, timerEvent);
            }

            ClosePopup();
        }

        #endregion Methods
    }
}
