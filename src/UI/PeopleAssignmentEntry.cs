/*
 * Shows one assignment slot as a plain empty slot, a slot locked until a level, a paid buy-more
 * slot, or an occupied slot with a person's portrait, grade frame, category icon and state band.
 * Each public Display method first calls InitializeToEmpty to reset flags and visuals and then
 * turns on its own pieces, so the last Display call decides the slot's state. PointerClick reads
 * that state (SlotButtonClickable, PayCost, isLocked, PeopleName) to open the person's info, run
 * an empty-slot callback, start a paid unlock or show an alert, and then always raises
 * OnPointerClick. Drag events are only forwarded to listeners, and most services are fetched from
 * MainContext on every access.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine.UI;
using System;
using Obbenor.Game.Assets;

namespace Obbenor.Game.UI
{
    public class PeopleAssignmentEntry : MonoBehaviour
    {
        // Components
        public RectTransform rectTransform;
        public GameObject EmptySlotObject;
        public GameObject AssignedSlotObject;
        public GameObject BuyMoreSlotObject;

        // Empty Slot
        public Image EmptySlotImage;
        public Image LockImage;
        public Text UnlockLevelText;
        public GeneralTooptipUI ResizingUnlockText;
        public GameObject UnlockTextObject;
        public GameObject UnlockPlusTextObject;

        // Assigned Slot
        public UISpriteList PeoplePortrait;
        public UISpriteList PortraitFrameList;
        public UISpriteList PeopleSelectedImageList;
        public UISpriteList PeopleCategoryIconList;
        public GameObject PeopleStateIconObject;
        public Text PeopleStateIconText;
        public Text PeopleLevelText;
        public Text PeopleNameText;

        // Properties
        public int SlotId;
        public string ObjectId;
        public UIColorScaler EmptySlotColorScaler;
        public UIColorScaler PeopleSlotColorScaler;
        public UIColorScaler PlusButtonColorScaler;
        // Event Trigger types: https://docs.unity3d.com/ScriptReference/EventSystems.EventTriggerType.html
        [HideInInspector] public AssignmentDragEvent OnPointerClick = new AssignmentDragEvent();
        [HideInInspector] public AssignmentDragEvent OnBeginDrag = new AssignmentDragEvent();
        [HideInInspector] public AssignmentDragEvent OnDrag = new AssignmentDragEvent();
        [HideInInspector] public AssignmentDragEvent OnEndDrag = new AssignmentDragEvent();
        public Animator AnimatorForPreview;
        public GameObject NewBadge;

        /// <summary>
        /// Level at which a locked slot opens. InitializeToEmpty sets it to -1, so only
        /// DisplayLockedLevel and the six-argument DisplayAssignmentEntry give it a value that
        /// DisplayUnlockTextObject can match.
        /// </summary>
        private int unlockLevel;
        /// <summary>
        /// Price of a buy-more slot; null makes a paid slot show notificationMessage instead of a
        /// payment popup. Awake sets a Diamond amount, but each public Display method replaces it
        /// with null through InitializeToEmpty.
        /// </summary>
        private CurrencyAmount cost;
        /// <summary>
        /// Alert text shown when a locked slot is tapped; null after every reset.
        /// </summary>
        private string notificationMessage;
        private bool isLocked;
        /// <summary>
        /// Kept so RefreshDisplay can redraw the state band with the setting the last display call
        /// used.
        /// </summary>
        private bool showStateBand;
        /// <summary>
        /// Tracks the preview animator's size so ShrinkSlot and ExpandSlot fire each trigger only
        /// on a real change; resets leave it untouched.
        /// </summary>
        private bool shrinked;

        /// <summary>
        /// User whose assignments and missions are looked up; set by the DisplayAssignmentEntry
        /// overloads and reused by RefreshDisplay and OpenPeopleInfoUI.
        /// </summary>
        private UserDataModel userData;

        private const string UnlockLevelFormat = "unlocked_at";
        private const string DeployedDescription = "deployed";
        private const string AssignedDescription = "assigned";
        private const string UnlockDescription = "unlock";
        private const string AlertPopupMessage = "buy_assignment_slot_alert";
        private const string AlertPopupMessageTitle = "buy_assignment_slot_alert_title";

        // Properties
        private static Context context { get { return MainContext.Instance; } }
        /// <summary>
        /// Each of these getters asks the context again on every read, so no service reference is
        /// held on the entry.
        /// </summary>
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }
        private AssignmentManager assignmentManager { get { return context.GetInstance<AssignmentManager>(true); } }
        private AssignmentBonusManager assignmentBonusManager { get { return context.GetInstance<AssignmentBonusManager>(true); } }
        private UserRefugeeManager userRefugeeManager { get { return context.GetInstance<UserRefugeeManager>(true); } }
        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(true); } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(true); } }
        private AudioManager audioManager { get { return context.GetInstance<AudioManager>(true); } }
        private PeopleInfoUIManager peopleUIInfo { get { return context.GetInstance<PeopleInfoUIManager>(true); } }
        private HomeSiteManager homeSiteManager { get { return context.GetInstance<HomeSiteManager>(true); } }
        private HomeSiteAudioManager homeSiteAudioManager { get { return context.GetInstance<HomeSiteAudioManager>(true); } }
        private PeopleManagementManager peopleManagementManager { get { return context.GetInstance<PeopleManagementManager>(true); } }
        private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(true); } }
        private GlobalManager globalManager { get { return GlobalManager.Instance; } }
        private MissionManager missionManager { get { return context.GetInstance<MissionManager>(true); } }
        private MissionUIManager missionUIManager { get { return context.GetInstance<MissionUIManager>(true); } }
        private UISpriteLoader uiSpriteLoader { get { return context.GetInstance<UISpriteLoader>(true); } }
        private GameNotificationManager gameNotificationManager { get { return context.GetInstance<GameNotificationManager>(true); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(true); } }

        /// <summary>
        /// Assignment the shown person currently holds or, after a paid unlock, the slot's own
        /// assignment. InitializeToEmpty does not clear it, so IsAssigned keeps its previous answer
        /// across resets until DisplayAssignedSlot or UnlockSlot overwrites it.
        /// </summary>
        public AssignmentUserData AssignmentUserData { get; private set; }

        public RefugeeData RefugeeData { get; private set; }

        public string PeopleName { get; private set; }

        public bool IsRefugee { get; private set; }

        /// <summary>
        /// True only for a buy-more slot from DisplayMoreButton; it routes taps to payment and
        /// press animations to the plus button.
        /// </summary>
        public bool PayCost { get; private set; }

        public bool IsDisabled { get; private set; }

        public Action OnUpdatedCallback { get; set; }

        public Action OnEmptySlotClickCallback { get; set; }

        public bool SlotButtonClickable { get; set; }

        /// <summary>
        /// Callers set it after a Display call, since every reset clears it;
        /// DisplayUnlockTextObject shows the plus text when it is true and the level-unlock case
        /// does not apply.
        /// </summary>
        public bool PaidSlotUnlockedOnNextLevel { get; set; }

        private void Awake()
        {
            IsDisabled = false;
            SlotButtonClickable = true;
            showStateBand = false;
            cost = new CurrencyAmount { Currency = Currency.Diamond };
            shrinked = false;
        }

        /// <summary>
        /// Resets to a plain clickable empty slot: flags, cost, unlock level and message are
        /// cleared and only the empty-slot visuals stay active. AssignmentUserData, userData,
        /// IsDisabled, OnEmptySlotClickCallback and the shrink state survive the reset.
        /// </summary>
        private void InitializeToEmpty()
        {
            IsRefugee = false;
            isLocked = false;
            SlotButtonClickable = true;
            showStateBand = false;
            PayCost = false;
            PaidSlotUnlockedOnNextLevel = false;

            RefugeeData = null;
            PeopleName = null;
            cost = null;
            unlockLevel = -1;

            EmptySlotImage.gameObject.SetActive(true);
            EmptySlotObject.SetActive(true);
            AssignedSlotObject.SetActive(false);
            LockImage.gameObject.SetActive(false);
            BuyMoreSlotObject.SetActive(false);
            if (UnlockTextObject != null)
            {
                UnlockTextObject.SetActive(false);
            }
            if (UnlockPlusTextObject != null)
            {
                UnlockPlusTextObject.SetActive(false);
            }

            EmptySlotColorScaler.ChangeColor(false);
            PlusButtonColorScaler.ChangeColor(false);

            UnlockLevelText.text = string.Empty;
            notificationMessage = null;
        }

        /// <summary>
        /// Shows a person when peopleName is non-empty and stores the arguments for later
        /// refreshes. An empty name falls back to a plain empty slot and ignores userData, locked,
        /// unlockLevel and showStateBand. Either way both unlock labels end hidden.
        /// </summary>
        public void DisplayAssignmentEntry(UserDataModel userData, string peopleName, bool isRefugee, bool locked, int unlockLevel, bool showStateBand = false)
        {
            var isEmpty = string.IsNullOrEmpty(peopleName);

            if (isEmpty)
            {
                DisplayEmptySlot();
            }
            else
            {
                InitializeToEmpty();

                this.userData = userData;
                PeopleName = peopleName;
                IsRefugee = isRefugee;
                this.isLocked = locked;
                this.unlockLevel = unlockLevel;
                this.showStateBand = showStateBand;

                DisplayAssignedSlot(userData, showStateBand);
            }

            if (UnlockTextObject != null)
            {
                UnlockTextObject.SetActive(false);
            }
            if (UnlockPlusTextObject != null)
            {
                UnlockPlusTextObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shows a person without refugee or lock details: the reset leaves IsRefugee false, so
        /// ChangePortraitImage skips the death check for entries shown this way.
        /// </summary>
        public void DisplayAssignmentEntry(UserDataModel userData, string peopleName, bool showStateBand = false)
        {
            InitializeToEmpty();

            this.userData = userData;
            PeopleName = peopleName;
            this.showStateBand = showStateBand;

            DisplayAssignedSlot(userData, showStateBand);
        }

        public void DisplayEmptySlot()
        {
            InitializeToEmpty();
        }

        /// <summary>
        /// Shows a slot that opens at a given level. Clearing SlotButtonClickable makes
        /// PointerClick return before its alert branch, so the stored message only appears if a
        /// caller makes the slot clickable again.
        /// </summary>
        public void DisplayLockedLevel(int unlocklevel, string notificationMessage)
        {
            InitializeToEmpty();

            isLocked = true;
            SlotButtonClickable = false;

            unlockLevel = unlocklevel;

            EmptySlotColorScaler.ChangeColor(true);
            LockImage.gameObject.SetActive(isLocked);
            // Uses DataUtil.GetLevelText, as UpdateLocalizedTexts does after a language refresh.
            UnlockLevelText.text = string.Format(localizationManager.GetString(UnlockLevelFormat), DataUtil.GetLevelText(unlocklevel));
            this.notificationMessage = notificationMessage;

            OnEmptySlotClickCallback = null;
        }

        /// <summary>
        /// Shows the buy-more button. With a price, a tap opens a payment popup and
        /// notificationMessage stays null; with null, the plus button's colour scaler gets true,
        /// taps show notificationMessage, and the empty-slot callback is dropped.
        /// </summary>
        public void DisplayMoreButton(CurrencyAmount currencyAmount, string notificationMessage = "")
        {
            InitializeToEmpty();

            isLocked = true;
            PayCost = true;
            cost = currencyAmount;

            EmptySlotImage.gameObject.SetActive(false);
            EmptySlotColorScaler.ChangeColor(false);
            EmptySlotObject.SetActive(false);
            BuyMoreSlotObject.SetActive(true);

            PlusButtonColorScaler.ChangeColor(currencyAmount == null);

            if (currencyAmount == null)
            {
                this.notificationMessage = notificationMessage;

                OnEmptySlotClickCallback = null;
            }
        }

        /// <summary>
        /// Fills the occupied view from the person's refugee data. If no data is found it logs and
        /// returns before touching any visual, so a fresh display keeps the empty slot from the
        /// reset while RefreshDisplay keeps whatever was shown before.
        /// </summary>
        private void DisplayAssignedSlot(UserDataModel userData, bool showStateBand = false)
        {
            RefugeeData = userRefugeeManager.GetRefugeeData(PeopleName, false);
            if (RefugeeData == null)
            {
                logger.LogWarning("Refugee data is null : " + PeopleName);
                return;
            }

            EmptySlotObject.SetActive(false);
            AssignedSlotObject.SetActive(true);

            // Frame and highlight sprites are indexed by grade. The category icon list starts at
            // index 0 for category value 1, hence the minus one: category 3 uses sprite 2.
            PortraitFrameList.ChangeImage((int)RefugeeData.Grade);
            PeopleSelectedImageList.ChangeImage((int)RefugeeData.Grade);
            PeopleCategoryIconList.ChangeImage((int)RefugeeData.AbilityCategory - 1);

            PeopleLevelText.text = RefugeeData.Level.ToString();
            PeopleNameText.text = RefugeeData.RefugeeName;

            // A non-null result makes IsAssigned true, which feeds the state band below.
            AssignmentUserData = assignmentManager.GetPersonsCurrentAssignment(userData, PeopleName);
            PayCost = false;

            var isDeployed = missionManager.IsPersonProgressingMission(userData, PeopleName);

            // Hide the DEPLOYED! band out if it's UI for base scout.
            var isBaseScoutUi = missionUIManager != null ? (this == missionUIManager.MissionScreen.ScoutSlot) : false;

            // The band is visible only when requested and the person is assigned, or deployed
            // outside the base scout slot; a missing MissionUIManager counts as not being the
            // scout slot.
            if (showStateBand)
            {
                PeopleStateIconObject.SetActive(IsAssigned() || (isDeployed && !isBaseScoutUi));
            }
            else
            {
                PeopleStateIconObject.SetActive(false);
            }

            // Deployed wins over assigned when both hold. With neither, the text keeps its old
            // value, but the band is hidden in that case. The text is still set when showStateBand
            // hides the band, wrapped in rich-text colour tags.
            if (isDeployed && !isBaseScoutUi)
            {
                PeopleStateIconText.text = "<color=#D85C00>" + localizationManager.GetString(DeployedDescription) + "</color>";
            }
            else if (IsAssigned())
            {
                PeopleStateIconText.text = "<color=#B6492D>" + localizationManager.GetString(AssignedDescription) + "</color>";
            }

            ChangePortraitImage(userData);
        }

        /// <summary>
        /// Called with the level just reached. A level-locked slot whose unlockLevel matches shows
        /// the resized unlock label; otherwise a slot flagged PaidSlotUnlockedOnNextLevel shows the
        /// plus text. For example, a slot shown by DisplayLockedLevel(5, ...) shows the label only
        /// for upgradeLevel 5.
        /// </summary>
        public void DisplayUnlockTextObject(int upgradeLevel)
        {
            if (UnlockTextObject != null && unlockLevel == upgradeLevel && isLocked)
            {
                UnlockTextObject.SetActive(true);
                ResizingUnlockText.SetText(localizationManager.GetString(UnlockDescription), true);
            }
            else if (PaidSlotUnlockedOnNextLevel)
            {
                UnlockPlusTextObject.SetActive(true);
            }
        }

        /// <summary>
        /// Redraws from stored state without a reset. Locked and buy-more slots have no PeopleName,
        /// so refreshing them turns them into plain empty slots.
        /// </summary>
        public void RefreshDisplay()
        {
            var isEmpty = string.IsNullOrEmpty(PeopleName);

            if (isEmpty)
            {
                DisplayEmptySlot();
            }
            else
            {
                DisplayAssignedSlot(userData, showStateBand);
            }
        }

        /// <summary>
        /// Only refugees go through the death check, which looks up the station holding the person,
        /// then that station's arrival data, then asks whether the person died. A dead person gets
        /// sprite 1 and no portrait is loaded.
        /// </summary>
        private void ChangePortraitImage(UserDataModel userData)
        {
            bool isDead = false;
            if (IsRefugee)
            {
                var stationId = userRefugeeManager.GetStationIdForRefugee(userData, PeopleName);
                var refugeeArrivalData = userRefugeeManager.GetRefugeeArrivalData(userData, stationId);
                isDead = userRefugeeManager.IsRefugeeDead(userData, refugeeArrivalData, PeopleName);
            }

            if (isDead)
            {
                PeoplePortrait.ChangeImage(1);
            }
            else
            {
                LoadPortraitImage();
            }
        }

        /// <summary>
        /// Loads the person's portrait sprite through UISpriteLoader and assigns it in the
        /// callback; a missing portrait reference and a failed load both fall back to sprite 0.
        /// </summary>
        private void LoadPortraitImage()
        {
            var portrait = userRefugeeManager.GetRefugeePortrait(RefugeeData);
            if(portrait != null && !portrait.IsNull())
            {
                uiSpriteLoader.LoadSpriteAsset(portrait, (loadedSprite) =>
                {
                    if(loadedSprite != null)
                    {
                        PeoplePortrait.Image.sprite = loadedSprite;
                    }
                    else
                    {
                        // loading default sprite if failed
                        PeoplePortrait.ChangeImage(0);
                    }
                }, true);
            }
            else
            {
                // loading default sprite if portrait is null
                PeoplePortrait.ChangeImage(0);
            }
        }

        /// <summary>
        /// Opens the info screen for the stored person in default mode and hands it
        /// OnUpdatedCallback.
        /// </summary>
        public void OpenPeopleInfoUI()
        {
            peopleUIInfo.DisplayPeopleInfo(userData, PeopleName, IsRefugee, OnUpdatedCallback, PeopleInfoUIManager.ShowMode.Default, null);
        }

        /// <summary>
        /// Also true for locked and buy-more slots, since neither sets a name.
        /// </summary>
        public bool IsEmptyEntry()
        {
            var isEmpty = string.IsNullOrEmpty(PeopleName);
            return isEmpty;
        }

        public bool IsLocked()
        {
            return isLocked;
        }

        public bool IsAssigned()
        {
            return AssignmentUserData != null;
        }

        public void HideUnlockTextObject()
        {
            if (UnlockTextObject != null)
            {
                UnlockTextObject.SetActive(false);
            }
            if (UnlockPlusTextObject != null)
            {
                UnlockPlusTextObject.SetActive(false);
            }
        }

        public void DisablePeopleSlot(bool disable)
        {
            IsDisabled = disable;
            PeopleSlotColorScaler.ChangeColor(disable);
        }

        // SndEvt / Event Trigger types: https://docs.unity3d.com/ScriptReference/EventSystems.EventTriggerType.html
        public void PointerClick(BaseEventData eventData)
        {
            // Handles a tap in stages. A slot that is not clickable only notifies OnPointerClick.
            // Otherwise an unpaid, unlocked slot either opens the person's info (occupied) or runs
            // OnEmptySlotClickCallback (empty, if set); then paid or locked slots get the payment
            // popup or the alert; OnPointerClick is raised last.
            var pointerEventData = eventData as PointerEventData;
            if (!SlotButtonClickable)
            {
                OnPointerClick.Invoke(this, pointerEventData);
                return;
            }

            // A click that arrives while dragging with the people management screen open skips the
            // info and empty-slot actions; the paid and locked checks below still run.
            if (peopleManagementManager != null && peopleManagementManager.IsOpened() && pointerEventData.dragging)
            {
                // Pass
            }
            else if (!IsEmptyEntry() && !PayCost && !IsLocked())
            {
                audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon, 1f, string.Empty);
                OpenPeopleInfoUI();
            }
            else if (IsEmptyEntry() && !PayCost && !IsLocked() && OnEmptySlotClickCallback != null)
            {
                audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon, 1f, string.Empty);
                OnEmptySlotClickCallback();
            }

            // A priced buy-more slot builds the payment first and wires OnPreSucessCallback to
            // UnlockSlot before the alert popup can start the payment. Without a price it only
            // shows the alert message. Both paths play the tap sound.
            if (PayCost && IsLocked())
            {
                if (cost != null)
                {
                    var paymentContent = new PaymentContent();
                    paymentContent.InitializeData(userDataManager.GetLocalUserData(), cost);
                    paymentContent.OnPreSucessCallback = () =>
                    {
                        UnlockSlot(paymentContent.PlayerWasAskedToExchangeDiamonds);
                    };

                    var alertPopup = globalManager.CreateAlertPopup();
                    Action paymentEvent = () => { paymentContent.StartPayment(); };
                    alertPopup.InitializePayment(paymentEvent, localizationManager.GetString(AlertPopupMessageTitle), localizationManager.GetString(AlertPopupMessage), cost, null);
                }
                else
                {
                    gameNotificationManager.ShowMessage(notificationMessage, GameNotificationManager.InGameMessageType.Alert, 0f);
                }

                audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon, 1f, string.Empty);
            }
            else if (IsLocked())
            {
                // Level-locked slots reach this only when SlotButtonClickable was set back to
                // true, since DisplayLockedLevel clears it.
                gameNotificationManager.ShowMessage(notificationMessage, GameNotificationManager.InGameMessageType.Alert, 0f);
            }

            OnPointerClick.Invoke(this, pointerEventData);
        }

        /// <summary>
        /// Applies a bought slot locally first: the entry becomes an empty slot, the slot's
        /// assignment is found by ObjectId and marked bought, the unlock sound plays and
        /// OnUpdatedCallback runs. Only then is UnlockPaidSlotCommand sent, with the assignment id
        /// and whether the player was asked to exchange diamonds.
        /// </summary>
        private void UnlockSlot(bool payWithExtraDiamonds)
        {
            isLocked = false;
            DisplayEmptySlot();

            // ObjectId must name this slot's assignment; the result also makes IsAssigned true on
            // this now empty entry.
            AssignmentUserData = assignmentManager.GetAssignmentForObjectId(userDataManager.GetLocalUserData(), ObjectId);
            assignmentManager.BuyNewSlot(AssignmentUserData);

            homeSiteAudioManager.PlaySoundEffect(AudioDataType.Unlock_Paid_Slot, SceneAudioManager.SoundGroups.Default);

            if (OnUpdatedCallback != null)
            {
                OnUpdatedCallback();
            }

            var command = new UnlockPaidSlotCommand(AssignmentUserData.Id, payWithExtraDiamonds);
            command.Send();
        }

        // SndEvt / Event Trigger types: https://docs.unity3d.com/ScriptReference/EventSystems.EventTriggerType.html
        public void BeginDrag(BaseEventData eventData)
        {
            // The drag handlers only forward the event and this entry to their listeners; no drag
            // state is kept here.
            var pointerEventData = eventData as PointerEventData;
            OnBeginDrag.Invoke(this, pointerEventData);
        }

        // SndEvt / Event Trigger types: https://docs.unity3d.com/ScriptReference/EventSystems.EventTriggerType.html
        public void Drag(BaseEventData eventData)
        {
            var pointerEventData = eventData as PointerEventData;
            OnDrag.Invoke(this, pointerEventData);
        }

        // SndEvt / Event Trigger types: https://docs.unity3d.com/ScriptReference/EventSystems.EventTriggerType.html
        public void EndDrag(BaseEventData eventData)
        {
            var pointerEventData = eventData as PointerEventData;
            OnEndDrag.Invoke(this, pointerEventData);
        }

        /// <summary>
        /// Tests the screen position against this entry's rect as rendered by the home site UI
        /// camera.
        /// </summary>
        public bool IsLocationValid(Vector3 screenPos)
        {
            return UiUtil.CheckCameraRenderUIValid(screenPos, rectTransform, homeSiteManager.UICamera);
        }

        /// <summary>
        /// Re-applies the unlock-level text after a language change, only for level-locked slots
        /// whose text is shown; buy-more slots are skipped by the PayCost check.
        /// </summary>
        public void UpdateLocalizedTexts()
        {
            if (UnlockLevelText.isActiveAndEnabled && isLocked && !PayCost)
            {
                // Formats DataUtil.GetLevelText, as DisplayLockedLevel does.
                UnlockLevelText.text = string.Format(localizationManager.GetString(UnlockLevelFormat), DataUtil.GetLevelText(unlockLevel));
            }
        }

        /// <summary>
        /// The shrinked flag keeps repeated calls from re-triggering the animator; the entry starts
        /// expanded from Awake.
        /// </summary>
        public void ShrinkSlot()
        {
            if (!shrinked)
            {
                shrinked = true;
                AnimatorForPreview.SetTrigger("Shrink");
            }
        }

        public void ExpandSlot()
        {
            if (shrinked)
            {
                shrinked = false;
                AnimatorForPreview.SetTrigger("Expand");
            }
        }

        /// <summary>
        /// The selection sprite list doubles as the highlight frame; it is toggled only when its
        /// active state differs.
        /// </summary>
        public void ShowHighlightFrame()
        {
            if (!PeopleSelectedImageList.gameObject.activeSelf)
            {
                PeopleSelectedImageList.gameObject.SetActive(true);
            }
        }

        public void HideHighlightFrame()
        {
            if (PeopleSelectedImageList.gameObject.activeSelf)
            {
                PeopleSelectedImageList.gameObject.SetActive(false);
            }
        }
    }
}
