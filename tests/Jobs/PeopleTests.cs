/*
 * Tests of the people screens: each test starts a GameRun up to Home, drives the station, people
 * screen, person info, building info and store through managers fetched with GameRun.Get, and then
 * checks both the UI objects and the user data or assignments behind them. Most tests end with a
 * short run and an empty game.Faults, so an error raised a frame after the clicks still fails the
 * test. The helpers share one pattern: NewRefugee makes a person's string id and puts it at the
 * quarantine station, Accept moves such ids into the player's people, and Names and Listed read
 * back what the screens show, in their order.
 */
using System.Collections.Generic;
using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

namespace Obbenor.Tests.Jobs {
    // People through their screens: the quarantine station's slots, the people screen (HUD
    // button), a building's assignment slots and a person's info, auto-assign, a refugee pack
    // bought in the store (with diamonds, a game-currency purchase).
    public class PeopleTests {
        /// <summary>
        /// Structure ids on the site that StartUpToHome reaches; bodies, taps and assignment
        /// lookups all go by these exact strings, so they have to match the site's ids.
        /// </summary>
        const string StationId = "QuarantineStationLv1_7";
        const string FarmId = "FarmLv1_2";
        const string WarehouseId = "WarehouseLv1_3";
        const string WorkshopId = "WorkshopLv1_5";
        const string ScoutCampId = "ScoutCampLv1_6";

        /// <summary>
        /// Each property calls GameRun.Get on every access instead of keeping a reference, so no
        /// manager is carried over from another test or from before a restart within one test.
        /// </summary>
        static UserRefugeeManager Refugees { get { return GameRun.Get<UserRefugeeManager>(); } }
        static QuarantineStationManager Station { get { return GameRun.Get<QuarantineStationManager>(); } }
        static PeopleManagementManager PeopleScreen { get { return GameRun.Get<PeopleManagementManager>(); } }
        static PeopleInfoUIManager PeopleInfo { get { return GameRun.Get<PeopleInfoUIManager>(); } }
        static BuildingInfoPopupManager BuildingInfo { get { return GameRun.Get<BuildingInfoPopupManager>(); } }

        /// <summary>
        /// Calls the slot's click handler directly with a pointer event built on no event system,
        /// which is how these tests tap an entry without any raycast.
        /// </summary>
        static void TapSlot(PeopleAssignmentEntry slot) {
            slot.PointerClick(new PointerEventData(null));
        }

        /// <summary>
        /// Keeps only slots that are active and hold someone, in slot order; for example, a station
        /// showing five active slots with three of them filled gives just those three names.
        /// </summary>
        static string[] Names(PeopleAssignmentEntry[] slots) {
            return slots.Where(slot => slot.gameObject.activeSelf && !slot.IsEmptyEntry()).Select(slot => slot.PeopleName).ToArray();
        }

        // The people screen's entries as they are laid out.
        static PeopleAssignmentEntry[] Listed() {
            // Children are read in hierarchy order, so after a sort button reorders the list this
            // returns the new order; entries switched off are dropped.
            Transform list = PeopleScreen.PeopleListObject;
            return Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).GetComponent<PeopleAssignmentEntry>())
                .Where(entry => entry.gameObject.activeSelf).ToArray();
        }

        /// <summary>
        /// Accepts in the order given, each from the quarantine station; an accepted person joins
        /// user.Refugees and leaves the station's slots.
        /// </summary>
        static void Accept(params string[] refugees) {
            foreach(string refugee in refugees)
                Refugees.AcceptRefugee(GameRun.UserData, refugee, StationId);
        }

        static string NewRefugee(int level, GradeEnum grade, PeopleAbilityCategory category, int id) {
            // The returned string is both the person's key and the name the slots show, so later
            // checks compare against it directly.
            string refugee = RefugeeStringId.EncodeRefugeeData(level, grade, category, id);
            Refugees.AddRefugeeInAnyStation(GameRun.UserData, refugee, StationId);
            return refugee;
        }

        [Fact]
        public void StationSlotsShowTheArrivalsAndTheirInfoAcceptsOrRejects() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                // The station's quick button: a slot for each refugee, empty ones up to its capacity.
                GameRun.Body(StationId).GetComponent<HomeStatusIndicator>().OnQuarantineStationButtonClicked();
                Assert.True(Station.IsOpened());
                Assert.Equal(new[] { "Survivor1", "Survivor2", "Survivor3" }, Names(Station.PeopleAssignmentSlots));
                // Five active slots against three names: the other two are the empty entries that
                // Names skips.
                Assert.Equal(5, Station.PeopleAssignmentSlots.Count(slot => slot.gameObject.activeSelf));

                // A slot tapped opens the person's info with her two abilities; its accept button
                // takes her in.
                TapSlot(Station.PeopleAssignmentSlots[0]);
                // The info shows the display name, which differs from the slot's id, Survivor1.
                Assert.Equal("Anna", PeopleInfo.PeopleName.text);
                Assert.Equal(2, PeopleInfo.PeopleAbilityList.Count(entry => entry.gameObject.activeSelf));
                PeopleInfo.OnAcceptButtonClick();
                Assert.Contains("Survivor1", user.Refugees);
                // The remaining arrivals move up, so slot 0 now holds Survivor2, which the reject
                // step below relies on.
                Assert.Equal(new[] { "Survivor2", "Survivor3" }, Names(Station.PeopleAssignmentSlots));

                // The reject button sends the person away.
                TapSlot(Station.PeopleAssignmentSlots[0]);
                PeopleInfo.OnRejectButtonClick();
                Assert.DoesNotContain("Survivor2", user.Refugees);
                Assert.Equal(new[] { "Survivor3" }, Names(Station.PeopleAssignmentSlots));
                // Rejecting also closes the person's info.
                Assert.False(PeopleInfo.PeopleInfoUIObject.activeSelf);
                game.RunSeconds(1f);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void AFullSiteRefusesTheStationsArrival() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                int max = Refugees.GetRefugeeMax(user);
                // Ids count up from 1 so each new refugee has its own string; the condition is
                // checked before each accept, so the loop stops with the count exactly at the
                // maximum.
                for(int id = 1; user.Refugees.Count < max; id++)
                    Accept(NewRefugee(1, GradeEnum.Junior, PeopleAbilityCategory.Defence, id));

                GameRun.Body(StationId).GetComponent<HomeStatusIndicator>().OnQuarantineStationButtonClicked();
                // Slot 0 is still Survivor1, since every refugee added above was accepted straight
                // away and left the station.
                TapSlot(Station.PeopleAssignmentSlots[0]);
                PeopleInfo.OnAcceptButtonClick();
                Assert.DoesNotContain("Survivor1", user.Refugees);
                Assert.Contains("Survivor1", Names(Station.PeopleAssignmentSlots));
                // The refused accept leaves her in the station and the player's count unchanged.
                Assert.Equal(max, user.Refugees.Count);
                game.RunSeconds(1f);
                Assert.Empty(game.Faults);
            }
        }

        // A station over its capacity: the arrival hidden beyond it shows once a shown one leaves,
        // and a paid arrival on the list's second page leaves only the single accept button.
        [Fact]
        public void AStationOverItsCapacityShowsItsHiddenArrivalAndHeedsAPaidOneOnTheNextPage() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                // The world structure, whose Residents are the figures walking on the site, as
                // opposed to the ids in the user data.
                Structure station = GameRun.Get<WorldEngine>().World.GetAllStructures().Single(s => s.Id == StationId);
                for(int id = 1; id <= 3; id++)
                    NewRefugee(1, GradeEnum.Junior, PeopleAbilityCategory.Defence, id);
                // They walk in from the station's gate.
                Assert.True(game.RunUntil(() => station.Residents.Count == 6), "the arrivals did not walk in");
                // Three starting arrivals plus three new make six residents, but only five are
                // visible, matching the five slots.
                Assert.Equal(5, station.Residents.Count(resident => resident.Visible));

                GameRun.Body(StationId).GetComponent<HomeStatusIndicator>().OnQuarantineStationButtonClicked();
                game.RunSeconds(0.5f);
                TapSlot(Station.PeopleAssignmentSlots[0]);
                PeopleInfo.OnAcceptButtonClick();
                game.RunSeconds(1f);
                // One accepted leaves five, so the one hidden beyond the capacity becomes visible.
                Assert.Equal(5, station.Residents.Count);
                Assert.All(station.Residents, resident => Assert.True(resident.Visible));
                // Closed before adding more, so the reopening below builds its slots and pages
                // from the new arrivals.
                Station.CloseQuaratineStation();

                // Fourteen more and a paid one: the paid one is the twentieth, on the second page.
                for(int id = 4; id <= 17; id++)
                    NewRefugee(1, GradeEnum.Junior, PeopleAbilityCategory.Defence, id);
                // The workshop category is what makes this arrival the paid one in these tests.
                NewRefugee(1, GradeEnum.Junior, PeopleAbilityCategory.Workshop, 18);
                Assert.True(game.RunUntil(() => station.Residents.Count == 20), "the arrivals did not walk in");
                GameRun.Body(StationId).GetComponent<HomeStatusIndicator>().OnQuarantineStationButtonClicked();
                Assert.True(Station.NextPageButtonObject.activeSelf);
                // With the paid arrival on the list, the reject control is hidden and only the
                // single accept button remains.
                Assert.False(Station.RejectParentObject.activeSelf);
                Assert.True(Station.SingleAcceptObject.activeSelf);
                Assert.Empty(game.Faults);
            }
        }

        // The people screen opens and lists the player's people (a [Serializable] class field left
        // null in the scene gets the engine stand-in's new instance).
        [Fact]
        public void PeopleScreenListsThePlayersPeopleSortedWithTheCapacityFigures() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                // A level 3 junior in storage and a level 2 elite in research, so the sorts below
                // order them differently.
                string storer = NewRefugee(3, GradeEnum.Junior, PeopleAbilityCategory.Storage, 11);
                string researcher = NewRefugee(2, GradeEnum.Elite, PeopleAbilityCategory.Research, 12);
                Accept("Survivor1", storer, researcher);

                // The HUD's people button.
                PeopleScreen.OnPeopleManagementButtonClicked();
                Assert.True(PeopleScreen.IsOpened());
                Assert.Equal(new[] { researcher, storer, "Survivor1", "1Junior1801" }, Listed().Select(entry => entry.PeopleName));
                // All slots, then production's: nobody assigned yet.
                Assert.Equal("0/6", PeopleScreen.PeopleCapacityUI.CapacityTooltips[0].AssignedCapacityText.text);
                Assert.Equal("0/1", PeopleScreen.PeopleCapacityUI.CapacityTooltips[1].AssignedCapacityText.text);

                // The sort buttons: by level, by grade, by ability (storage first).
                PeopleScreen.OnSortByLevel(true);
                Assert.Equal(new[] { storer, researcher, "Survivor1", "1Junior1801" }, Listed().Select(entry => entry.PeopleName));
                // By grade: the elite researcher comes before the junior storer.
                PeopleScreen.OnSortByGrade(true);
                Assert.Equal(new[] { researcher, storer, "Survivor1", "1Junior1801" }, Listed().Select(entry => entry.PeopleName));
                PeopleScreen.OnSortByAbility(true);
                Assert.Equal(new[] { storer, "Survivor1", researcher, "1Junior1801" }, Listed().Select(entry => entry.PeopleName));

                // An entry dragged sideways scrolls the list; the site takes no input meanwhile.
                PointerEventData pointer = new PointerEventData(null) { pressPosition = Vector2.zero, position = new Vector2(100f, 0f), dragging = true };
                Listed()[0].BeginDrag(pointer);
                // The site's input block is a count: one drag raises it to 1 and its end lowers it
                // back to 0, so each begin needs its end or the site stays blocked.
                Assert.Equal(1, GameRun.Get<HomeSiteManager>().InputManager.BlockWorldInput);
                Listed()[0].EndDrag(pointer);
                Assert.Equal(0, GameRun.Get<HomeSiteManager>().InputManager.BlockWorldInput);
                game.RunSeconds(1f);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void PersonIsAssignedAndUnassignedFromTheBuildingInfo() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                // All three are accepted first; only accepted people can be put in a building's
                // slot.
                Accept("Survivor1", "Survivor2", "Survivor3");
                // The warehouse tapped: its info shows its free slot, one its next level opens and a paid one.
                game.Tap(WarehouseId);
                Assert.True(BuildingInfo.IsOpened());
                PeopleAssignmentEntry slot = BuildingInfo.BuildingAssignmentContent.AssignmentSlots[0];
                Assert.True(slot.IsEmptyEntry() && !slot.IsLocked());
                Assert.True(BuildingInfo.BuildingAssignmentContent.AssignmentSlots[1].IsLocked());
                Assert.True(BuildingInfo.BuildingAssignmentContent.AssignmentSlots[2].PayCost);

                // The empty slot opens the people list with the storage people; one tapped and assigned.
                TapSlot(slot);
                // The other people are listed but disabled; Survivor2 is the only one the
                // warehouse takes.
                Assert.Equal(new[] { "Survivor2" }, Listed().Where(entry => !entry.IsDisabled).Select(entry => entry.PeopleName));
                TapSlot(Listed().Single(entry => entry.PeopleName == "Survivor2"));
                Assert.True(PeopleInfo.AssignButton.interactable);
                PeopleInfo.OnAssignButtonClick();
                AssignmentManager assignments = GameRun.Get<AssignmentManager>();
                Assert.Equal(new[] { "Survivor2" }, assignments.GetAssignmentForObjectId(GameRun.UserData, WarehouseId).AssignedPeople);
                Assert.Equal("Survivor2", slot.PeopleName);

                // The person in the slot, tapped, unassigned.
                TapSlot(slot);
                PeopleInfo.OnUnassginButtonClick();
                Assert.Empty(assignments.GetAssignmentForObjectId(GameRun.UserData, WarehouseId).AssignedPeople);
                Assert.True(slot.IsEmptyEntry());

                // The paid slot tapped and paid for: the server is told, and it stays unlocked at the next start.
                TapSlot(BuildingInfo.BuildingAssignmentContent.AssignmentSlots[2]);
                game.ConfirmAlert();
                Assert.True(game.RunUntil(() => game.Server.Answered("/g4d/v1.0/unlock/slot").Count > 0), "the unlock was not sent");
                Assert.Equal(WarehouseId, (string)game.Server.Answered("/g4d/v1.0/unlock/slot").Single()["BuildingId"]);
                // A restart on the same data path: the paid slot count must come back from the
                // stored data, not from the session's memory.
                CombatDefenceTests.StartOn(game, game.DataPath);
                Assert.Equal(1, assignments.GetAssignmentForObjectId(GameRun.UserData, WarehouseId).PaidSlotsCount);
                game.RunSeconds(1f);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void APaidWorkerIsNotUnassignedFromTheWorkshop() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                GameRun.Get<PurchaseManager>().PurchasePerson("WorkerList", new PaymentContent(), false);
                game.Tap(WorkshopId);
                PeopleAssignmentEntry slot = BuildingInfo.BuildingAssignmentContent.AssignmentSlots[0];
                // The bought worker is already in the workshop's first slot without any assignment
                // step.
                Assert.Equal("Worker1", slot.PeopleName);

                TapSlot(slot);
                // The unassign is ignored for a paid worker: the assignment and the slot both
                // still show Worker1.
                PeopleInfo.OnUnassginButtonClick();
                Assert.Equal(new[] { "Worker1" }, GameRun.Get<AssignmentManager>().GetAssignmentForObjectId(GameRun.UserData, WorkshopId).AssignedPeople);
                Assert.Equal("Worker1", slot.PeopleName);
                game.RunSeconds(1f);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void AutoAssignPutsEachPersonToWorkThenFindsThemInTheBestPosition() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                AssignmentManager assignments = GameRun.Get<AssignmentManager>();
                Accept("Survivor1", "Survivor2", "Survivor3");
                PeopleScreen.OnPeopleManagementButtonClicked();

                // The auto-assign button, confirmed.
                PeopleScreen.OnAutoAssign();
                game.ConfirmAlert();
                game.RunSeconds(0.5f);
                // The auto-assign runs over several frames; the wait allows a longer limit of 300
                // for it to finish.
                Assert.True(game.RunUntil(() => !PeopleScreen.IsAutoAssigining, 300));
                // Each survivor goes to the building of its category: farm, warehouse and scout
                // camp.
                Assert.Equal(new[] { "Survivor1" }, assignments.GetAssignmentForObjectId(user, FarmId).AssignedPeople);
                Assert.Equal(new[] { "Survivor2" }, assignments.GetAssignmentForObjectId(user, WarehouseId).AssignedPeople);
                Assert.Equal(new[] { "Survivor3" }, assignments.GetAssignmentForObjectId(user, ScoutCampId).AssignedPeople);
                Assert.Equal("3/6", PeopleScreen.PeopleCapacityUI.CapacityTooltips[0].AssignedCapacityText.text);

                // Again: nobody would move, so nothing is asked.
                PeopleScreen.OnAutoAssign();
                // No confirmation popup and no run flag: a second auto-assign with nothing to
                // change returns at once.
                Assert.Null(Object.FindObjectOfType<AlertPopup>());
                Assert.False(PeopleScreen.IsAutoAssigining);
                game.RunSeconds(1f);
                Assert.Empty(game.Faults);
            }
        }

        // The store's people tab, then the pack's button: its popup tells what the pack holds.
        static void ClickPack(string pack) {
            GameRun.StoreItem(StoreData.StoreCategory.People, pack).OnButtonClick();
            Assert.True(GameRun.Get<StoreUIManager>().SurvivorPackPopup.gameObject.activeSelf);
        }

        [Fact]
        public void RefugeePackBoughtWithDiamondsBringsItsSurvivorsToTheStationAndShowsThem() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                RefugeePackUI packScreen = GameRun.Get<RefugeePackUI>();
                // A reference to the live list of the first arrival group, so it grows as the
                // pack's survivors arrive.
                List<string> waiting = user.RefugeeArrivals[0].CurrentInhabitants;
                int price = GameRun.Get<PurchaseManager>().RequestStoreList()[StoreData.StoreCategory.People].Single(item => item.EntityName == "BronzePack").Cost.Amount;
                // Diamonds set to exactly the price, so a paid purchase leaves zero, as checked
                // next.
                user.Diamond = price;

                // The popup's buy button: the diamonds paid, the server's survivors at the station.
                ClickPack("BronzePack");
                GameRun.Get<StoreUIManager>().SurvivorPackPopup.OnClick();
                Assert.Equal(0, user.Diamond);
                // The three starting arrivals plus five from the pack; the pack's own are the
                // entries after the first three.
                Assert.True(game.RunUntil(() => waiting.Count == 3 + 5, 300));
                string[] survivors = waiting.Skip(3).ToArray();

                // The bus brings them to the pack screen; each tapped is revealed with its info.
                Assert.True(game.RunUntil(() => packScreen.RefugeeButtons.All(button => button.gameObject.activeSelf), 300));
                // Each model slot holds one model, one for each survivor shown.
                Assert.True(packScreen.ModelSlots.All(slot => slot.ModelSlot.childCount == 1));
                for(int i = 0; i < survivors.Length; i++) {
                    packScreen.OnRefugeeClicked(i);
                    // The info opens a few frames after the tap, hence the wait before reading its
                    // name.
                    Assert.True(game.RunUntil(() => PeopleInfo.PeopleInfoUIObject.activeSelf, 100));
                    Assert.Equal(Refugees.GetRefugeeData(survivors[i]).RefugeeName, PeopleInfo.PeopleName.text);
                    PeopleInfo.OnAcceptButtonClick();
                }
                Assert.True(packScreen.OkButton.activeSelf);
                packScreen.OnOkButtonClicked();
                Assert.False(packScreen.RefugeePackUIObject.activeSelf);

                // Each has the health, damage and ability values of its level and grade; accepted
                // and put in a building of its category, one adds its first ability's value there.
                Assert.All(survivors.Select(survivor => Refugees.GetRefugeeData(survivor)), data =>
                    Assert.True(data.Health > 0 && data.Damage > 0 && data.AbilityList.All(ability => ability.Value > 0)));
                Accept(survivors);
                AssignmentManager assignments = GameRun.Get<AssignmentManager>();
                foreach(string survivor in survivors)
                    assignments.AssignToAnyBuilding(user, survivor);
                // AssignToAnyBuilding may leave some survivors without a place, so the check uses
                // the first one that has an assignment.
                string placed = survivors.First(survivor => assignments.GetPersonsCurrentAssignment(user, survivor) != null);
                AssignmentUserData building = assignments.GetPersonsCurrentAssignment(user, placed);
                RefugeeAbilityData first = Refugees.GetRefugeeData(placed).AbilityList[0];
                // The building's bonus for that ability type is computed from everyone assigned
                // there and must equal the placed person's first ability value.
                Assert.Equal(first.Value, GameRun.Get<AssignmentBonusManager>().GetTotalOfStatChange(user, building.AssignedPeople, building.Id, first.Type));
                game.RunSeconds(1f);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void ClosingTheStoresWorkerPopupAfterARefugeePackBuysNothing() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                RefugeePackUI packScreen = GameRun.Get<RefugeePackUI>();
                List<string> waiting = user.RefugeeArrivals[0].CurrentInhabitants;
                // Diamonds set to exactly the pack's price, as in the test above.
                user.Diamond = GameRun.Get<PurchaseManager>().RequestStoreList()[StoreData.StoreCategory.People].Single(item => item.EntityName == "BronzePack").Cost.Amount;

                // A pack bought, each survivor revealed and its info accepted, then OK back to the store.
                ClickPack("BronzePack");
                GameRun.Get<StoreUIManager>().SurvivorPackPopup.OnClick();
                Assert.True(game.RunUntil(() => waiting.Count == 3 + 5, 300));
                Assert.True(game.RunUntil(() => packScreen.RefugeeButtons.All(button => button.gameObject.activeSelf), 300));
                for(int i = 0; i < 5; i++) {
                    packScreen.OnRefugeeClicked(i);
                    Assert.True(game.RunUntil(() => PeopleInfo.PeopleInfoUIObject.activeSelf, 100));
                    PeopleInfo.OnAcceptButtonClick();
                }
                packScreen.OnOkButtonClicked();
                // Workshop survivors waiting count as workers bought: the station turns them away,
                // so the store still sells a worker.
                foreach(string survivor in waiting.Where(r => Refugees.GetRefugeeData(r).AbilityCategory == PeopleAbilityCategory.Workshop).ToList())
                    Refugees.RejectRefugee(user, survivor, StationId);
                // Totals taken after the rejections, so closing the worker popup is checked
                // against these and against no purchase.
                int diamonds = user.Diamond, people = user.Refugees.Count + waiting.Count;

                // The store's worker button shows the person to buy; its close button buys nothing.
                GameRun.StoreItem(StoreData.StoreCategory.People, "WorkerList").OnButtonClick();
                Assert.True(PeopleInfo.PeopleInfoUIObject.activeSelf);
                PeopleInfo.OnCloseButtonClick();
                game.RunSeconds(1f);
                Assert.False(PeopleInfo.PeopleInfoUIObject.activeSelf);
                // The close button spends no diamonds and adds nobody, whether to the player's
                // people or to the station.
                Assert.Equal(diamonds, user.Diamond);
                Assert.Equal(people, user.Refugees.Count + waiting.Count);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void RefugeePackIsRefusedWithTooFewDiamonds() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel user = GameRun.UserData;
                // The starting diamonds are left as they are; the test needs them to be below the
                // GoldPack's price.
                int diamonds = user.Diamond;
                ClickPack("GoldPack");
                GameRun.Get<StoreUIManager>().SurvivorPackPopup.OnClick();
                game.RunSeconds(1f);
                Assert.Equal(diamonds, user.Diamond);
                // Only the three starting arrivals: no pack survivors were added.
                Assert.Equal(3, user.RefugeeArrivals[0].CurrentInhabitants.Count);
                // The refused purchase never reaches the server's pack endpoint.
                Assert.Empty(game.Server.Answered("/paid_products/refugee_pack/buy/1"));
                // The pack screen stays closed when the purchase is refused.
                Assert.False(GameRun.Get<RefugeePackUI>().RefugeePackUIObject.activeSelf);
                Assert.Empty(game.Faults);
            }
        }
    }
}
