// The scenes' content for the player's progress: the player info window with its achievement
// rows, the guide missions' controller and the new player's tutorial.
using System.Collections.Generic;
using Obbenor.Game.Tutorial;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine;
using static Obbenor.Game.Tutorial.TutorialManager;

namespace Obbenor.Host
{
    public static partial class GameScenes
    {
        // The static data's MaxMissionSlot.
        const int GuideMissionSlots = 2;

        // The player info window, hidden until opened: its scroll view's content, the achievement
        // list, the achievement row prefab with its texts, one star for each step and its reward
        // button, and the zombie and ability entries.
        static void PlayerInfo(PlayerInfoUIManager playerInfoUIManager)
        {
            playerInfoUIManager.UIObject = Hidden(playerInfoUIManager, "UIObject");
            playerInfoUIManager.ProfileScroll = ScrollView(playerInfoUIManager.UIObject.transform, "ProfileScroll");
            GameObject achievementList = new GameObject("AchievementList", typeof(RectTransform));
            achievementList.transform.SetParent(playerInfoUIManager.ProfileScroll.content);
            playerInfoUIManager.AchievementListTransform = (RectTransform)achievementList.transform;
            playerInfoUIManager.AchievementListLayoutGroup = achievementList.AddComponent<UnityEngine.UI.GridLayoutGroup>();
            GameObject entryPrefab = StandInScenes.NewPrefab("AchievementEntry");
            AchievementListEntry entry = entryPrefab.AddComponent<AchievementListEntry>();
            entry.TitleText = StandInScenes.NewPrefab("TitleText", entryPrefab).AddComponent<UnityEngine.UI.Text>();
            entry.DescriptionText = StandInScenes.NewPrefab("DescriptionText", entryPrefab).AddComponent<UnityEngine.UI.Text>();
            entry.ProgressText = StandInScenes.NewPrefab("ProgressText", entryPrefab).AddComponent<UnityEngine.UI.Text>();
            entry.StarObjects = new GameObject[AchievementUtil.GetMaxAchievementStep()];
            for (int i = 0; i < entry.StarObjects.Length; i++)
            {
                entry.StarObjects[i] = StandInScenes.NewPrefab("Star" + (i + 1), entryPrefab);
            }
            entry.RewardButtonObject = StandInScenes.NewPrefab("RewardButton", entryPrefab);
            StandInScenes.FillPlaceholders(entryPrefab);
            playerInfoUIManager.AchievementEntryPrefab = entryPrefab;
            PlayerInfoEntries(playerInfoUIManager);
        }

        // The guide missions' bubble prefab, with its two direction buttons and the guide mission
        // popup's prefab: the survivor model's position and one entry for each mission slot.
        static GuideMissionUIController GuideMissions(GuideMissionUIController guideMissionUIController)
        {
            GameObject popupPrefab = StandInScenes.NewPrefab("GuideMissionUI");
            GuideMissionUI popup = popupPrefab.AddComponent<GuideMissionUI>();
            popup.ModelPosition = StandInScenes.NewPrefab("ModelPosition", popupPrefab).transform;
            popup.GuideMissionEntryList = new GuideMissionEntryUI[GuideMissionSlots];
            for (int i = 0; i < popup.GuideMissionEntryList.Length; i++)
            {
                GameObject entryObject = StandInScenes.NewPrefab("GuideMissionEntry" + (i + 1), popupPrefab);
                GuideMissionEntryUI entry = entryObject.AddComponent<GuideMissionEntryUI>();
                entry.TitleText = StandInScenes.NewPrefab("TitleText", entryObject).AddComponent<UnityEngine.UI.Text>();
                entry.DescriptionText = StandInScenes.NewPrefab("DescriptionText", entryObject).AddComponent<UnityEngine.UI.Text>();
                entry.ProgressText = StandInScenes.NewPrefab("ProgressText", entryObject).AddComponent<UnityEngine.UI.Text>();
                entry.CompletedObject = StandInScenes.NewPrefab("CompletedObject", entryObject);
                popup.GuideMissionEntryList[i] = entry;
            }
            StandInScenes.FillPlaceholders(popupPrefab);
            GameObject indicatorPrefab = StandInScenes.NewPrefab("GuideMissionIndicator");
            GuideMissionIndicatorUI indicator = indicatorPrefab.AddComponent<GuideMissionIndicatorUI>();
            indicator.GuideMissionUIPrefab = popupPrefab;
            indicator.DefaultDirectionButton = StandInScenes.NewPrefab("DefaultDirectionButton", indicatorPrefab);
            indicator.ChangedDirectionButton = StandInScenes.NewPrefab("ChangedDirectionButton", indicatorPrefab);
            StandInScenes.FillPlaceholders(indicatorPrefab);
            guideMissionUIController.IndicatorUIPrefab = indicatorPrefab;
            return guideMissionUIController;
        }

        // The new player's tutorial, held by its manager: each step shows its text (a localisation
        // key) in the one speech bubble and waits for the trigger the game raises once the player
        // has done what it asks (a touch-to-continue step's tap is on its own button); each
        // sequence starts when the one before has set its flag, and sets its own when done. Two
        // checkpoints mark the building and the battle done. The skip button ends the tutorial.
        static void Tutorial(TutorialManager tutorialManager)
        {
            GameObject speechBubble = Hidden(tutorialManager, "SpeechBubble");
            UnityEngine.UI.Text speechText = Child<UnityEngine.UI.Text>(speechBubble.transform, "SpeechText");
            Child<UnityEngine.UI.Button>(tutorialManager, "SkipButton").onClick.AddListener(tutorialManager.SkipTutorial);
            TutorialTrigger[] timerDone = { TutorialTrigger.BuildOrReinforceTimerCompleted, TutorialTrigger.AnyTimerInstantCompleted };
            TutorialSequence welcome = Sequence(tutorialManager, speechBubble, speechText, TutorialTrigger.HomeSceneStarted, null, "First_TUTORIAL_DONE",
                ("tutorial_welcome", new[] { TutorialTrigger.LegalSingleInput }),
                ("tutorial_open_store", new[] { TutorialTrigger.OpenedStore }));
            TutorialSequence build = Sequence(tutorialManager, speechBubble, speechText, TutorialTrigger.PreviousTutorialFinished, "First_TUTORIAL_DONE", TutorialManager.TutorialFlags.BuildGuardTower,
                ("tutorial_build", timerDone));
            build.FlagsToAddOnComplete.Add("_CHECKPOINT_BUILT");
            TutorialSequence name = Sequence(tutorialManager, speechBubble, speechText, TutorialTrigger.PreviousTutorialFinished, TutorialManager.TutorialFlags.BuildGuardTower, "Third_TUTORIAL_DONE",
                ("tutorial_name", new[] { TutorialTrigger.NameChanged }));
            name.Steps[0].ShowNameChangePopup = true;
            TutorialSequence battle = Sequence(tutorialManager, speechBubble, speechText, TutorialTrigger.PreviousTutorialFinished, "Third_TUTORIAL_DONE", TutorialManager.TutorialFlags.Battle,
                ("tutorial_world_map", new[] { TutorialTrigger.WorldMapSceneStarted }),
                ("tutorial_stage", new[] { TutorialTrigger.CombatSceneStarted }),
                ("tutorial_attack", new[] { TutorialTrigger.RefugeeRewardPopup }),
                ("tutorial_reward_refugee", new[] { TutorialTrigger.CombatResultScreenDisplayed }));
            // A battle lost gives no refugee: its result ends the sequence from the attack step.
            battle.Steps[2].NextSteps.Add(new TutorialProgression { Trigger = TutorialTrigger.CombatResultScreenDisplayed, NextStep = Unassigned<TutorialStep>() });
            battle.FlagsToAddOnComplete.Add("_CHECKPOINT_BATTLE");
            battle.FlagsToRemoveOnComplete.Add("_CHECKPOINT_BUILT");
            TutorialSequence reinforce = Sequence(tutorialManager, speechBubble, speechText, TutorialTrigger.PreviousTutorialFinished, TutorialManager.TutorialFlags.Battle, TutorialManager.TutorialFlags.ReinforceZombie,
                ("tutorial_reinforce", timerDone));
            TutorialSequence refugees = Sequence(tutorialManager, speechBubble, speechText, TutorialTrigger.PreviousTutorialFinished, TutorialManager.TutorialFlags.ReinforceZombie, TutorialManager.TutorialFlags.RefugeeAccept,
                ("tutorial_quarantine_station", new[] { TutorialTrigger.QuarantineStationFirstUse }));
            tutorialManager.Sequences = new List<TutorialSequence> { welcome, build, name, battle, reinforce, refugees };
        }

        // A sequence of steps, each taken on by any of its triggers to the next, the last one
        // ending the sequence. It starts on its trigger once the flag before it is set, and adds its
        // flag when done.
        static TutorialSequence Sequence(TutorialManager tutorialManager, GameObject speechBubble, UnityEngine.UI.Text speechText, TutorialTrigger start, string flagBefore,
            string flag, params (string Speech, TutorialTrigger[] Triggers)[] steps)
        {
            TutorialSequence sequence = Child<TutorialSequence>(tutorialManager, flag);
            sequence.TriggerRequiredToStart = start;
            sequence.RequiredFlags = flagBefore == null ? new List<string>() : new List<string> { flagBefore };
            sequence.ExcludingFlags = new List<string> { flag };
            sequence.FlagsToAddOnComplete = new List<string> { flag };
            sequence.FlagsToRemoveOnComplete = new List<string>();
            sequence.CurrentStep = Unassigned<TutorialStep>();
            sequence.Steps = new List<TutorialStep>();
            foreach ((string speech, TutorialTrigger[] triggers) in steps)
            {
                TutorialStep step = Child<TutorialStep>(sequence, speech);
                step.SpeechText = speech;
                step.SpeechTextObject = speechText;
                step.PeopleAndSpeechBubbles = new List<GameObject> { speechBubble };
                step.IsTouchToContinue = triggers[0] == TutorialTrigger.LegalSingleInput;
                step.InputArea = Unassigned<GameObject>();
                sequence.Steps.Add(step);
            }
            for (int i = 0; i < sequence.Steps.Count; i++)
            {
                TutorialStep next = i + 1 < sequence.Steps.Count ? sequence.Steps[i + 1] : Unassigned<TutorialStep>();
                sequence.Steps[i].NextSteps = new List<TutorialProgression>();
                foreach (TutorialTrigger trigger in steps[i].Triggers)
                {
                    sequence.Steps[i].NextSteps.Add(new TutorialProgression { Trigger = trigger, NextStep = next });
                }
            }
            return sequence;
        }

        // A reference the scene leaves unassigned, which Unity loads as null: an object that is
        // "== null", which the placeholders leave as it is.
        static T Unassigned<T>() where T : Object
        {
            GameObject none = StandInScenes.NewPrefab("None");
            T unassigned = typeof(T) == typeof(GameObject) ? none as T : none.AddComponent(typeof(T)) as T;
            Object.DestroyImmediate(none);
            return unassigned;
        }
    }
}
