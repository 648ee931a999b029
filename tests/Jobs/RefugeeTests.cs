/*
 * Works the refugee and people jobs by calling, against the user data of a run started up to Home,
 * the manager methods that the UI's buttons and drops call. The ids below name buildings of the
 * starting site. The properties look up the managers and the station's arrival data again on each
 * use, so each test reads the current state. Each test changes that data, checks the station's
 * inhabitants, the accepted refugees, their accommodation and the buildings' assigned people, then
 * runs a second of frames so that the game's per-frame code meets the changed state, and requires
 * that no faults were recorded.
 */
using System;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Util;
using Xunit;

namespace Obbenor.Tests.Jobs {
    // Refugees and people: arrivals at the quarantine station, accepting, rejecting and banishing
    // them, assigning them to buildings, and hiring a worker, as the game's UI calls these jobs.
    public class RefugeeTests {
        const string StationId = "QuarantineStationLv1_7";
        const string FarmId = "FarmLv1_2";
        const string WorkshopId = "WorkshopLv1_5";

        static UserRefugeeManager Refugees { get { return GameRun.Get<UserRefugeeManager>(); } }
        static AssignmentManager Assignments { get { return GameRun.Get<AssignmentManager>(); } }

        /// <summary>
        /// The quarantine station's arrival record: its waiting inhabitants and the time of its
        /// next arrival.
        /// </summary>
        static RefugeeArrivalData Station { get { return Refugees.GetRefugeeArrivalData(GameRun.UserData, StationId); } }

        static AssignmentUserData Assignment(string id) {
            return Assignments.GetAssignmentForObjectId(GameRun.UserData, id);
        }

        // The quarantine station UI's accept: the person dragged from the station into the people list.
        static void Accept(string refugee) {
            // The accepted refugee leaves the station's inhabitants and joins the player's
            // refugees, housed in an accommodation.
            Refugees.AcceptRefugee(GameRun.UserData, refugee, StationId);
        }

        [Fact]
        public void RefugeeArrivesAtTheStationWhenItsArrivalTimePasses() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                RefugeeArrivalData station = Station;
                int waiting = station.CurrentInhabitants.Count;
                // The arrival falls due 0.3 seconds after the game's clock reads now.
                DateTime due = GlobalManager.Instance.GetTime().AddSeconds(0.3);
                station.NextArrivalTime = due;
                // Frames run unpaced, far quicker than the clock reaches the arrival time.
                game.RunSeconds(0.2f);
                // An unchanged count shows that the arrival waits on the game's clock and not on
                // the number of frames run.
                Assert.Equal(waiting, station.CurrentInhabitants.Count);

                Assert.True(game.RunUntil(() => station.CurrentInhabitants.Count == waiting + 1), "no refugee arrived");
                // The newcomer is appended after the refugees who were already waiting.
                string arrived = station.CurrentInhabitants[waiting];
                Assert.NotNull(Refugees.GetRefugeeData(arrived));
                // The next arrival is counted from the time the arrival fell due, plus the
                // station's interval, not from the frame on which it was handled.
                Assert.Equal(due + Refugees.GetArrivalIntervalForStation(GameRun.UserData, StationId), station.NextArrivalTime);
                // The station opened from its quick button once the refugee has walked in shows
                // the newcomer's effect.
                Assert.True(game.RunUntil(() => RefugeeUtil.GetRefugeesPhysicallyInStation(StationId).Contains(arrived)), "the refugee did not walk in");
                GameRun.Body(StationId).GetComponent<HomeStatusIndicator>().OnQuarantineStationButtonClicked();
                game.RunSeconds(1f);
                Assert.True(GameRun.Get<QuarantineStationManager>().IsOpened());
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void AFullStationTakesNoMoreArrivals() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                RefugeeArrivalData station = Station;
                // The station starts with three waiting refugees, so two more fill it to its
                // capacity of five, the count checked below.
                station.CurrentInhabitants.AddRange(new[] { "Survivor4", "Jeff" });
                Assert.Equal(Refugees.GetStationCapacity(GameRun.UserData, StationId), station.CurrentInhabitants.Count);
                // The arrival is due at once, but two seconds later the count is still five, so
                // the full station took no one.
                station.NextArrivalTime = GlobalManager.Instance.GetTime();

                game.RunSeconds(2f);
                Assert.Equal(5, station.CurrentInhabitants.Count);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void AcceptedRefugeeMovesIntoAHomeAndARejectedOneLeaves() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel userData = GameRun.UserData;
                Accept("Survivor1");
                Assert.Contains("Survivor1", userData.Refugees);
                Assert.DoesNotContain("Survivor1", Station.CurrentInhabitants);
                // The accommodation found for the refugee lists it among its occupants.
                Assert.Contains("Survivor1", Refugees.GetAccommodationContainingRefugee(userData, "Survivor1").Occupants);

                // The person info popup's reject button.
                Refugees.RejectRefugee(userData, "Survivor2", Refugees.GetStationIdForRefugee(userData, "Survivor2"));
                Assert.DoesNotContain("Survivor2", Station.CurrentInhabitants);
                Assert.DoesNotContain("Survivor2", userData.Refugees);
                game.RunSeconds(1f);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void AssignedPersonWorksAtTheBuildingWithItsBonusThenIsUnassigned() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel userData = GameRun.UserData;
                AssignmentBonusManager bonus = GameRun.Get<AssignmentBonusManager>();
                Accept("Survivor1");
                // Before anyone is assigned, the farm gets no generation bonus.
                Assert.Equal(0f, bonus.GetResourceGenerationIncrease(userData, FarmId));

                // The people management UI's drop onto a building with a free slot.
                Assignments.AssignPersonToAssignment(userData, "Survivor1", Assignment(FarmId), null, -1);
                Assert.Equal(new[] { "Survivor1" }, Assignment(FarmId).AssignedPeople);
                // An assigned person no longer lives in an accommodation, and the farm's bonus
                // rises from 0 to 10.
                Assert.Null(Refugees.GetAccommodationContainingRefugee(userData, "Survivor1"));
                Assert.Equal(10f, bonus.GetResourceGenerationIncrease(userData, FarmId));

                // Unassigning reverses both: the person is housed again and the bonus is back to
                // 0.
                Assignments.UnassignPersonFromAssignment(userData, "Survivor1", Assignment(FarmId));
                Assert.Empty(Assignment(FarmId).AssignedPeople);
                Assert.NotNull(Refugees.GetAccommodationContainingRefugee(userData, "Survivor1"));
                Assert.Equal(0f, bonus.GetResourceGenerationIncrease(userData, FarmId));
                game.RunSeconds(1f);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void AFullBuildingSwapsOrRefusesAndTheWrongCategoryIsNotAssigned() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel userData = GameRun.UserData;
                // A second production refugee built from encoded data, so that two people can
                // compete for the farm; it is placed in the station so that Accept can take it.
                string secondFarmer = RefugeeStringId.EncodeRefugeeData(1, GradeEnum.Junior, PeopleAbilityCategory.Production, 8);
                Refugees.AddRefugeeInAnyStation(userData, secondFarmer, StationId);
                Accept("Survivor1");
                Accept("Survivor2");
                Accept(secondFarmer);
                Assignments.AssignPersonToAssignment(userData, "Survivor1", Assignment(FarmId), null, -1);

                // The farm's one slot is taken: the people management UI names the person to swap out.
                Assignments.AssignPersonToAssignment(userData, secondFarmer, Assignment(FarmId), "Survivor1", -1);
                Assert.Equal(new[] { secondFarmer }, Assignment(FarmId).AssignedPeople);
                Assert.NotNull(Refugees.GetAccommodationContainingRefugee(userData, "Survivor1"));

                // Without anyone to swap out, a full building refuses.
                Assignments.AssignPersonToAssignment(userData, "Survivor1", Assignment(FarmId), null, -1);
                Assert.Equal(new[] { secondFarmer }, Assignment(FarmId).AssignedPeople);
                Assert.NotNull(Refugees.GetAccommodationContainingRefugee(userData, "Survivor1"));

                // The building info popup's drop of a storage worker onto the farm's slot.
                Assignments.AssignPeopleToStructure(userData, FarmId, "Survivor2", secondFarmer, 0);
                Assert.Equal(new[] { secondFarmer }, Assignment(FarmId).AssignedPeople);
                Assert.Null(Assignments.GetPersonsCurrentAssignment(userData, "Survivor2"));
                game.RunSeconds(1f);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void BanishedRefugeeLeavesTheSiteButNotBelowTheMinimum() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel userData = GameRun.UserData;
                // With the guide refugee who lives at home from the start, the minimum.
                Accept("Survivor1");
                Accept("Survivor2");
                // The person info popup's banish, confirmed.
                Assert.False(Refugees.BanishRefugee(userData, "Survivor1"));
                Assert.Contains("Survivor1", userData.Refugees);

                // With Jeff accepted there are four people, so one banishment is allowed.
                Refugees.AddRefugeeInAnyStation(userData, "Jeff", StationId);
                Accept("Jeff");
                Assignments.AssignPersonToAssignment(userData, "Survivor1", Assignment(FarmId), null, -1);
                // Banishing an assigned person also empties the farm's slot and removes the person
                // from every accommodation, as the checks below show.
                Assert.True(Refugees.BanishRefugee(userData, "Survivor1"));
                Assert.DoesNotContain("Survivor1", userData.Refugees);
                Assert.Empty(Assignment(FarmId).AssignedPeople);
                Assert.Null(Refugees.GetAccommodationContainingRefugee(userData, "Survivor1"));
                game.RunSeconds(1f);
                Assert.Empty(game.Faults);
            }
        }

        [Fact]
        public void HiredWorkerJoinsTheSiteAndWorksAtTheWorkshop() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                UserDataModel userData = GameRun.UserData;
                int diamonds = userData.Diamond;
                // The store's worker button, confirmed in the person info popup.
                PaymentContent payment = new PaymentContent();
                // The first worker from the store's worker list costs nothing, so the diamonds are
                // unchanged below.
                GameRun.Get<PurchaseManager>().PurchasePerson("WorkerList", payment, false);

                Assert.Contains("Worker1", userData.Refugees);
                // The hired worker is assigned straight to the workshop and does not go through
                // the station.
                Assert.Equal(new[] { "Worker1" }, Assignment(WorkshopId).AssignedPeople);
                Assert.Equal(diamonds, userData.Diamond);
                game.RunSeconds(1f);
                Assert.Empty(game.Faults);
            }
        }
    }
}
