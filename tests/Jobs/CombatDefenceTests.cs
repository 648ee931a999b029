using System.Linq;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.World;
using UnityEngine;
using Xunit;

namespace Obbenor.Tests.Jobs {
    // Combat's other side: a zombie's skill and its replay, a defence building fighting back, the
    // battle log's opponents, being attacked from another device and taking revenge.
    public class CombatDefenceTests {
        static WorldEngine Engine { get { return CombatTests.Engine; } }

        [Fact]
        public void DroppedTrucksZombiesUseTheirSkillAndTheReplayEndsAlike() {
            using(GameRun game = new GameRun()) {
                game.StartUpToHome();
                GameRun.Get<WorldMapManager>().PreviewRandomOpponent();
                Assert.True(game.RunUntil(CombatTests.InMission), "no opponent to preview");
                CombatTests.Drop(new Vector3(0f, 0f, -4f));

                // The truck has let its zombies out: the slot's skill button is usable and tapped.
                ZombieSpawnToggleUI slot = GameRun.Get<CombatUIManager>().SpawnTogglePanel.ZombieList[0];
                Assert.True(game.RunUntil(() => slot.SkillButton.interactable), "the skill did not become usable");
                slot.OnPointerDown();
                slot.OnPointerUp();
                slot.OnSkillButtonClick();
                Assert.True(Engine.ZombieManager.GetIsSkillUsed(slot.TruckId));
                Assert.False(slot.SkillButton.interactable);
                CombatTests.RunCombatToResult(game);
                BattleLogRecord battleLog = GameRun.UserData.BattleLog.First();
                Assert.True(game.RunUntil(() => battleLog.ReplayAvailable), "no battle log id came back");
                string endState = CombatTests.WorldState();
                GameRun.Get<CombatUIManager>().ResultUI.LeaveMission();
                Assert.True(game.RunUntil(GameRun.HomeHoldsTheBuildings), "not back home");

                // The replay plays the recorded skill once, as the battle did.
                BattleLogManager battleLogs = GameRun.Get<BattleLogManager>();
                battleLogs.DisplayUI();
                battleLogs.OnReplay();
                Assert.True(game.RunUntil(() => CombatTests.InMission() && GameRun.Get<CombatModel>().IsReplay), "the replay did not load");
                ReplayResultScreenUI replayResult = GameRun.Get<CombatUIManager>().ReplayUIManager.ReplayResultScreen;
                Assert.True(game.RunUntil(() => replayResult.ResultUIObject.activeSelf), "the replay did not end");
                Assert.Equal(endState, CombatTests.WorldState());
                Assert.Equal(battleLog.Score, Engine.ActiveBattleLog.Score);
                Assert.Equal(battleLog.BuildingsDestroyedPct, Engine.ActiveBattleLog.BuildingsDestroyedPct);
                Assert.Empty(game.Faults);
            }
        }
    }
}
