/*
 * Runs the people-management screen of the home site. It fills a horizontal list with one entry
 * per survivor of the local user, reusing entry objects from a pool, and sorts them by assignment
 * state, ability, level, grade and newness. A comma-joined PlayerPrefs string records which
 * survivors are still new. Auto-assignment puts structures and survivors into priority queues to
 * build a plan, asks the player to confirm it, sends it to the server, and then applies it locally
 * over several frames in a coroutine. Opening the screen changes modes, HUD buttons, highlights
 * and event subscriptions on the home-site managers, and OnCloseButtonClick undoes them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Util;
using Obbenor.Game.Data;
using Obbenor.Game.Core;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using System;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// Awake and OnDestroy call the base versions before their own work. Every service below is
    /// looked up through the IOC context on each read, so no reference is kept between calls.
    /// </summary>
    public class PeopleManagementManager : Obbenor.Game.IOC.UnitySingleton
    {
        /// <summary>
        /// Scene references set in the Inspector. PeopleListObject is the content RectTransform
        /// that every entry is parented under, and its width is computed from CellLayoutGroup each
        /// time the list is displayed.
        /// </summary>
        public GameObject PeopleManagementCanvas;
        public GameObject PeopleManagementUI;
        public GridLayoutGroup CellLayoutGroup;
        public RectTransform PeopleListObject;
        public RectTransform PeopleListBackground;
        public ScrollRect PeopleListScroll;
        public GameObject PeopleEntryPrefab;
        public GameObject ExtendSortButton;
        public Text SortByAbilityText;
        public Text SortByAssignedText;
        public PeopleManagementDragHandler PeopleManagementDragHandler;
        public PeopleManagementPreviewDragHandler PeopleManagementPreviewDragHandler;

        /// <summary>
        /// SortMenuObject is shown only when at least one entry is visible. AutoAssignInputBlocker
        /// is switched together with IsAutoAssigining everywhere here, so it is active exactly
        /// while an auto-assign run is pending.
        /// </summary>
        public GameObject SortMenuObject;
        public Text PeopleListStateText;
        public GameObject PeopleListStateGetNewRefugee;
        public GameObject AutoAssignButton;
        public GameObject AutoAssignInputBlocker;

        /// <summary>
        /// PeopleCapacityUI also supplies SelectedAbilityCategory, which decides the empty-list
        /// prompt and which categories can be highlighted.
        /// </summary>
        public PeopleCapacityUI PeopleCapacityUI;
        public PeopleAbilityStatisticsUI PeopleAbilityStatisticsUI;

        /// <summary>
        /// Shows how many survivors are still marked as new. It is set in Start and again whenever
        /// the list display clears some of them.
        /// </summary>
        public BadgeUI PeopleManagementBadge;
        const string AssignedCountDescription = "{0:n0}/{1:n0}<color=#73A30A>({2:0}%)</color> ";
        const string SlotsOccupiedText = "slots_occupied";
        /// <summary>
        /// Localization keys passed to LocalizationManager.GetString. The ability keys are chosen
        /// by GetPeopleAbilityText. The survivors_movement_count text is used as a format string
        /// whose only argument is the number of survivors who would move.
        /// </summary>
        const string NoPeopleToAssign = "no_people_to_assign";
        const string AssignedText = "assigned";
        const string UnassignedText = "unassigned";
        const string AbilityStoreText = "people_ability_storage";
        const string AbilityDefenceText = "people_ability_defence";
        const string AbilityAttackText = "people_ability_attack";
        const string AbilityResearchText = "people_ability_research";
        const string AbilityProductionText = "people_ability_production";
        const string AbilityQuaratineText = "people_ability_quarantine";
        const string AbilityWorkshopText = "people_ability_workshop";
        const string AllSurvivorsInBestPosition = "all_survivors_in_best_position";
        const string AllSurvivorsHaveMoved = "all_survivors_have_moved";
        const string HowManySurvivorsWillMove = "survivors_movement_count";
        const string HowManySurvivorsWillMoveTitle = "survivors_movement_title";

        /// <summary>
        /// peopleList holds the visible entries in display order, and the sort passes reassign it.
        /// cachedPeopleList is the pool of hidden entries waiting to be reused, and SerializeField
        /// makes it visible in the Inspector.
        /// </summary>
        private List<PeopleAssignmentEntry> peopleList = new List<PeopleAssignmentEntry>();
        [SerializeField]
        private List<PeopleAssignmentEntry> cachedPeopleList = new List<PeopleAssignmentEntry>();
        /// <summary>
        /// Set at the start of OnAutoAssign. It is cleared when the popup is cancelled, when
        /// nothing would move, or at the end of AutoAssignCoroutine.
        /// </summary>
        [HideInInspector] public bool IsAutoAssigining;

        /// <summary>
        /// The current auto-assign plan. The key is the structure's AssignmentUserData object and
        /// the value lists survivor names in the order they were dequeued. OnAutoAssign resets it
        /// to null and then rebuilds it.
        /// </summary>
        private Dictionary<AssignmentUserData, List<string>> answerStatus;
        /// <summary>
        /// Maps a survivor name to the structure that holds that survivor when the plan is made.
        /// AutoAssignCoroutine removes each survivor after unassigning them, so no one is pulled
        /// out twice.
        /// </summary>
        private Dictionary<string, Obbenor.Game.Data.AssignmentUserData> survivorAssignmentCache;
        /// <summary>
        /// Names parsed from PlayerPrefs. They are reloaded in Start and on every list display, and
        /// CompareNewness reads them.
        /// </summary>
        private List<string> NewSurvivors;

        private static Obbenor.Game.IOC.Context context
        {
            get { return Obbenor.Game.IOC.MainContext.Instance; }
        }

        private IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(true); }
        }

        private UserDataManager userDataManager
        {
            get { return context.GetInstance<UserDataManager>(true); }
        }

        private AssignmentManager assignmentManager
        {
            get { return context.GetInstance<AssignmentManager>(true); }
        }

        private UserRefugeeManager userRefugeeManager
        {
            get { return context.GetInstance<UserRefugeeManager>(true); }
        }

        /// <summary>
        /// Fetched through UserDataManager on each read, so every call sees the local user data as
        /// it is at that moment.
        /// </summary>
        private UserDataModel userData
        {
            get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); }
        }

        private HomeSiteManager homeSiteManager
        {
            get { return context.GetInstance<HomeSiteManager>(true); }
        }

        private HomeSiteUiManager homeSiteUiManager
        {
            get { return context.GetInstance<HomeSiteUiManager>(true); }
        }

        private HomeSiteAudioManager homeSiteAudioManager
        {
            get { return context.GetInstance<HomeSiteAudioManager>(true); }
        }

        private LocalizationManager localizationManager
        {
            get { return context.GetInstance<LocalizationManager>(true); }
        }

        private PurchaseManager purchaseManager
        {
            get { return context.GetInstance<PurchaseManager>(true); }
        }

        /// <summary>
        /// Holds SortingRecord, which backs assignedSort, currentAbilityCategory and
        /// currentSortButton. The sort choice therefore lives outside this component.
        /// </summary>
        private IngameInformation ingameInformation
        {
            get { return GlobalManager.Instance.GetIngameInformation(); }
        }

        private GlobalManager globalManager
        {
            get { return GlobalManager.Instance; }
        }

        private BuildingInfoPopupManager buildingInfoPopup
        {
            get { return context.GetInstance<BuildingInfoPopupManager>(true); }
        }

        private ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(true); }
        }

        private GameNotificationManager gameNotificationManager
        {
            get { return context.GetInstance<GameNotificationManager>(true); }
        }

        private WorldEngine worldEngine
        {
            get { return context.GetInstance<WorldEngine>(true); }
        }

        /// <summary>
        /// CloseCallback runs last in OnCloseButtonClick. When SortingCallback is set, it replaces
        /// the default CheckPeopleListCondition(null) during display. OnDeselectedStructure clears
        /// SortingCallback and passes PeopleConditionInDetailMode as the list filter.
        /// </summary>
        public Action CloseCallback { get; set; }
        public Action SortingCallback { get; set; }
        public Func<string, bool> PeopleConditionInDetailMode { get;  set; }
        /// <summary>
        /// The sort mode stored in SortingRecord. SortingByCurrentState uses it to reapply the last
        /// sort after each rebuild.
        /// </summary>
        public enum SortElement { Default, Ability, Assigned, Level, Grade };

        /// <summary>
        /// A snapshot of one structure used while planning. origin is the exact AssignmentUserData
        /// object that keys the plan. totalSlot is the base slot count plus paid slots.
        /// </summary>
        class AutoAssignOrderData
        {
            public string Id;
            public int hqLevel;
            public int upgradeLevel;
            public int totalSlot;
            public PeopleAbilityCategory category;
            public AssignmentUserData origin;
            /// <summary>
            /// The structure's rank in the auto-assign queue. Example: hqLevel 3 plus upgradeLevel
            /// 5 gives priority 8. Structures with equal sums are then ordered by higher hqLevel
            /// first, then by Id.
            /// </summary>
            public int GetPriority()
            {
                return hqLevel + upgradeLevel;
            }
        }

        /// <summary>
        /// This is a max-priority queue. Larger priority keys come out first because the
        /// SortedDictionary uses a reversed comparer. Items that share a key come out in list
        /// order, and that list is re-sorted by the optional rule on every enqueue.
        /// </summary>
        class PriorityQueue<T>
        {
            /// <summary>
            /// Counts items across all buckets. Enqueue adds one and Dequeue subtracts one.
            /// </summary>
            public int total_size { get; private set; }
            /// <summary>
            /// Maps a priority to its bucket of items. Buckets are kept after they empty, so
            /// emptiness is judged by total_size, not by the number of keys.
            /// </summary>
            SortedDictionary<int, List<T>> storage;
            public PriorityQueue()
            {
                // With the reversed comparer, keys enumerate from high to low. Example: keys added
                // as 3, 8, 5 are visited as 8, 5, 3, so Dequeue reaches the 8 bucket first.
                storage = new SortedDictionary<int, List<T>>(new ReverseComparer<int>(Comparer<int>.Default));
                total_size = 0;
            }
            public bool IsEmpty()
            {
                return this.total_size == 0;
            }
            /// <summary>
            /// Returns default(T), which is null for the classes used here, when the queue is
            /// empty. Callers read a null result as "no more candidates" and do not throw.
            /// </summary>
            public T Dequeue()
            {
                if (this.IsEmpty())
                {
                    return default(T);
                }
                // Lists emptied by earlier dequeues stay in the dictionary, so the loop skips
                // empty buckets until it finds the highest key that still holds an item.
                var innerList = this.storage.Values.GetEnumerator();
                while (innerList.MoveNext())
                {
                    var list = innerList.Current;
                    if (list.Count > 0)
                    {
                        --this.total_size;
                        var item = list[0];
                        list.RemoveAt(0);
                        return item;
                    }
                }
                return default(T);
            }
            public T Peek()
            {
                if (this.IsEmpty())
                {
                    return default(T);
                }
                var iterator = this.storage.Values.GetEnumerator();
                while (iterator.MoveNext())
                {
                    var list = iterator.Current;
                    if (list.Count > 0)
                    {
                        return list[0];
                    }
                }
                return default(T);
            }
            /// <summary>
            /// Re-sorting the whole bucket on each insert costs O(n log n) per call. That keeps the
            /// order within one priority fixed, for example by name or by hqLevel and then Id, no
            /// matter what order the items arrived in.
            /// </summary>
            public void Enqueue(T item, int prio, Comparison<T> sortRule = null)
            {
                // The first item with a new priority creates its bucket. Without a sortRule, items
                // keep the order they arrived in.
                if (!this.storage.ContainsKey(prio))
                {
                    this.storage.Add(prio, new List<T>());
                }
                this.storage[prio].Add(item);
                if (sortRule != null)
                {
                    this.storage[prio].Sort(sortRule);
                }
                ++this.total_size;
            }

            /// <summary>
            /// Swaps the two arguments before comparing. Example: Compare(3, 8) returns
            /// Default.Compare(8, 3), which is positive, so 8 sorts ahead of 3.
            /// </summary>
            private class ReverseComparer<K> : IComparer<K>
            {
                private readonly IComparer<K> original;
                public ReverseComparer(IComparer<K> original)
                {
                    this.original = original;
                }
                public int Compare(K left, K right)
                {
                    return this.original.Compare(right, left);
                }
            }
        }

        /// <summary>
        /// Sets the starting state before Start runs. The structure-select mode is off, the
        /// empty-list text is filled in but hidden, the refugee prompt is hidden, and the input
        /// blocker is off until an auto-assign begins. Display decides later which empty-state
        /// element to show.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.SelectStructureMode = false;
            this.PeopleListStateText.text = localizationManager.GetString(NoPeopleToAssign);
            this.PeopleListStateText.gameObject.SetActive(false);
            this.PeopleListStateGetNewRefugee.SetActive(false);
            this.AutoAssignInputBlocker.SetActive(false);
        }

        /// <summary>
        /// Subscribes to structure selection and to the assignment and banish events, then restores
        /// the new-survivor badge from PlayerPrefs.
        /// </summary>
        void Start()
        {
            this.homeSiteManager.SelectedCallback += this.OnSelectedStructure;
            this.homeSiteManager.DeselectedCallback += this.OnDeselectedStructure;

            this.assignmentManager.OnAssignment += this.PlayAssign;
            this.userRefugeeManager.OnBanish += this.PlayBanish;

            // The new-survivor list is stored in PlayerPrefs as names joined by commas. A missing
            // key splits into a single empty entry, and the RemoveAll below drops it because it
            // matches no refugee.
            string newSurvivorsString = PlayerPrefs.HasKey(NewSurvivorsPlayerPrefsKey) ? PlayerPrefs.GetString(NewSurvivorsPlayerPrefsKey) : string.Empty;
            NewSurvivors = new List<string>(newSurvivorsString.Split(NewSurvivorsPlayerPrefsSeparator));
            // Names that are no longer in the roster are dropped only from this in-memory list.
            // PlayerPrefs is not rewritten here, so the badge shows only survivors who still
            // exist.
            this.NewSurvivors.RemoveAll((survivor) => { return !userData.Refugees.Contains(survivor); });
            this.PeopleManagementBadge.SetBadge(this.NewSurvivors.Count);
        }

        /// <summary>
        /// Has the OnAssignment event signature. A null or empty refugeeName passes false to the
        /// audio manager, and the other arguments are ignored.
        /// </summary>
        public void PlayAssign(UserDataModel userData, string refugeeName, string unassignRefugeeName, AssignmentUserData assignmentUserData)
        {
            var isAssign = !string.IsNullOrEmpty(refugeeName);
            this.homeSiteAudioManager.PlayAssignmentPeople(isAssign);
        }

        /// <summary>
        /// Plays the same banish sound for every survivor. The name is not used.
        /// </summary>
        public void PlayBanish(string refugeeName)
        {
            this.homeSiteAudioManager.PlaySoundEffect(AudioDataType.Banish_People, SceneAudioManager.SoundGroups.Default);
        }

        /// <summary>
        /// OpenPeopleManagement toggles the screen, so it may be closed after the call. The
        /// capacity and statistics panels are shown only when the screen ended up open.
        /// </summary>
        public void OnPeopleManagementButtonClicked()
        {
            this.OpenPeopleManagement();
            if (this.IsOpened())
            {
                this.PeopleCapacityUI.DisplayUI();
                this.PeopleAbilityStatisticsUI.DisplayUI();
            }
        }

        /// <summary>
        /// Reapplies the sort stored in SortingRecord. Default applies only the newness pass to the
        /// current order, without resetting the assigned-state order first.
        /// </summary>
        private void SortingByCurrentState()
        {            
            switch (currentSortButton)
            {
                case SortElement.Ability:
                    this.DoAbilitySorting();
                    break;
                case SortElement.Assigned:
                    this.DoAssignmentSorting();
                    break;
                case SortElement.Level:
                    this.DoLevelSorting();
                    break;
                case SortElement.Grade:
                    this.DoGradeSorting();
                    break;
                case SortElement.Default:
                    this.DoNewSortingOnly();
                    break;
            }
        }

        /// <summary>
        /// Maps a category to its localization key. Any value not listed, including the enum's zero
        /// value, falls back to the storage key.
        /// </summary>
        private string GetPeopleAbilityText(PeopleAbilityCategory abilityCategory)
        {
            string abilityText = PeopleManagementManager.AbilityStoreText;
            switch (abilityCategory)
            {
                case PeopleAbilityCategory.Storage:
                    abilityText = PeopleManagementManager.AbilityStoreText;
                    break;
                case PeopleAbilityCategory.Defence:
                    abilityText = PeopleManagementManager.AbilityDefenceText;
                    break;
                case PeopleAbilityCategory.Attack:
                    abilityText = PeopleManagementManager.AbilityAttackText;
                    break;
                case PeopleAbilityCategory.Research:
                    abilityText = PeopleManagementManager.AbilityResearchText;
                    break;
                case PeopleAbilityCategory.Production:
                    abilityText = PeopleManagementManager.AbilityProductionText;
                    break;
                case PeopleAbilityCategory.Quarantine:
                    abilityText = PeopleManagementManager.AbilityQuaratineText;
                    break;
                case PeopleAbilityCategory.Workshop:
                    abilityText = PeopleManagementManager.AbilityWorkshopText;
                    break;
            }
            return abilityText;
        }

        /// <summary>
        /// Refreshes both sort button labels from the stored category and assigned-state choice.
        /// </summary>
        private void UpdateMenuText()
        {
            this.SortByAbilityText.text = localizationManager.GetString(this.GetPeopleAbilityText(this.currentAbilityCategory));

            this.SortByAssignedText.text = localizationManager.GetString(this.assignedSort ? AssignedText : UnassignedText);
        }

        /// <summary>
        /// Plans the auto-assignment. Structures are taken from highest to lowest priority, and
        /// each slot is filled with the best remaining survivor of that structure's category. If
        /// anyone would actually move, the player is asked to confirm first. The flag and the input
        /// blocker stop a second run while one is still pending. Every exit path must clear both of
        /// them.
        /// </summary>
        public void OnAutoAssign()
        {
            // Guards against a second run. The flag stays set while the confirmation popup is
            // open, so a second press returns here.
            if (IsAutoAssigining)
                return;

            IsAutoAssigining = true;
            AutoAssignInputBlocker.SetActive(IsAutoAssigining);

            // Clears the previous plan, so OnAutoAssignOk can tell when data from this run is
            // missing.
            answerStatus = null;
            survivorAssignmentCache = null;

            // The id cache is rebuilt before it is read, so the plan reflects assignments made
            // since the last refresh.
            userData.UpdateAssignmentsByIdCache();
            Dictionary<string, AssignmentUserData> structureAssignmentCache = userData.GetAssignmentsById();

            // Besides returning the queue, this fills the survivorAssignmentCache field through
            // the out parameter. AutoAssignCoroutine needs that map later.
            PriorityQueue<AutoAssignOrderData> structurePriorityQueue = this.GetStructurePriorityQueue(structureAssignmentCache, out survivorAssignmentCache);

            // Only the length of this array, five, is used. The queues are indexed by category
            // value minus one, not by position in abilityOrder.
            PeopleAbilityCategory[] abilityOrder = { PeopleAbilityCategory.Attack, PeopleAbilityCategory.Defence, PeopleAbilityCategory.Production, PeopleAbilityCategory.Research, PeopleAbilityCategory.Storage };
            var refugeesPriorityQueue = new PriorityQueue<RefugeeData>[abilityOrder.Length];

            for (int i = 0; i < refugeesPriorityQueue.Length; ++i)
            {
                refugeesPriorityQueue[i] = new PriorityQueue<RefugeeData>();
            }

            var refugees = userData.Refugees;
            for (int i = 0; i < refugees.Count; ++i)
            {
                // Static data for each survivor. Ties in priority are broken by RefugeeName in
                // ascending order. Example: two survivors at priority 24 named Ann and Bob are
                // dequeued Ann first.
                var refugeeData = userRefugeeManager.GetRefugeeData(refugees[i], false);
                if (refugeeData.AbilityCategory == PeopleAbilityCategory.Workshop ||
                    refugeeData.AbilityCategory == PeopleAbilityCategory.Quarantine)
                    continue; // skip to sort workshop and quarantine station.
                // Workshop and Quarantine refugees were skipped above, so only the five remaining
                // categories index this array. Category value minus one is the slot, which means
                // Attack through Storage must be numbered 1 to 5 and the enum's zero value must
                // mean no category.
                refugeesPriorityQueue[((int)refugeeData.AbilityCategory) - 1].Enqueue(refugeeData, this.GetRefugeePriority(refugeeData), (RefugeeData a, RefugeeData b) => { return a.RefugeeName.CompareTo(b.RefugeeName); });
            }

            // The count is captured before the loop because Dequeue lowers total_size as it runs.
            int size = structurePriorityQueue.total_size;

            // A structure gets an entry only if at least one survivor was dequeued for it.
            // Structures without an entry are skipped by the coroutine, so their current occupants
            // stay where they are.
            Dictionary<AssignmentUserData, List<string>> refugeesOrederByAssignment = new Dictionary<AssignmentUserData, List<string>>();
            for (int i = 0; i < size; ++i)
            {
                AutoAssignOrderData structure = structurePriorityQueue.Dequeue();
                // Structures come out highest priority first, so they drain the survivor queues
                // before lower ones. Each slot takes the best remaining survivor of the
                // structure's category. Example: a 3-slot structure with only two queued survivors
                // of its category gets two names, because the third Dequeue returns null and that
                // slot is left unplanned.
                for (int slot = 0; slot < structure.totalSlot; ++slot)
                {
                    // Any structure whose category is not one of the five queued ones would index
                    // out of range here. The Workshop and Quarantine filters in
                    // GetStructurePriorityQueue are what keep this in bounds.
                    var refugee = refugeesPriorityQueue[(int)structure.category - 1].Dequeue();
                    if (refugee != null)
                    {
                        List<string> refugeeInfo;
                        // The key is the structure's AssignmentUserData object itself. The
                        // coroutine's lookups only match if it iterates the same instances.
                        if (!refugeesOrederByAssignment.ContainsKey(structure.origin))
                        {
                            refugeeInfo = new List<string>();
                            refugeeInfo.Add(refugee.DataName);
                            refugeesOrederByAssignment.Add(structure.origin, refugeeInfo);
                        }
                        else
                        {
                            refugeesOrederByAssignment.TryGetValue(structure.origin, out refugeeInfo);
                            refugeeInfo.Add(refugee.DataName);
                        }
                    }
                }
            }

            // Stored in the field so OnAutoAssignOk and AutoAssignCoroutine read the same plan.
            answerStatus = refugeesOrederByAssignment;

            // Only survivors who are not already in their planned structure count as moving. A
            // plan that reproduces the current layout leads to the "best position" notice, not the
            // confirmation popup.
            var structureifterator = structureAssignmentCache.Values.GetEnumerator();
            List<string> moveingSurvivors = new List<string>();
            string moveSample = null;

            while (structureifterator.MoveNext())
            {
                List<string> autoAssignedSurvivors;
                var assignment = structureifterator.Current;
                if (answerStatus.TryGetValue(assignment, out autoAssignedSurvivors))
                {
                    for (int i = 0; i < autoAssignedSurvivors.Count; ++i)
                    {
                        if (!assignment.AssignedPeople.Contains(autoAssignedSurvivors[i]))
                        {
                            if(moveSample == null)
                            {
                                moveSample = autoAssignedSurvivors[i];
                            }
                            moveingSurvivors.Add(autoAssignedSurvivors[i]);
                        }
                    }
                }
            }

            // A nonzero count asks for confirmation, and the popup text shows that count. Example:
            // if two survivors are not yet in their planned structures, the format receives 2.
            if (moveingSurvivors.Count != 0)
            {
                var message = string.Format(localizationManager.GetString(HowManySurvivorsWillMove), moveingSurvivors.Count);
                var title = localizationManager.GetString(HowManySurvivorsWillMoveTitle);

                // The first callback sends the plan and applies it. The flag and blocker stay on
                // until that work finishes.
                GlobalManager.Instance.CreateAlertPopup().InitializeCancel(
                    () =>
                    {
                        this.OnAutoAssignOk();
                    }
                    , () =>
                    {
                        // On cancel the plan is left unused. The flag and blocker are cleared so
                        // the button works again.
                        IsAutoAssigining = false;
                        AutoAssignInputBlocker.SetActive(IsAutoAssigining);
                    }
                    , message
                    , null
                    , title
                    );
            }
            else
            {
                // Nothing is sent to the server on this path. The plan is left in answerStatus,
                // and the run ends at once.
                IsAutoAssigining = false;
                AutoAssignInputBlocker.SetActive(IsAutoAssigining);

                gameNotificationManager.ShowMessage(localizationManager.GetString(AllSurvivorsInBestPosition), GameNotificationManager.InGameMessageType.Notice, 1);
            }
        }

        /// <summary>
        /// The server is sent the plan before the local state changes. World input stays blocked
        /// and the loading indicator stays up until the coroutine undoes both.
        /// </summary>
        private void OnAutoAssignOk()
        {
            // The indicator stays visible until AutoAssignCoroutine hides it after the last
            // structure.
            this.globalManager.GetLoadingIndicator().Show();

            // This only logs. It does not return.
            if (answerStatus == null || survivorAssignmentCache == null)
            {
                logger.LogError("Invalid Auto Assign Data");
            }

            assignmentManager.SendAutoAssignResultToServer(answerStatus);
            // BlockWorldInput is a counter, not a flag. This increment is balanced by the
            // decrement at the end of AutoAssignCoroutine.
            this.homeSiteManager.InputManager.BlockWorldInput += 1;
            TrackingEventListener.Instance.PushForAutoAssignUsed(userData);
            GoogleAnalyticsManager.Instance.PushForAutoAssignUsed(userData);

            // The coroutine runs on this component and starts right after the server call and the
            // tracking calls return.
            StartCoroutine(this.AutoAssignCoroutine());
        }

        /// <summary>
        /// Applies the plan locally, one structure per frame. Each structure goes through three
        /// steps: pull its incoming survivors out of their old structures, unassign the ones not in
        /// its plan, then assign the incoming ones. Unassigning first makes room in the slots
        /// before the new assignments are made.
        /// </summary>
        private IEnumerator AutoAssignCoroutine()
        {
            // This takes the same dictionary instance whose values keyed answerStatus, so the
            // lookups below find each planned structure.
            var assignmentCache = userData.GetAssignmentsById();

            // Waits one frame before touching any structure, so the loading indicator shown in
            // OnAutoAssignOk gets a frame.
            yield return null;

            var assignmentIterator = assignmentCache.Values.GetEnumerator();
            while (assignmentIterator.MoveNext())
            {
                // Handles one structure per frame. Structures that are not in the plan still take
                // a frame.
                yield return null;

                AssignmentUserData assignment = assignmentIterator.Current;
                List<string> autoAssignedSurvivors;
                if (answerStatus.TryGetValue(assignment, out autoAssignedSurvivors) == true)
                {
                    // Copies are taken so that the loops below walk fixed lists while the
                    // assignment calls run. Example: current occupants [A, B] and plan [B, C]
                    // leave newSurvivors [C] and unassignSurvivors [A], so C is pulled from its
                    // old structure, A is removed, and C is assigned here.
                    List<string> unassignSurvivors = new List<string>(assignment.AssignedPeople);
                    List<string> newSurvivors = new List<string>(autoAssignedSurvivors);
                    // Survivors already in the structure are not moved. Survivors staying in the
                    // plan are not unassigned.
                    newSurvivors.RemoveAll((item) => { return assignment.AssignedPeople.Contains(item); });
                    unassignSurvivors.RemoveAll((item) => { return autoAssignedSurvivors.Contains(item); });

                    for (int i = 0; i < newSurvivors.Count; ++i)
                    {
                        AssignmentUserData theOtherAssignment = null;
                        // A survivor already pulled out earlier in this pass was removed from the
                        // cache. That keeps them from being unassigned twice.
                        survivorAssignmentCache.TryGetValue(newSurvivors[i], out theOtherAssignment);

                        // A null result means the survivor has no recorded structure in the map.
                        // That covers survivors who were unassigned, who sit in a skipped
                        // structure, or who were already pulled out, so there is nothing to
                        // unassign them from.
                        if(theOtherAssignment != null)
                        {
                            assignmentManager.UnassignPersonInAutoAssign(userData, newSurvivors[i], theOtherAssignment);
                            survivorAssignmentCache.Remove(newSurvivors[i]);
                        }
                    }

                    // These survivors leave this structure and are removed from the map. A later
                    // structure that plans them then finds them unassigned and does not try to
                    // pull them from here.
                    for (int i = 0; i < unassignSurvivors.Count; ++i)
                    {
                        assignmentManager.UnassignPersonInAutoAssign(userData, unassignSurvivors[i], assignment);
                        survivorAssignmentCache.Remove(unassignSurvivors[i]);
                    }

                    // Assigning comes after both removal loops, so the structure's slots and each
                    // survivor's old place are already free.
                    for (int i = 0; i < newSurvivors.Count; ++i)
                    {
                        assignmentManager.AssignPersonInAutoAssign(userData, newSurvivors[i], assignment);
                    }
                }
            }

            // Shown once, after every structure in the cache has been visited.
            gameNotificationManager.ShowMessage(localizationManager.GetString(AllSurvivorsHaveMoved), GameNotificationManager.InGameMessageType.Notice, 1);



            // This must balance the += 1 in OnAutoAssignOk, or world input stays blocked.
            this.homeSiteManager.InputManager.BlockWorldInput -= 1;
            this.globalManager.GetLoadingIndicator().Hide();

            // Rebuilds the visible entries and refreshes the open building popup, the ability
            // statistics and the capacity figures, so they reflect the new layout.
            this.RefreshPeopleList();
            if (this.buildingInfoPopup.PopupUIObject.gameObject.activeSelf)
                this.buildingInfoPopup.RefreshUI();

            this.PeopleAbilityStatisticsUI.RefreshAll(false);
            this.PeopleCapacityUI.UpdateCapacityInformation();

            // The OnAutoAssign listeners fire one frame after the UI refresh.
            yield return null;
            // Listeners get the user data with the other arguments set to null.
            if (assignmentManager.OnAutoAssign != null)
            {
                assignmentManager.OnAutoAssign(userData, null, null, null);
            }

            // Cleared last, so the auto-assign button stays blocked until the listeners have run.
            IsAutoAssigining = false;
            AutoAssignInputBlocker.SetActive(IsAutoAssigining);
        }

        /// <summary>
        /// Builds the structure queue. It also outputs a survivor-to-structure map covering only
        /// the structures that were not skipped. Dictionary.Add throws if one survivor is listed in
        /// two structures.
        /// </summary>
        private PriorityQueue<AutoAssignOrderData> GetStructurePriorityQueue(Dictionary<string, Obbenor.Game.Data.AssignmentUserData> assignmentCache, out Dictionary<string, Obbenor.Game.Data.AssignmentUserData> survivorPerspectiveCache)
        {
            //if assignment class contains workshop or quanrantine. pass
            Dictionary<string, Obbenor.Game.Data.AssignmentUserData> assignmnetsByRefugeeCache = new Dictionary<string, AssignmentUserData>();
            PriorityQueue<AutoAssignOrderData> assignmentPriorityQueue = new PriorityQueue<AutoAssignOrderData>();
            var assignmentIterator = assignmentCache.Values.GetEnumerator();
            while (assignmentIterator.MoveNext())
            {
                var item = assignmentIterator.Current;
                // Workshop and quarantine structures are never re-planned, which matches the
                // refugee filter in OnAutoAssign.
                if (item.Id.Contains("Workshop"))
                    continue;
                // Survivors in skipped structures are left out of the survivor map as well as the
                // queue.
                if(DataUtil.IsQuarantineStation(userData, item.Id))
                {
                    continue;
                }
                for (int i = 0; i < item.AssignedPeople.Count; ++i)
                {
                    // One entry per occupant. Example: a structure holding Ann and Bob adds
                    // Ann→structure and Bob→structure.
                    assignmnetsByRefugeeCache.Add(item.AssignedPeople[i], item);
                }
                // Structures without AssignmentData are left out of the queue. Their occupants are
                // still recorded in the survivor map above.
                var structureData = CreateAutoAssignDataFromAssignmentUserData(item);
                if (structureData == null) continue;
                // Example of the tie rule: X with hqLevel 3 and upgradeLevel 5 and Y with hqLevel
                // 2 and upgradeLevel 6 both have priority 8. X is dequeued first because its
                // hqLevel is higher. Equal hqLevel falls back to Id in ascending order.
                assignmentPriorityQueue.Enqueue(structureData, structureData.GetPriority(), (AutoAssignOrderData a, AutoAssignOrderData b) => {
                    if(a.hqLevel != b.hqLevel)
                    {
                        return b.hqLevel.CompareTo(a.hqLevel);
                    }
                    return a.Id.CompareTo(b.Id);
                });
            }
            // The map is handed out even if the queue is empty.
            survivorPerspectiveCache = assignmnetsByRefugeeCache;
            return assignmentPriorityQueue;
        }

        /// <summary>
        /// Returns null when the structure's entity has no AssignmentData component. Level and
        /// unlock HQ level are read from the entity through DataUtil. Example: SlotCount 3 plus
        /// PaidSlotsCount 1 gives totalSlot 4, so four survivors are dequeued for it.
        /// </summary>
        private AutoAssignOrderData CreateAutoAssignDataFromAssignmentUserData(AssignmentUserData item)
        {
            var assignmentData = staticData.GetFirstDataComponent<AssignmentData>(item.AssignmentEntity, false);
            if (assignmentData == null) return null;

            int level = DataUtil.GetLevel(item.AssignmentEntity);
            int HQLevel = DataUtil.GetUnlockHQLevel(item.AssignmentEntity);
            return new AutoAssignOrderData() { Id = item.Id, 
                hqLevel = HQLevel, 
                upgradeLevel = level, 
                category = assignmentData.AssignmentCategory, 
                totalSlot = assignmentData.SlotCount + item.PaidSlotsCount,
                origin = item
            };
        }

        /// <summary>
        /// Grade dominates level only while Level stays below 10. Example: grade 1, level 4 gives
        /// (1+1)*10+4 = 24. Grade 0, level 15 gives 25, which outranks it.
        /// </summary>
        private int GetRefugeePriority(RefugeeData data)
        {
            return ((int)data.Grade + 1) * 10 + data.Level;
        }

        /// <summary>
        /// Toggles the screen. If it is open, this closes it. Otherwise it notifies the UI manager,
        /// subscribes OnOtherUIOpened, which OnCloseButtonClick removes again, turns on both modes
        /// and builds the list with no filter.
        /// </summary>
        public void OpenPeopleManagement()
        {
            if (this.IsOpened())
            {
                this.OnCloseButtonClick();
            }
            else
            {
                homeSiteUiManager.OnOpenUI();
                this.homeSiteUiManager.OnEnterUICallback += this.OnOtherUIOpened;
                if (!PeopleManagementCanvas.activeSelf)
                {
                    PeopleManagementCanvas.SetActive(true);
                }

                // Both modes stay on until the screen closes. In detail mode, selecting or
                // deselecting a structure changes the list instead of closing it.
                this.SelectStructureMode = true;
                this.DetailManagementMode = true;

                this.PeopleManagementPreviewDragHandler.ConnectWithPeopleManagementUI();

                this.DisplayPeopleManagementManager();

                homeSiteManager.SetHighlight(null, false, true, true);
                // The same content-view and click events go to both the tracking listener and
                // Google Analytics.
                TrackingEventListener.Instance.PushForContentview(new string[1] { "PeopleManagerment" });
                TrackingEventListener.Instance.PushForUIClick(userData, new object[2] { "Home Scene", "People Management Button" });
                GoogleAnalyticsManager.Instance.PushForContentview(new string[1] { "PeopleManagerment" });
                GoogleAnalyticsManager.Instance.PushForUIClick(userData, new object[2] { "Home Scene", "People Management Button" });
            }
        }

        /// <summary>
        /// Rebuilds the whole list. It reloads the new-survivor names, moves every entry into the
        /// pool, shows one entry per roster survivor that passes peopleCondition, updates badges
        /// and empty states, resizes the content, sorts, and hands the entries to the drag handler.
        /// A null peopleCondition shows every survivor.
        /// </summary>
        public void DisplayPeopleManagementManager(Func<string, bool> peopleCondition = null, bool enableAutoAssignButton = true)
        {
            string newSurvivorsString = PlayerPrefs.HasKey(NewSurvivorsPlayerPrefsKey) ? PlayerPrefs.GetString(NewSurvivorsPlayerPrefsKey) : string.Empty;
            // Unlike Start, this list is not filtered against the roster. Names that are no longer
            // present stay in it and are written back below.
            NewSurvivors = new List<string>(newSurvivorsString.Split(NewSurvivorsPlayerPrefsSeparator));
            List<string> NewSurvivorsViewed = new List<string>();

            if (!PeopleManagementCanvas.activeSelf)
            {
                PeopleManagementCanvas.SetActive(true);
            }
            if (!PeopleManagementUI.activeSelf)
            {
                PeopleManagementUI.SetActive(true);
            }

            // The auto-assign button changes only when its state differs from the requested one.
            if(AutoAssignButton.activeSelf != enableAutoAssignButton)
            {
                AutoAssignButton.SetActive(enableAutoAssignButton);
            }

            // Current entries are hidden before they are moved into the pool, and reused entries
            // are switched back on one by one.
            for (int i = 0; i < peopleList.Count; ++i)
            {
                peopleList[i].gameObject.SetActive(false);
            }

            // Entries are recycled. Visible entries go back to the front of the pool and get
            // reused before any prefab is instantiated.
            this.cachedPeopleList.InsertRange(0, peopleList);
            peopleList.Clear();

            List<string> refugeeList = new List<string>(userData.Refugees);
            int length = 0;
            int refugeeCount = refugeeList.Count;

            // The refugee list is walked in reverse, so the newest entries come first in
            // peopleList.
            for (int i = refugeeCount - 1; i >= 0; --i)
            {
                if (peopleCondition == null || peopleCondition(refugeeList[i]) == true)
                {
                    PeopleAssignmentEntry entry;

                    // Takes from the front of the pool. After the InsertRange above, the entries
                    // that were visible last are reused first.
                    if (cachedPeopleList.Count > 0)
                    {
                        entry = cachedPeopleList[0];
                        cachedPeopleList.RemoveAt(0);

                        entry.gameObject.SetActive(true);
                    }
                    else
                    {
                        // A new prefab instance is created only when the pool is empty. SetParent
                        // keeps the world transform, so local z is zeroed and scale is reset to
                        // one to fit the layout group.
                        GameObject newEntryObject = GameObject.Instantiate(this.PeopleEntryPrefab);

                        newEntryObject.transform.SetParent(this.PeopleListObject);
                        Vector3 localPosition = newEntryObject.transform.localPosition;
                        localPosition.z = 0;
                        newEntryObject.transform.localPosition = localPosition;
                        newEntryObject.transform.localScale = Vector3.one;

                        entry = newEntryObject.GetComponent<PeopleAssignmentEntry>();
                    }

                    // The assignment replaces any earlier handler. Extra handlers added through
                    // AddRefreshEventOfPeopleInfo are dropped from a reused entry.
                    Action refreshAction = this.RefreshPeopleList;
                    entry.OnUpdatedCallback = refreshAction;
                    entry.DisplayAssignmentEntry(userData, refugeeList[i], false, false, 0, true);
                    this.peopleList.Add(entry);

                    length++;
                    // A new survivor gets the badge and is recorded as viewed. The PlayerPrefs
                    // update below then clears them.
                    if (NewSurvivors.Contains(refugeeList[i]))
                    {
                        NewSurvivorsViewed.Add(refugeeList[i]);
                        entry.NewBadge.SetActive(true);
                    }
                    else
                    {
                        entry.NewBadge.SetActive(false);
                    }
                }
            }

            // Survivors shown on this screen stop counting as new. Survivors filtered out by
            // peopleCondition keep their badge for later.
            if (NewSurvivorsViewed.Count > 0)
            {
                List<string> NewSurvivorsRemained = new List<string>(NewSurvivors);
                NewSurvivorsRemained.RemoveAll((survivor) =>
                {
                    return NewSurvivorsViewed.Contains(survivor);
                });

                // Rejoins the remaining names with the separator. Example: remaining Ann and Cid
                // are stored as "Ann,Cid". The badge changes only when at least one new survivor
                // was shown.
                newSurvivorsString = string.Join(NewSurvivorsPlayerPrefsSeparator.ToString(), NewSurvivorsRemained.ToArray());
                PlayerPrefs.SetString(NewSurvivorsPlayerPrefsKey, newSurvivorsString);

                this.PeopleManagementBadge.SetBadge(NewSurvivorsRemained.Count);
            }

            // Every pooled entry is hidden. Entries taken for reuse were already removed from the
            // pool above.
            for (int i = 0; i < cachedPeopleList.Count; ++i)
            {
                cachedPeopleList[i].gameObject.SetActive(false);
            }

            this.SortMenuObject.SetActive(length != 0);

            bool supportEmptyPeopleState = false;

            // The "get new refugee" prompt replaces the empty-list text only when the selected or
            // active category is quarantine or workshop and every survivor of that category has
            // already been bought.
            supportEmptyPeopleState = this.homeSiteManager.SelectedStructure != null 
                && ((this.homeSiteManager.SelectedStructure.HasTag(StructureTag.QuarantineStation) && purchaseManager.AreAllPeoplePurchased(PeopleAbilityCategory.Quarantine))
                || (this.homeSiteManager.SelectedStructure.HasTag(StructureTag.AllowsConstruction) && purchaseManager.AreAllPeoplePurchased(PeopleAbilityCategory.Workshop)));

            supportEmptyPeopleState = supportEmptyPeopleState || (this.DetailManagementMode &&
                ((this.SelectedAbilityCategory == PeopleAbilityCategory.Quarantine && purchaseManager.AreAllPeoplePurchased(PeopleAbilityCategory.Quarantine))
                || (this.SelectedAbilityCategory == PeopleAbilityCategory.Workshop && purchaseManager.AreAllPeoplePurchased(PeopleAbilityCategory.Workshop))));

            // At most one empty-state element is shown. The refugee prompt takes priority, and
            // otherwise the text appears only when no entry passed the filter.
            if (supportEmptyPeopleState)
            {
                this.PeopleListStateGetNewRefugee.SetActive(true);
                this.PeopleListStateText.gameObject.SetActive(false);
            }
            else
            {
                this.PeopleListStateText.gameObject.SetActive(length == 0 ? true : false);
                this.PeopleListStateGetNewRefugee.SetActive(false);
            }

            // A set SortingCallback decides which entries are enabled. Without one,
            // CheckPeopleListCondition(null) enables every entry.
            if (this.SortingCallback != null)
            {
                SortingCallback();
            }
            else
            {
                CheckPeopleListCondition(null);
            }

            // The content width grows with the number of shown entries. Example: cell 100 plus
            // spacing 10, times 4 entries, is 440, plus the left and right padding.
            float contentSize = (this.CellLayoutGroup.cellSize.x + this.CellLayoutGroup.spacing.x) * length;
            // Padding is added once for the whole row, not per entry.
            var size = this.PeopleListObject.sizeDelta;
            size.x = contentSize + this.CellLayoutGroup.padding.left + this.CellLayoutGroup.padding.right;
            this.PeopleListObject.sizeDelta = size;
            // Resets the scroll to the far left after each rebuild.
            this.PeopleListScroll.horizontalNormalizedPosition = 0f;

            // Sorting comes after the condition check and the sizing, so it only reorders entries
            // that are already configured.
            this.SortingByCurrentState();

            // The HUD buttons are hidden. The people-management button stays visible only in
            // detail mode.
            this.homeSiteUiManager.HUDButtonList.SetActive(false);
            this.homeSiteUiManager.PeopleManagementButton.SetActive(this.DetailManagementMode);

            this.homeSiteManager.EnterPeopleManagementMode();

            // The drag handler receives the peopleList reference as it stands after the sort
            // above.
            this.PeopleManagementDragHandler.InitializeDragEvent(this.peopleList);

            this.UpdateMenuText();
        }

        /// <summary>
        /// A null condition enables every entry. Otherwise an entry is disabled when the predicate
        /// returns false for it.
        /// </summary>
        public void CheckPeopleListCondition(Func<PeopleAssignmentEntry, bool> checkCondition)
        {
            int length = peopleList.Count;
            for (int i = 0; i < length; ++i)
            {
                if (checkCondition == null || checkCondition(peopleList[i]) == true)
                {
                    peopleList[i].DisablePeopleSlot(false);
                }
                else
                {
                    peopleList[i].DisablePeopleSlot(true);
                }
            }
        }

        /// <summary>
        /// Walks backward so RemoveAt does not skip the next entry. Entries whose survivor has left
        /// the roster go to the end of the pool, and the rest redraw.
        /// </summary>
        public void RefreshPeopleList()
        {
            int length = peopleList.Count;
            for (int i = length - 1; i >= 0; --i)
            {
                if (!userData.Refugees.Contains(peopleList[i].PeopleName))
                {
                    peopleList[i].gameObject.SetActive(false);
                    cachedPeopleList.Add(peopleList[i]);

                    peopleList.RemoveAt(i);
                }
                else
                {
                    peopleList[i].RefreshDisplay();
                }
            }
        }

        /// <summary>
        /// Removing before adding keeps one copy of the handler on each entry, even if this is
        /// called twice. Only entries in peopleList are affected, and pooled entries get nothing.
        /// </summary>
        public void AddRefreshEventOfPeopleInfo(Action callback)
        {
            int length = peopleList.Count;
            for (int i = length - 1; i >= 0; --i)
            {
                peopleList[i].OnUpdatedCallback -= callback;
                peopleList[i].OnUpdatedCallback += callback;
            }
        }

        /// <summary>
        /// Only visible entries are touched. Entries already in the pool keep any handler they had.
        /// </summary>
        public void RemoveRefreshEventOfPeopleInfo(Action callback)
        {
            int length = peopleList.Count;
            for (int i = length - 1; i >= 0; --i)
            {
                peopleList[i].OnUpdatedCallback -= callback;
            }
        }

        /// <summary>
        /// Selecting a structure leaves structure-select mode and hides the statistics. Outside
        /// detail mode, it also closes the open screen.
        /// </summary>
        private void OnSelectedStructure()
        {
            if (this.SelectStructureMode)
            {
                this.SelectStructureMode = false;
                this.PeopleAbilityStatisticsUI.HidePeopleStatistics();
            }

            if (!DetailManagementMode && PeopleManagementCanvas.activeSelf)
            {
                this.OnCloseButtonClick();
            }
        }

        /// <summary>
        /// In detail mode, deselecting returns to the full list, filtered by
        /// PeopleConditionInDetailMode. SortingCallback is cleared first so the default condition
        /// check runs. Outside detail mode, an open canvas is closed.
        /// </summary>
        private void OnDeselectedStructure()
        {
            if (DetailManagementMode)
            {
                this.SelectStructureMode = true;
                this.SortingCallback = null;
                this.DisplayPeopleManagementManager(this.PeopleConditionInDetailMode);
                this.PeopleAbilityStatisticsUI.RestorePeopleStatistics();
            }

            if (!DetailManagementMode && PeopleManagementCanvas.activeSelf)
            {
                this.OnCloseButtonClick();
            }
        }

        /// <summary>
        /// Toggles the expanded sort options. OnCloseButtonClick hides them again.
        /// </summary>
        public void OnExtendSortButtonClick()
        {
            ExtendSortButton.SetActive(!ExtendSortButton.activeSelf);
        }

        /// <summary>
        /// The screen stays open while a survivor is being dragged to a quarantine station. Any
        /// other drag state closes it when another UI opens.
        /// </summary>
        public void OnOtherUIOpened()
        {
            if (this.PeopleManagementDragHandler.CurrentDragType != PeopleManagementDragHandler.DragType.QuarantineStation)
            {
                this.OnCloseButtonClick();
            }
        }

        /// <summary>
        /// Does nothing if the screen is already closed. An active drag is ended first so the drag
        /// handler is not left mid-drag, then the modes, highlights, HUD buttons and panels are
        /// restored.
        /// </summary>
        public void OnCloseButtonClick()
        {
            if (this.IsOpened())
            {
                if (this.PeopleManagementDragHandler.IsDragging())
                {
                    this.PeopleManagementDragHandler.CallEndDrag();
                }

                this.homeSiteUiManager.OnEnterUICallback -= this.OnOtherUIOpened;

                // Only detail mode connected the preview drag handler, so only detail mode
                // disconnects it and deselects the structure.
                if (this.DetailManagementMode)
                {
                    this.DetailManagementMode = false;
                    this.SelectStructureMode = false;

                    this.PeopleManagementPreviewDragHandler.DisconnectWithPeopleManagementUI();
                    if (homeSiteManager.SelectedGameObject != null)
                    {
                        homeSiteManager.DeselectStructure(true);
                    }
                }

                homeSiteManager.LeavePeopleManagementMode();
                SelectStructureMode = false;

                homeSiteUiManager.HUDButtonList.SetActive(true);
                homeSiteUiManager.PeopleManagementButton.SetActive(true);

                ExtendSortButton.SetActive(false);
                PeopleManagementUI.SetActive(false);
                PeopleManagementCanvas.SetActive(false);

                homeSiteManager.SetHighlight(null, false, false, false);

                this.PeopleCapacityUI.CloseUI();
                this.PeopleAbilityStatisticsUI.CloseUI();

                if (CloseCallback != null)
                {
                    CloseCallback();
                }
            }
        }

        /// <summary>
        /// Pressing Ability again cycles through categories 1 to 5 and wraps back to 1. Workshop
        /// and quarantine are never reached.
        /// </summary>
        public void OnSortByAbility(bool toggled)
        {
            // Only the switch-on of the toggle acts. The matching off event from the previously
            // selected toggle is ignored.
            if (toggled == false)
            {
                return;
            }

            if (this.currentSortButton == SortElement.Ability)
            {
                int category = (int)this.currentAbilityCategory;
                ++category;
                if (category > 5)
                    category = 1;

                this.currentAbilityCategory = (PeopleAbilityCategory)category;
            }

            this.DoAbilitySorting();
        }

        /// <summary>
        /// Sorts with a visual reset, refreshes the label, and records Ability as the current sort.
        /// </summary>
        private void DoAbilitySorting()
        {
            this.SortByAbility(currentAbilityCategory, true);
            this.SortByAbilityText.text = localizationManager.GetString(this.GetPeopleAbilityText(this.currentAbilityCategory));
            this.currentSortButton = SortElement.Ability;
        }

        /// <summary>
        /// A repeated press flips between assigned-first and unassigned-first, and the choice is
        /// written to SortingRecord.
        /// </summary>
        public void OnSortByAssigned(bool toggled)
        {
            if (toggled == false)
            {
                return;
            }

            if (this.currentSortButton == SortElement.Assigned)
            {
                this.assignedSort = !this.assignedSort;
            }

            this.DoAssignmentSorting();
            this.currentSortButton = SortElement.Assigned;
        }

        /// <summary>
        /// Stored in SortingRecord, so the choice survives closing the screen. A
        /// PeopleSortingRecord made by its constructor starts with true.
        /// </summary>
        private bool assignedSort
        {
            get
            {
                return this.ingameInformation.SortingRecord.AssignedStateToSort;
            }
            set
            {
                this.ingameInformation.SortingRecord.AssignedStateToSort = value;
            }
        }

        /// <summary>
        /// Moves entries whose assigned state matches the stored choice to the front, then reorders
        /// the transforms.
        /// </summary>
        private void DoAssignmentSorting()
        {
            this.BasicSort(assignedSort, true);
            this.SortByAssignedText.text = localizationManager.GetString(assignedSort ? AssignedText : UnassignedText);
            this.RearrangePeopleEntryPosition();
        }

        /// <summary>
        /// A repeated press does nothing, because the level sort has no direction to flip.
        /// </summary>
        public void OnSortByLevel(bool toggled)
        {
            if (toggled == false)
            {
                return;
            }

            if (this.currentSortButton == SortElement.Level)
            {
                return;
            }

            this.DoLevelSorting();
            this.currentSortButton = SortElement.Level;
        }

        /// <summary>
        /// Entries are first grouped by assigned state, then ordered by level, then new survivors
        /// are moved ahead.
        /// </summary>
        private void DoLevelSorting()
        {
            this.BasicSort(assignedSort, true);

            // Each SelectionSort pass moves matching entries ahead. The last pass has the highest
            // rank, so new survivors come first and level breaks ties. This only holds if
            // UiUtil.SelectionSort keeps the earlier order.
            peopleList = UiUtil.SelectionSort<PeopleAssignmentEntry>(peopleList, CompareLevel);
            peopleList = UiUtil.SelectionSort<PeopleAssignmentEntry>(peopleList, CompareNewness);

            this.RearrangePeopleEntryPosition();
        }

        public void OnSortByGrade(bool toggled)
        {
            if (toggled == false)
            {
                return;
            }

            if (this.currentSortButton == SortElement.Grade)
            {
                return;
            }

            this.DoGradeSorting();
            this.currentSortButton = SortElement.Grade;
        }

        /// <summary>
        /// Only moves new survivors ahead of the current order. It does not group by assigned state
        /// first.
        /// </summary>
        private void DoNewSortingOnly()
        {
            peopleList = UiUtil.SelectionSort<PeopleAssignmentEntry>(peopleList, CompareNewness);
            this.RearrangePeopleEntryPosition();
        }

        /// <summary>
        /// Same passes as the level sort, with grade in place of level.
        /// </summary>
        private void DoGradeSorting()
        {
            this.BasicSort(assignedSort, true);

            peopleList = UiUtil.SelectionSort<PeopleAssignmentEntry>(peopleList, this.CompareGrade);
            peopleList = UiUtil.SelectionSort<PeopleAssignmentEntry>(peopleList, this.CompareNewness);

            this.RearrangePeopleEntryPosition();
        }

        /// <summary>
        /// Returns true when compareEntry should come before currentEntry. All the Compare* helpers
        /// use that same sense.
        /// </summary>
        private bool CompareNewness(PeopleAssignmentEntry currentEntry, PeopleAssignmentEntry compareEntry)
        {
            var currentEntryIsNew = NewSurvivors.Contains(currentEntry.PeopleName);
            var compareEntryIsNew = NewSurvivors.Contains(compareEntry.PeopleName);
            return compareEntryIsNew && (!currentEntryIsNew);
        }

        /// <summary>
        /// True only when compareEntry has the reference category and currentEntry does not. Two
        /// entries on the same side of that test keep their order.
        /// </summary>
        private bool ComparePeopleAbility(PeopleAssignmentEntry currentEntry, PeopleAssignmentEntry compareEntry, PeopleAbilityCategory referenceCategory)
        {
            Obbenor.Game.Data.RefugeeData data = currentEntry.RefugeeData;
            Obbenor.Game.Data.RefugeeData compareData = compareEntry.RefugeeData;

            if (data.AbilityCategory != referenceCategory && compareData.AbilityCategory == referenceCategory)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same rule as ComparePeopleAbility, applied to the assigned state. An entry whose
        /// IsAssigned matches referenceValue moves ahead of one that does not.
        /// </summary>
        private bool CompareAssigned(PeopleAssignmentEntry currentEntry, PeopleAssignmentEntry compareEntry, bool referenceValue)
        {
            if (currentEntry.IsAssigned() != referenceValue && compareEntry.IsAssigned() == referenceValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Puts higher levels first. Example: current level 3 and compare level 7 return true, so
        /// the level 7 entry moves ahead.
        /// </summary>
        private bool CompareLevel(PeopleAssignmentEntry currentEntry, PeopleAssignmentEntry compareEntry)
        {
            Obbenor.Game.Data.RefugeeData currentData = currentEntry.RefugeeData;
            Obbenor.Game.Data.RefugeeData compareData = compareEntry.RefugeeData;

            if (currentData.Level < compareData.Level)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Puts higher grades first by comparing the Grade values with less-than.
        /// </summary>
        private bool CompareGrade(PeopleAssignmentEntry currentEntry, PeopleAssignmentEntry compareEntry)
        {
            Obbenor.Game.Data.RefugeeData currentData = currentEntry.RefugeeData;
            Obbenor.Game.Data.RefugeeData compareData = compareEntry.RefugeeData;

            if (currentData.Grade < compareData.Grade)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Detaching and reattaching each entry puts it last among its siblings. The layout group
        /// then shows the entries in peopleList order.
        /// </summary>
        private void RearrangePeopleEntryPosition()
        {
            int length = this.peopleList.Count;
            for (int i = 0; i < length; ++i)
            {
                this.peopleList[i].rectTransform.SetParent(null);
                this.peopleList[i].rectTransform.SetParent(this.PeopleListObject);
                this.peopleList[i].rectTransform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// The visuals return to roster order, newest first, before the sorting passes run.
        /// </summary>
        private void ResetPeopleEntryPosition()
        {
            var refugees = userData.Refugees;
            int length = refugees.Count;
            for (int i = length - 1; i >= 0; --i)
            {
                // Each roster name is searched for in the visible entries. Roster survivors that
                // are filtered out have no entry and are skipped. Entries not matched keep their
                // earlier sibling position.
                var entry = peopleList.Find(item => refugees[i] == item.PeopleName);
                if (entry != null)
                {
                    entry.rectTransform.SetParent(null);
                    entry.rectTransform.SetParent(this.PeopleListObject);
                    entry.rectTransform.localScale = Vector3.one;
                }
            }
        }

        /// <summary>
        /// Reads only the UI object's own active flag, not the canvas. The screen counts as open
        /// whenever PeopleManagementUI is active.
        /// </summary>
        public bool IsOpened()
        {
            bool result = true;

            return (this.PeopleManagementUI.activeSelf == result);
        }

        /// <summary>
        /// Entries whose assigned state equals assignSortingValue move to the front. With the
        /// default false, unassigned survivors come first.
        /// </summary>
        private void BasicSort(bool assignSortingValue = false, bool resetPeopleListOrder = true)
        {
            if (resetPeopleListOrder)
            {
                this.ResetPeopleEntryPosition();
            }

            peopleList = UiUtil.SelectionSort<PeopleAssignmentEntry>(peopleList, (PeopleAssignmentEntry currentEntry, PeopleAssignmentEntry compareEntry) => { return this.CompareAssigned(currentEntry, compareEntry, assignSortingValue); });
        }

        /// <summary>
        /// The public variant skips the visual reset. It is reached from SortBySelectBuildingType
        /// with the category of a selected building.
        /// </summary>
        public void SortByAbility(PeopleAbilityCategory baseAbility)
        {
            this.SortByAbility(baseAbility, false);
        }

        private void SortByAbility(PeopleAbilityCategory baseAbility, bool resetPeopleListOrder)
        {
            this.BasicSort(false, resetPeopleListOrder);

            int category = 0;
            // Categories 0 to 4 are sorted here, and the base ability gets its own pass after
            // them. Storage, if numbered 5, is never sorted on unless it is the base ability.
            while (category < 5)
            {
                var abilityType = (PeopleAbilityCategory)category;
                if (abilityType != baseAbility)
                {
                    peopleList = UiUtil.SelectionSort<PeopleAssignmentEntry>(peopleList, (PeopleAssignmentEntry currentEntry, PeopleAssignmentEntry compareEntry) => { return this.ComparePeopleAbility(currentEntry, compareEntry, abilityType); });
                }
                category += 1;
            }

            peopleList = UiUtil.SelectionSort<PeopleAssignmentEntry>(peopleList, (PeopleAssignmentEntry currentEntry, PeopleAssignmentEntry compareEntry) => { return this.ComparePeopleAbility(currentEntry, compareEntry, baseAbility); });
            peopleList = UiUtil.SelectionSort<PeopleAssignmentEntry>(peopleList, CompareNewness);
            this.RearrangePeopleEntryPosition();
        }

        /// <summary>
        /// Orders by the given assigned state without touching SortingRecord, so the stored choice
        /// is unchanged.
        /// </summary>
        public void SortByAssigned(bool assigned)
        {
            this.BasicSort(assigned);
            this.RearrangePeopleEntryPosition();
        }

        /// <summary>
        /// Looks up the building's AssignmentData by name and sorts by its category. A name without
        /// AssignmentData leaves the list as it is.
        /// </summary>
        public void SortBySelectBuildingType(string buildingName)
        {
            var assignmentData = staticData.GetFirstDataComponent<AssignmentData>(buildingName, false);
            if (assignmentData != null)
            {
                this.SortByAbility(assignmentData.AssignmentCategory);
            }
        }

        public bool CanHighlightCategory(PeopleAbilityCategory category)
        {
            PeopleAbilityCategory categoryDragged = this.PeopleManagementPreviewDragHandler.GetCategoryOfRefugeeDragged();

            // When SelectedCategory or the dragged category is the enum default, that check lets
            // every category through.
            return (category == this.SelectedAbilityCategory
                || this.SelectedAbilityCategory == default(PeopleAbilityCategory)) 
                && (categoryDragged == default(PeopleAbilityCategory)
                || categoryDragged == category);
        }

        /// <summary>
        /// Passes the request to the home-site UI manager.
        /// </summary>
        public void OnGetNewRefugeeButtonClicked()
        {
            this.homeSiteUiManager.OnOpenGoThroughWorkerOnTap();
        }

        /// <summary>
        /// Removes the assignment and banish handlers added in Start.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.assignmentManager.OnAssignment -= this.PlayAssign;
            this.userRefugeeManager.OnBanish -= this.PlayBanish;
        }

        private void CachingPeopleList(int index)
        {
            this.peopleList[index].gameObject.SetActive(false);
            this.cachedPeopleList.Add(this.peopleList[index]);
            this.peopleList.RemoveAt(index);

        }

        /// <summary>
        /// The sort state kept in IngameInformation. A new record starts with the Default sort,
        /// assigned-first ordering and Storage as the ability category.
        /// </summary>
        public class PeopleSortingRecord
        {
            public PeopleManagementManager.SortElement SortElement;
            public bool AssignedStateToSort;
            public PeopleAbilityCategory AbilityToSort;
            public PeopleSortingRecord()
            {
                this.SortElement = PeopleManagementManager.SortElement.Default;
                this.AssignedStateToSort = true;
                this.AbilityToSort = PeopleAbilityCategory.Storage;
            }
        }

        /// <summary>
        /// The ability used by the Ability sort. OnSortByAbility steps it from one category to the
        /// next.
        /// </summary>
        private PeopleAbilityCategory currentAbilityCategory
        {
            get
            {
                return this.ingameInformation.SortingRecord.AbilityToSort;
            }
            set
            {
                this.ingameInformation.SortingRecord.AbilityToSort = value;
            }
        }

        /// <summary>
        /// The sort mode that SortingByCurrentState reapplies after each list rebuild.
        /// </summary>
        private SortElement currentSortButton
        {
            get
            {
                return this.ingameInformation.SortingRecord.SortElement;
            }
            set
            {
                this.ingameInformation.SortingRecord.SortElement = value;
            }
        }

        /// <summary>
        /// Set when the screen opens and when a structure is deselected in detail mode. Cleared
        /// when a structure is selected and when the screen closes.
        /// </summary>
        public bool SelectStructureMode
        {
            get;
            private set;
        }

        /// <summary>
        /// Set to true only by OpenPeopleManagement and cleared in OnCloseButtonClick. When it is
        /// false, selecting or deselecting a structure closes the open canvas.
        /// </summary>
        public bool DetailManagementMode
        {
            get;
            private set;
        }

        /// <summary>
        /// Read live from PeopleCapacityUI. The enum's zero value lets every category pass in
        /// CanHighlightCategory.
        /// </summary>
        public Obbenor.Game.Data.PeopleAbilityCategory SelectedAbilityCategory
        {
            get
            {
                return this.PeopleCapacityUI.SelectedCategory;
            }
        }


        /// <summary>
        /// PlayerPrefs key and separator for the new-survivor list. Survivor names must not contain
        /// a comma.
        /// </summary>
        public const string NewSurvivorsPlayerPrefsKey = "NewSurvivorsPlayerPref";
        public const char NewSurvivorsPlayerPrefsSeparator = ',';
    }

}
