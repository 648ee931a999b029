/*
 * Turns home-site game events into sounds: Start subscribes to timer start, timer completion and
 * the error notification, and OnDestroy removes the same handlers. Each handler maps an event
 * type, a structure tag or a currency to an AudioDataType and plays it through the inherited
 * PlaySoundEffect, and cases with no match play nothing. The background music methods look up a
 * clip by AudioDataType and play it under this object's name only when it is not already playing,
 * then stop it under the same name. Building and cargo truck upgrade starts play a confirm sound
 * and a start sound 0.25 seconds apart through a coroutine.
 */
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.World;
using Obbenor.Game.Data;
using Obbenor.Game.Util;

namespace Obbenor.Game.Unity
{
    public class HomeSiteAudioManager : SceneAudioManager
    {
        /// <summary>
        /// Seconds DelayedSoundEffect waits between the confirm sound and the start sound.
        /// </summary>
        private const float DelayBetweenConfirmAndStart = 0.25f;

        /// <summary>
        /// Managers are resolved from the context on each access rather than stored.
        /// </summary>
        private Context context => MainContext.Instance;

        private BootstrapManager bootstrapManager => context.GetInstance<BootstrapManager>();
        private TimerManager timerManager =>  context.GetInstance<TimerManager>();
        private AudioManager audioManager => context.GetInstance<AudioManager>();
        private GameNotificationManager gameNotificationManager => context.GetInstance<GameNotificationManager>();
        private TaskManager taskManager => context.GetInstance<TaskManager>();
        private IStaticDataModel staticData => context.GetInstance<IStaticDataModel>();
        private LockManager lockManager => context.GetInstance<LockManager>();

        #region MonoBehaviour Methods

        protected void Start()
        {
            timerManager.OnTimerCompleted += PlayTimerCompletedSound;
            timerManager.OnTimerStarted += PlayTimerStartedSound;
            gameNotificationManager.PlayError += PlayErrorAlarm;
        }

        #endregion

        /// <summary>
        /// Because of the IsPlaying check, repeated calls don't restart the music. The Play call
        /// passes more arguments than the one in PlayRefugeePackBGM.
        /// </summary>
        public void PlayHomeSiteBGM()
        {
            var audioId = audioManager.GetAudioClipName(AudioDataType.BGM_Site_01);
            if (!audioManager.IsPlaying(audioId, name))
                audioManager.Play(CustomAudioSource.Type.BGM, audioId, name, true, true, 1);
        }

        /// <summary>
        /// Uses the same clip name and object name as PlayHomeSiteBGM, so it matches the instance
        /// that method started.
        /// </summary>
        public void StopHomeSiteBGM()
        {
            var audioId = audioManager.GetAudioClipName(AudioDataType.BGM_Site_01);
            audioManager.Stop(audioId, name);
        }

        /// <summary>
        /// Nature structures get the tree tap; decorations without the Nature tag play nothing;
        /// every other structure gets the building tap.
        /// </summary>
        public void PlaySelectStructureSound(Structure structure)
        {
            if (structure.HasTag(StructureTag.Nature))
            {
                PlaySoundEffect(AudioDataType.Tap_Tree);
            }
            else if (!structure.HasTag(StructureTag.Decoration))
            {
                PlaySoundEffect(AudioDataType.Tap_Building);
            }
        }

        public void PlayMovedStructureSound(bool valid)
        {
            if (valid)
            {
                PlaySoundEffect(AudioDataType.Move_Building_Right);
            }
            else
            {
                PlaySoundEffect(AudioDataType.Move_Building_Wrong);
            }
        }

        /// <summary>
        /// Gas, Supply, Diamond and ZChemical each have a collect sound, and any other currency
        /// plays nothing.
        /// </summary>
        public void PlayCollectingSound(Currency type)
        {
            if (type == Currency.Gas)
            {
                PlaySoundEffect(AudioDataType.Collect_Gas);
            }
            else if (type == Currency.Supply)
            {
                PlaySoundEffect(AudioDataType.Collect_Supply);
            }
            else if (type == Currency.Diamond)
            {
                PlaySoundEffect(AudioDataType.Collect_Diamond);
            }
            else if (type == Currency.ZChemical)
            {
                PlaySoundEffect(AudioDataType.Collect_ZChemicals);
            }
        }

        /// <summary>
        /// Unlike collection, only Gas, Supply and Diamond have an increase sound, so ZChemical and
        /// any other currency stay silent.
        /// </summary>
        public void PlayIncreaseResourcesSound(Currency type)
        {
            if (type == Currency.Gas)
            {
                PlaySoundEffect(AudioDataType.Increse_Gas);
            }
            else if (type == Currency.Supply)
            {
                PlaySoundEffect(AudioDataType.Increase_Supply);
            }
            else if (type == Currency.Diamond)
            {
                PlaySoundEffect(AudioDataType.Increase_Diamond);
            }
        }

        /// <summary>
        /// Instant timers play nothing, and neither do event types missing from the chain below,
        /// such as ObjectRemoval.
        /// </summary>
        public void PlayTimerStartedSound(TimerEvent timerEvent)
        {
            if (timerEvent.IsInstant)
                return;

            if (timerEvent.Type == TimerEvent.EventType.BuffEffect)
            {
                PlaySoundEffect(AudioDataType.Bunker_Protection);
            }
            else if (timerEvent.Type == TimerEvent.EventType.CargoTruckReinforce)
            {
                PlaySoundEffect(AudioDataType.Reinforce_Start);
            }
            else if (timerEvent.Type == TimerEvent.EventType.AbilityUpgrade)
            {
                PlaySoundEffect(AudioDataType.Research_Start);
            }
            //Check first if its a proper upgrade timer to play researching sfx
            else if (timerEvent.Type == TimerEvent.EventType.ZombieUpgrade)
            {
                // Silent when the target has no upgradable component, or when the component's base
                // entity name equals the target name; only other targets play the research sound.
                var targetOfEventName = timerEvent.TargetOfEvent;
                var upgradableData = staticData.GetFirstDataComponent<UpgradableComponent>(targetOfEventName,
                    errorOnFail: false);
                if (upgradableData == null)
                    return;

                if (upgradableData.EntityLevel.BaseEntityName != targetOfEventName)
                    PlaySoundEffect(AudioDataType.Research_Start);
            }
            else if (timerEvent.Type == TimerEvent.EventType.BuildingUpgrade ||
                     timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade)
            {
                // The coroutine runs on taskManager, so under Unity's rules it is tied to that
                // component's lifetime rather than this one's.
                taskManager.StartCoroutine(DelayedSoundEffect(timerEvent));
            }
        }

        /// <summary>
        /// At entity level 1 the confirm sound plays and the start sound follows 0.25 s later; at
        /// any other level only the start sound plays, after the same delay.
        /// </summary>
        System.Collections.IEnumerator DelayedSoundEffect(TimerEvent timerEvent)
        {
            if (lockManager.GetEntityLevel(timerEvent.TargetOfEvent) == 1)//check if it is the first time building when confirming the new building
                PlaySoundEffect(AudioDataType.Building_Confirm);

            yield return new WaitForSeconds(DelayBetweenConfirmAndStart);

            PlaySoundEffect(AudioDataType.Building_Start);
        }

        /// <summary>
        /// Unlike the start handler, this one does not skip instant timers. Reinforce_Finish is the
        /// only sound here that is given the building or truck id and a true flag.
        /// </summary>
        public void PlayTimerCompletedSound(TimerEvent timerEvent)
        {
            if (timerEvent.Type == TimerEvent.EventType.BuildingUpgrade)
            {
                PlaySoundEffect(AudioDataType.Upgrade_Building);
            }
            else if (timerEvent.Type == TimerEvent.EventType.ObjectRemoval)
            {
                PlaySoundEffect(AudioDataType.Remove_Tree);
            }
            else if (timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade)
            {
                PlaySoundEffect(AudioDataType.Upgrade_CargoTruck);
            }
            else if (timerEvent.Type == TimerEvent.EventType.CargoTruckReinforce)
            {
               PlaySoundEffect(AudioDataType.Reinforce_Finish, timerEvent.BuildingOrTruckId, true);
            }
            else if (timerEvent.Type == TimerEvent.EventType.AbilityUpgrade)
            {
               PlaySoundEffect(AudioDataType.Research_Finish);
            }
            //Check first if its a proper upgrade timer to play researching sfx
            else if (timerEvent.Type == TimerEvent.EventType.ZombieUpgrade)
            {
                // Same rule as at timer start: no component, or a target equal to its base entity
                // name, plays nothing.
                var targetOfEventName = timerEvent.TargetOfEvent;
                var upgradableData = staticData.GetFirstDataComponent<UpgradableComponent>(targetOfEventName,
                    errorOnFail: false);
                if (upgradableData == null)
                    return;

                if (upgradableData.EntityLevel.BaseEntityName != targetOfEventName)
                    PlaySoundEffect(AudioDataType.Research_Finish);
            }
        }

        public void PlayAssignmentPeople(bool assign)
        {
            if (assign)
                PlaySoundEffect(AudioDataType.Assign_People);
            else
                PlaySoundEffect(AudioDataType.Unassign_People);
        }

        public void PlayErrorAlarm()
        {
            PlaySoundEffect(AudioDataType.Error_Alarm);
        }

        /// <summary>
        /// Same play-only-if-not-playing rule as the site music, keyed by this object's name.
        /// </summary>
        public void PlayRefugeePackBGM()
        {
            var audioId = audioManager.GetAudioClipName(AudioDataType.BGM_Refugee_Pack);
            if (!audioManager.IsPlaying(audioId, name))
                audioManager.Play(CustomAudioSource.Type.BGM, audioId, name, true);
        }

        /// <summary>
        /// Stops the instance started by PlayRefugeePackBGM, matched by clip name and object name.
        /// </summary>
        public void StopRefugeePackBGM()
        {
            var audioId = audioManager.GetAudioClipName(AudioDataType.BGM_Refugee_Pack);
            audioManager.Stop(audioId, name);
        }

        /// <summary>
        /// Runs the base cleanup, then removes the three handlers added in Start.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            timerManager.OnTimerCompleted -= PlayTimerCompletedSound;
            timerManager.OnTimerStarted -= PlayTimerStartedSound;

            if(gameNotificationManager != null)
            {
                gameNotificationManager.PlayError -= PlayErrorAlarm;
            }
           
        }
    }
}
