/*
 * Tracks which refugees work in which assignment buildings and keeps their accommodation occupancy
 * balanced as people move. Assigning first refills the person's accommodation from the fullest
 * other one, then takes the person out of it and adds them to the assignment's AssignedPeople.
 * Unassigning removes them and houses them in the accommodation picked for the next occupant. Both
 * directions call a before-hook and an after-hook that adjust resource generation and research
 * timers, and both rebalance occupants across accommodations. Player-driven entry points send
 * server commands, while the auto-assign variants change only local state and leave reporting to
 * SendAutoAssignResultToServer.
 */
using Obbenor.Game;
using Obbenor.Game.Data;
using Obbenor.Game.Network;
using System.Collections.Generic;
using System;
using Obbenor.Game.Util;
using Obbenor.Game.IOC;

namespace Obbenor.Game.Core
{
    public class AssignmentManager : Game.IOC.ISingleton
    {
        public Action<UserDataModel> OnStorageCapacityBonusChange;
        /// <summary>
        /// Raised with the user data, the newly assigned person (null when only unassigning), the
        /// person removed (the swap name, or null) and the assignment.
        /// </summary>
        public System.Action<UserDataModel, string, string, AssignmentUserData> OnAssignment;
        public Action<UserDataModel, string, string, AssignmentUserData> OnAutoAssign;

        /// <summary>
        /// Every service property below resolves through this context on each access instead of
        /// caching an instance.
        /// </summary>
        private static Context context { get { return MainContext.Instance; } }
        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }
        private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(); } }
        private UserRefugeeManager userRefugeeManager { get { return context.GetInstance<UserRefugeeManager>(); } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        private LockManager lockManager { get { return context.GetInstance<LockManager>(); } }
        private TimerManager timerManager { get { return context.GetInstance<TimerManager>(); } }
        private AssignmentBonusManager assignmentBonusManager { get { return context.GetInstance<AssignmentBonusManager>(); } }
        private ITrackingReporter tracker { get { return context.GetInstance<ITrackingReporter>(); } }
        private ITimeSource timeSource { get { return context.GetInstance<ITimeSource>(); } }

        /// <summary>
        /// Appends the person with no swap and suppresses OnAssignment. It sends no command; the
        /// server learns of auto-assign changes only through SendAutoAssignResultToServer.
        /// </summary>
        public void AssignPersonInAutoAssign(UserDataModel userData, string personName, AssignmentUserData assignment)
        {
            string unassignPersonName = null;
            int insertIndex = -1;
            AssignPerson(userData, personName, assignment, unassignPersonName, insertIndex, false);
        }

        /// <summary>
        /// Re-keys the result by assignment Id for the command. Dictionary.Add throws if two
        /// assignment objects share an Id.
        /// </summary>
        public void SendAutoAssignResultToServer(Dictionary<AssignmentUserData, List<string>> answer)
        {
            Dictionary<string, List<string>> temp = new Dictionary<string, List<string>>();
            foreach (var an in answer.Keys)
            {
                temp.Add(an.Id, answer[an]);
            }

            AutoAssignCommand command = new AutoAssignCommand(temp);
            command.Send();
        }

        /// <summary>
        /// AssignPerson returns silently when validation fails, so the Contains check below doubles
        /// as the success test. The command and both tracking pushes happen only after a successful
        /// local change.
        /// </summary>
        public void AssignPersonToAssignment(UserDataModel userData, string personName, AssignmentUserData assignment, string unassignPersonName = null, int insertIndex = -1)
        {
            AssignPerson(userData, personName, assignment, unassignPersonName, insertIndex, true);
            if (!assignment.AssignedPeople.Contains(personName))
            {
                return;
            }

            AssignPersonCommand command = new AssignPersonCommand(personName, assignment.Id);
            command.Send();

            TrackingEventListener.Instance.PushForPeopleManagementStatus(userData, "Assigned", userRefugeeManager.GetRefugeeData(personName, false));
            GoogleAnalyticsManager.Instance.PushForPeopleManagementStatus(userData, "Assigned", userRefugeeManager.GetRefugeeData(personName, false));
        }

        /// <summary>
        /// Validates, optionally removes a swap person, takes the person out of their
        /// accommodation, inserts them into the assignment, then runs the after-hook and raises
        /// OnAssignment when callback is true.
        /// </summary>
        private void AssignPerson(UserDataModel userData, string personName, AssignmentUserData assignment, string unassignPersonName = null, int insertIndex = -1, bool callback = true)
        {
            // canUnassignPerson is true when no swap name was given. In that case a full
            // assignment is rejected. Example: 3 base slots plus 1 paid slot with 4 people
            // assigned gives 0 free slots, so the call fails.
            int unassignedSlots = GetUnassignedSlots(assignment);
            bool canUnassignPerson = string.IsNullOrEmpty(unassignPersonName);
            if (canUnassignPerson && unassignedSlots <= 0)
            {
                logger.LogError("No slots available to assign people on assignment " + assignment.Id);
                return;
            }
            // Only refugees in the user's own Refugees list can be placed.
            if (!userData.Refugees.Contains(personName))
            {
                logger.LogError("Cannot assign unowned person " + personName);
                return;
            }
            // With a swap name, a full assignment is accepted only if the swap person is actually
            // in it, because removing them frees the slot. In the example above, swapping out an
            // assigned person lets the call proceed at 0 free slots.
            if (!canUnassignPerson)
            {
                if (!assignment.AssignedPeople.Contains(unassignPersonName))
                {
                    if (unassignedSlots <= 0)
                    {
                        logger.LogError("the person name for unassiggment is not assigned in the building + No slots available to assign people on assignment. Person Name : " + unassignPersonName + ",  Building Id :  " + assignment.Id);
                        return;
                    }
                }
            }

            if (!canUnassignPerson)
            {
                // This still sends UnassignPersonCommand and tracking and rebalances
                // accommodations; only OnAssignment is suppressed. If the swap name is not
                // assigned but a slot is free, this call logs and returns, and the assignment
                // continues.
                UnassignPersonFromAssignment(userData, unassignPersonName, assignment, false);
            }

            // Looked up before backfilling because FullestToEmptiestAccomodation needs the same
            // accommodation as its target.
            AccommodationData originalAccomodation =
                userRefugeeManager.GetAccommodationContainingRefugee(userData, personName);
            if (originalAccomodation == null)
            {
                logger.LogError("Refugee was not in accommodation: " + personName);
            }

            if (originalAccomodation != null)
            {
                // Backfill happens before the removal so the vacated room is refilled. Example:
                // original [P, Q] and fullest [R, S, T] become [P, Q, T] and [R, S]; removing P
                // then leaves [Q, T].
                FullestToEmptiestAccomodation(userData, personName);
                originalAccomodation.Occupants.Remove(personName);
                // The before-hook runs only for people who were housed, and it also rebalances
                // accommodations.
                OnAssignmentChanging(userData, personName, assignment);
            }

            // An index of -1 or past Count appends. An index equal to Count is passed to Insert,
            // which also appends.
            if (insertIndex < 0 || insertIndex > assignment.AssignedPeople.Count)
            {
                assignment.AssignedPeople.Add(personName);
            }
            else
            {
                assignment.AssignedPeople.Insert(insertIndex, personName);
            }

            // Passing true skips the research timer recalculation, which runs only on removal.
            OnAssignmentChanged(userData, personName, assignment, true);

            if (null != OnAssignment && callback)
            {
                OnAssignment.Invoke(userData, personName, unassignPersonName, assignment);
            }
        }

        /// <summary>
        /// Moves one occupant at a time from an above-average accommodation to a below-average one
        /// and recurses until no pair is found. Every path ends by returning false.
        /// </summary>
        public bool RemanageAccomodations(UserDataModel userData)
        {
            var accomodationCount = userData.Accommodations.Count;

            var totalOccupantCount = 0;
            for (var i = 0; i < userData.Accommodations.Count; i++)
            {
                var accommodation = userData.Accommodations[i];
                totalOccupantCount += accommodation.Occupants.Count;
            }

            // Integer division truncates. Example: 6 occupants over 3 accommodations gives 2, and
            // 7 occupants also gives 2.
            var averageOccupanciesCount = totalOccupantCount / accomodationCount;

            // An average below 1 means there are fewer occupants than accommodations, so nothing
            // is moved.
            if (averageOccupanciesCount < 1)
            {
                return false; //cant balance this to have at least 1 person in every accommodation
            }

            AccommodationData overloded = null;
            AccommodationData underloded = null;
            for (var i = 0; i < userData.Accommodations.Count; i++)
            {
                var accommodation = userData.Accommodations[i];
                // Capacity comes from the static ResourceStorageData of the building name resolved
                // from the structure Id.
                var nameForStorage = userDataManager.GetBuildingNameFromId(userData.Accommodations[i].StructureId, true, userData);
                var storage = staticData.GetFirstDataComponent<ResourceStorageData>(nameForStorage, true);
                // An over-average accommodation becomes a source only if its storage holds people.
                // A destination must be below both the average and its PeopleStorage capacity.
                if (accommodation.Occupants.Count > averageOccupanciesCount)
                {
                    if (storage.PeopleStorage > 0)
                    {
                        overloded = accommodation;
                    }
                }
                else if (accommodation.Occupants.Count < averageOccupanciesCount
                    && accommodation.Occupants.Count < storage.PeopleStorage)
                {
                    underloded = accommodation;
                }
                // The move happens as soon as one source and one destination have been seen, in
                // either order. Example: counts 5,1,0 with average 2 become 4,2,0, then 3,2,1,
                // then 2,2,2, where no pair remains.
                if (overloded != null && underloded != null)
                {
                    // Add runs before Remove so both lines refer to the same last element before
                    // the list shrinks.
                    underloded.Occupants.Add(overloded.Occupants[overloded.Occupants.Count - 1]);
                    overloded.Occupants.Remove(overloded.Occupants[overloded.Occupants.Count - 1]);
                    return RemanageAccomodations(userData);
                }
            }
            return false;
        }

        /// <summary>
        /// Moves the last occupant of the accommodation that GetFullestAccomodation returns, given
        /// the assignee's own accommodation, into the assignee's accommodation. Nothing moves when
        /// no accommodation is returned.
        /// </summary>
        private void FullestToEmptiestAccomodation(UserDataModel userData, string assignee)
        {
            AccommodationData originalAccomodation =
                userRefugeeManager.GetAccommodationContainingRefugee(userData, assignee);

            if (originalAccomodation == null)
            {
                logger.LogError("Cannot find the accomadation the refugee was occupying");
                return;
            }
            AccommodationData destAccomodation = userRefugeeManager.GetFullestAccomodation(userData, originalAccomodation);

            if (destAccomodation == null)
            {
                return;
            }

            originalAccomodation.Occupants.Add(
                destAccomodation.Occupants[destAccomodation.Occupants.Count - 1]);

            destAccomodation.Occupants.Remove(
                destAccomodation.Occupants[destAccomodation.Occupants.Count - 1]);
        }

        /// <summary>
        /// Once the person is confirmed as assigned, this tracks the change, unassigns locally,
        /// rebalances and sends UnassignPersonCommand. callback controls only OnAssignment, not the
        /// command.
        /// </summary>
        public void UnassignPersonFromAssignment(UserDataModel userData, string personName, AssignmentUserData assignment, bool callback = true)
        {
            if (!assignment.AssignedPeople.Contains(personName))
            {
                logger.LogError("Requested person is not assigned so cannot be unassigned " + personName);
                return;
            }

            tracker.PushForPeopleManagementStatus(userData, "Unassigned", userRefugeeManager.GetRefugeeData(personName, false));
            UnassignPerson(userData, personName, assignment, callback);
            // Rebalances after UnassignPerson has housed the person, so the returning occupant is
            // counted.
            RemanageAccomodations(userData);

            UnassignPersonCommand command = new UnassignPersonCommand(personName, assignment.Id);
            command.Send();
        }

        /// <summary>
        /// Same local steps as UnassignPersonFromAssignment, but never raises OnAssignment and
        /// sends no command.
        /// </summary>
        public void UnassignPersonInAutoAssign(UserDataModel userData, string personName, AssignmentUserData assignment)
        {
            if (!assignment.AssignedPeople.Contains(personName))
            {
                logger.LogError("Requested person is not assigned so cannot be unassigned " + personName);
                return;
            }
            tracker.PushForPeopleManagementStatus(userData, "Unassigned", userRefugeeManager.GetRefugeeData(personName, false));
            UnassignPerson(userData, personName, assignment, false);
            RemanageAccomodations(userData);
        }

        /// <summary>
        /// The before-hook runs while the person is still in AssignedPeople. The after-hook runs
        /// after removal with changedFromAssign false, so research timers are recalculated.
        /// </summary>
        private void UnassignPerson(UserDataModel userData, string personName, AssignmentUserData assignment, bool callback = true)
        {
            OnAssignmentChanging(userData, personName, assignment);
            assignment.AssignedPeople.Remove(personName);
            OnAssignmentChanged(userData, personName, assignment, false);

            AccommodationData dest = userRefugeeManager.GetAccommodationForNextOccupant(userData);

            // The person stays removed from the assignment but is left without an accommodation,
            // and OnAssignment is not raised.
            if (dest == null)
            {
                logger.LogError("Unassigned person has nowhere to go: " + personName);
                return;
            }

            dest.Occupants.Add(personName);

            if (null != OnAssignment && callback)
            {
                // The name goes in the unassigned argument and the assigned argument is null,
                // which is how listeners tell a removal from an assignment.
                OnAssignment.Invoke(userData, null, personName, assignment);
            }
        }

        /// <summary>
        /// Each pass removes AssignedPeople[0], because UnassignPerson removes the first
        /// occurrence, so the loop ends. OnAssignment fires for every person. There is no rebalance
        /// and no per-person command. One UnassignAllCommand is sent only for user actions.
        /// </summary>
        public void UnassignAllFromAssignment(UserDataModel userData, AssignmentUserData assignment, bool isUserAction)
        {
            while (assignment.AssignedPeople.Count > 0)
            {
                string unassignPerson = assignment.AssignedPeople[0];
                UnassignPerson(userData, unassignPerson, assignment, true);
                if (isUserAction)
                {
                    tracker.PushForPeopleManagementStatus(userData, "Unassigned", userRefugeeManager.GetRefugeeData(unassignPerson, false));
                }
            }
            if (isUserAction)
            {
                UnassignAllCommand command = new UnassignAllCommand(assignment.Id);
                command.Send();
            }
        }

        /// <summary>
        /// Sums list lengths, so a name present in two assignments counts twice.
        /// </summary>
        public int GetAssignedPoepleCount(UserDataModel userData)
        {
            int newCount = 0;

            for (int i = 0; i < userData.Assignments.Count; i++)
            {
                newCount += userData.Assignments[i].AssignedPeople.Count;
            }

            return newCount;
        }

        /// <summary>
        /// Uses the building's max-level variant. Returns base slots plus extra slots, for example
        /// SlotCount 3 with 2 ExtraSlots gives 5, or 0 when no AssignmentData exists.
        /// </summary>
        public int GetSlotInfoOfMaxLevelBuilding(string buildingName)
        {
            string buildingNameMax = lockManager.GetMaxLevelBuildingName(buildingName);
            AssignmentData slotData = staticData.GetFirstDataComponent<AssignmentData>(buildingNameMax, false);
            if (slotData == null)
            {
                return 0;
            }

            return slotData.SlotCount + slotData.ExtraSlots.Count;
        }

        /// <summary>
        /// Same lookup as the overload above, with the two parts returned separately; both are 0
        /// when no data exists.
        /// </summary>
        public void GetSlotInfoOfMaxLevelBuilding(string buildingName, out int maxSlotCount, out int extraSlotCount)
        {
            string buildingNameMax = lockManager.GetMaxLevelBuildingName(buildingName);
            AssignmentData slotData = staticData.GetFirstDataComponent<AssignmentData>(buildingNameMax, false);
            if (slotData == null)
            {
                maxSlotCount = 0;
                extraSlotCount = 0;
                return;
            }
            maxSlotCount = slotData.SlotCount;
            extraSlotCount = slotData.ExtraSlots.Count;
        }

        /// <summary>
        /// Base slots come only from static SlotCount; purchased slots are added separately by
        /// callers.
        /// </summary>
        public int GetBaseSlots(AssignmentUserData assignment)
        {
            return GetBaseSlots(assignment.AssignmentEntity);
        }

        public int GetBaseSlots(string entityName)
        {
            // A missing AssignmentData component is logged and counts as 0 base slots.
            AssignmentData data = staticData.GetFirstDataComponent<AssignmentData>(entityName, false);

            if (data == null)
            {
                logger.LogError(string.Format("Assignment with ID {0} found no AssignmentData component on entity", entityName));
                return 0;
            }

            return GetBaseSlots(data);
        }

        public int GetBaseSlots(AssignmentData assignmentData)
        {
            return assignmentData.SlotCount;
        }

        /// <summary>
        /// Free slots are base plus paid minus assigned. Example: 3 base and 1 paid with 2 assigned
        /// gives 2. The result goes below zero when assigned exceeds the total, and callers treat
        /// any value of 0 or less as full.
        /// </summary>
        public int GetUnassignedSlots(AssignmentUserData assignment)
        {
            int totalSlots = this.GetBaseSlots(assignment) + assignment.PaidSlotsCount;
            int unassignedSlots = totalSlots - assignment.AssignedPeople.Count;
            return unassignedSlots;
        }

        /// <summary>
        /// Returns 0 when no assignment has this structure Id.
        /// </summary>
        public int GetTotalSlotCount(UserDataModel userData, string structureId)
        {
            AssignmentUserData assignment = GetAssignmentForObjectId(userData, structureId);

            int totalSlotCount = 0;

            if (assignment != null)
            {
                totalSlotCount = GetBaseSlots(assignment) + assignment.PaidSlotsCount;
            }

            return totalSlotCount;
        }

        public int GetTotalSlotCount(UserDataModel userData)
        {
            int totalSlotCount = 0;

            for (var i = 0; i < userData.Assignments.Count; i++)
            {
                totalSlotCount += GetBaseSlots(userData.Assignments[i]) + userData.Assignments[i].PaidSlotsCount;
            }

            return totalSlotCount;
        }

        /// <summary>
        /// A null Id returns early because Dictionary.ContainsKey throws on a null key. After the
        /// dictionary lookup, a linear scan catches assignments that are not in the dictionary.
        /// </summary>
        public AssignmentUserData GetAssignmentForObjectId(UserDataModel userData, string structureId)
        {
            if (structureId == null)
            {
                return null;
            }
            var dic = userData.GetAssignmentsById();
            if (dic.ContainsKey(structureId))
                return dic[structureId];
            foreach (var d in userData.Assignments)
            {
                if (d.Id == structureId)
                {
                    return d;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first assignment in list order that contains the person, or null.
        /// </summary>
        public AssignmentUserData GetPersonsCurrentAssignment(UserDataModel userData, string personName)
        {
            for (int i = 0; i < userData.Assignments.Count; i++)
            {
                if (userData.Assignments[i].AssignedPeople.Contains(personName))
                {
                    return userData.Assignments[i];
                }
            }
            return null;
        }

        /// <summary>
        /// For an owned refugee, exactly one of isAssigned and isResting is true and quarantine
        /// stays false. Otherwise the arrivals are searched and the loop stops at the first match.
        /// An unknown Id leaves all three flags false.
        /// </summary>
        public void GetPersonStatus(UserDataModel userData, string id, out bool isInQuarantine, out bool isAssigned, out bool isResting)
        {
            isAssigned = false;
            isResting = false;
            isInQuarantine = false;

            if (userData.Refugees.Contains(id))
            {
                isAssigned = null != GetPersonsCurrentAssignment(userData, id);
                isResting = !isAssigned;
                return;
            }

            for (int i = 0; i < userData.RefugeeArrivals.Count && !isInQuarantine; i++)
            {
                isInQuarantine = isInQuarantine | userData.RefugeeArrivals[i].CurrentInhabitants.Contains(id);
            }
        }

        /// <summary>
        /// Resource generation is recalculated only when the person has a nonzero
        /// ResourceProductionPct ability and the building has ResourceGenerationData. Rebalancing
        /// runs on every call.
        /// </summary>
        private void OnAssignmentChanging(UserDataModel userData, string assignee, AssignmentUserData assignment)
        {
            RefugeeData person = userRefugeeManager.GetRefugeeData(assignee, false);
            if (userRefugeeManager.GetRefugeeAbilityValue(RefugeeAbilityType.ResourceProductionPct, person) != 0f)
            {
                var generationData = staticData.GetFirstDataComponent<ResourceGenerationData>(assignment.AssignmentEntity, false);
                if (generationData != null)
                {
                    currencyManager.HandleChangeInResourceGenerationRate(userData, assignment.Id);
                }
            }

            RemanageAccomodations(userData);
        }

        /// <summary>
        /// Cached stat changes are cleared on every change. Timer work happens only on removal and
        /// only for people with a nonzero ResearchTimeSec ability.
        /// </summary>
        private void OnAssignmentChanged(UserDataModel userData, string assignee, AssignmentUserData assignment, bool changedFromAssign)
        {
            assignment.CachedStatChanges.Clear();

            RefugeeData person = userRefugeeManager.GetRefugeeData(assignee, false);
            if (userRefugeeManager.GetRefugeeAbilityValue(RefugeeAbilityType.ResearchTimeSec, person) != 0f && !changedFromAssign)
            {
                TimerEvent active = null;
                StructureData structureData = staticData.GetFirstDataComponent<StructureData>(assignment.AssignmentEntity, false);
                // An Armory building uses the ability upgrade timer and a Zlab building uses the
                // zombie upgrade timer. Any other building leaves active null, so nothing changes.
                if (structureData != null && structureData.HasTag(StructureTag.Armory))
                {
                    active = timerManager.GetAbilityUpgradeTimer(userData);
                }
                else if (structureData != null && structureData.HasTag(StructureTag.Zlab))
                {
                    active = timerManager.GetZombieUpgradeTimer(userData);
                }

                if (active != null && active.AssignedRefugeeList.Contains(assignee))
                {
                    active.AssignedRefugeeList.Remove(assignee);
                    // Recomputes the bonus from the people who remain. Example: a 600 s base
                    // action time with a remaining bonus of 120 s sets expiration to start plus
                    // 480 s. If the bonus is 600 s or more, the timer expires now.
                    int newAssignmentTime = (int)assignmentBonusManager.GetTotalOfStatChange(userData, active.AssignedRefugeeList, assignment.Id, RefugeeAbilityType.ResearchTimeSec);
                    TimeSpan newUpgradeTime = new TimeSpan(0, 0, newAssignmentTime);

                    TimeSpan originalUpgradeTime = timerManager.GetUserActionTime(active.TargetOfEvent, typeof(UpgradableComponent));
                    originalUpgradeTime = originalUpgradeTime - newUpgradeTime;

                    if (originalUpgradeTime.TotalSeconds <= 0)
                    {
                        active.ExpirationTime = timeSource.GetTime();
                    }
                    else
                    {
                        active.ExpirationTime = active.StartTime + originalUpgradeTime;
                    }
                }
            }
        }

        /// <summary>
        /// An unknown refugee never matches. Otherwise the refugee's ability category must equal
        /// the building's assignment category.
        /// </summary>
        public bool CompareAbilityCategory(AssignmentData assignmentData, string refugeeName)
        {
            RefugeeData data = userRefugeeManager.GetRefugeeData(refugeeName, false);

            if (data == null)
            {
                return false;
            }

            return data.AbilityCategory == assignmentData.AssignmentCategory;
        }

        /// <summary>
        /// Only Quarantine and Workshop are non-assignable; every other category returns true.
        /// </summary>
        public bool IsAssignableCategory(PeopleAbilityCategory abilityCategory)
        {
            bool isAssignable = true;

            if (abilityCategory == PeopleAbilityCategory.Quarantine)
            {
                isAssignable = false;
            }

            if (abilityCategory == PeopleAbilityCategory.Workshop)
            {
                isAssignable = false;
            }

            return isAssignable;
        }

        /// <summary>
        /// Starts from a copy of Refugees so the user's list is untouched. List.Remove drops one
        /// occurrence per assigned name.
        /// </summary>
        public List<string> GetUnassignedPeopleList(UserDataModel userData)
        {
            List<string> list = new List<string>(userData.Refugees);
            for (var i = 0; i < userData.Assignments.Count; i++)
            {
                var assignment = userData.Assignments[i];
                for (var j = 0; j < assignment.AssignedPeople.Count; j++)
                {
                    if (list.Contains(assignment.AssignedPeople[j]))
                        list.Remove(assignment.AssignedPeople[j]);
                }
            }
            return list;
        }

        /// <summary>
        /// Aborts when the categories differ or the person is already in this structure. Otherwise
        /// the person is unassigned from their current building first, with a server command and
        /// rehousing, so AssignPerson finds them in an accommodation. Then they are assigned with
        /// toRefugeeName as the swap and InsertIndex as the position.
        /// </summary>
        public void AssignPeopleToStructure(UserDataModel userData, string structureId, string fromRefugeeName, string toRefugeeName, int InsertIndex)
        {
            AssignmentUserData aud = GetAssignmentForObjectId(userData, structureId);
            // aud is used without a null check, so structureId must name an existing assignment.
            AssignmentData data = staticData.GetFirstDataComponent<AssignmentData>(aud.AssignmentEntity, false);
            if (!CompareAbilityCategory(data, fromRefugeeName))
            {
                return;
            }

            AssignmentUserData assignedAssignmentUserData = GetPersonsCurrentAssignment(userData, fromRefugeeName);
            if (assignedAssignmentUserData != null && assignedAssignmentUserData.Id == structureId)
            {
                return;
            }

            if (assignedAssignmentUserData != null)
            {
                UnassignPersonFromAssignment(userData, fromRefugeeName, assignedAssignmentUserData, true);
            }
            AssignPersonToAssignment(userData, fromRefugeeName, aud, toRefugeeName, InsertIndex);
        }

        /// <summary>
        /// Increments the paid slots locally and sends the unlock command; no currency is checked
        /// or spent here.
        /// </summary>
        public void BuyNewSlot(AssignmentUserData assignmentUserData)
        {
            assignmentUserData.PaidSlotsCount += 1;
            UnlockSlotCommand unlockSlotCommand = new UnlockSlotCommand(assignmentUserData.Id);
            unlockSlotCommand.Send();
        }

        /// <summary>
        /// Places the refugee in the first building with a matching category and a free slot. The
        /// search does nothing, assigning nothing, if the refugee is already in any building.
        /// </summary>
        public void AssignToAnyBuilding(UserDataModel userData, string refugeeName)
        {
            RefugeeData refugeeData = userRefugeeManager.GetRefugeeData(refugeeName, false);
            AssignmentUserData assignmentUserData = null;
            if (GetPersonsCurrentAssignment(userData, refugeeName) != null)
            {
                return;
            }
            // Buildings are scanned in list order. The first one with a matching category and at
            // least one free slot wins, and buildings with a different category are skipped even
            // if they have room.
            for (int i = 0; i < userData.Assignments.Count; i++)
            {
                AssignmentUserData candidateAssignment = userData.Assignments[i];
                AssignmentData assignmentData = staticData.GetFirstDataComponent<AssignmentData>(candidateAssignment.AssignmentEntity, false);
                if (assignmentData.AssignmentCategory != refugeeData.AbilityCategory)
                {
                    continue;
                }
                if (GetUnassignedSlots(candidateAssignment) > 0)
                {
                    assignmentUserData = candidateAssignment;
                    break;
                }
            }
            if (assignmentUserData == null)
            {
                return;
            }

            // Goes through the player-driven path, so the command and tracking are sent on
            // success.
            AssignPersonToAssignment(userData, refugeeName, assignmentUserData);
        }
    }
}
