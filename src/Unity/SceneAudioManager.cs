/*
 * Plays scene sound effects through the context's AudioManager, gated by sound group: a call is
 * dropped unless its group, Default if omitted, equals allowedSoundGroup. The public overload
 * fires a one-shot tagged with this object's name. The protected overload starts a play under a
 * caller-given id and can hold an audio type to one instance, either by stopping earlier plays
 * first or by skipping when one is already playing.
 */
using System;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// Responds to all the audio events 
    /// </summary>
    public class SceneAudioManager : UnitySingleton
    {
        public enum SoundGroups
        {
            Default,
            Refugee_Pack,
        }

        public SoundGroups allowedSoundGroup;

        private static Context context { get { return MainContext.Instance; } }
        private AudioManager audioManager { get { return context.GetInstance<AudioManager>(); } }

        public void PlaySoundEffect(AudioDataType audioType, SoundGroups group = SoundGroups.Default)
        {
            if (allowedSoundGroup != group)
                return;
            
            audioManager.PlayOneShot(CustomAudioSource.Type.Effect, audioType, 1, this.name);
        }
        
        protected void PlaySoundEffect(AudioDataType audioType, string objectId, bool allowOnlySinglePlay = false, bool stopPreviousPlay = false, SoundGroups group = SoundGroups.Default)
        {
            if (allowedSoundGroup != group)
                return;
            
            var playAudio = true;
            if (allowOnlySinglePlay)
            {
                if (stopPreviousPlay)
                {
                    audioManager.StopAll(audioType);
                }
                else if (audioManager.IsPlaying(audioType))
                {
                    playAudio = false;
                }
            }

            if (playAudio)
            {
                audioManager.Play(CustomAudioSource.Type.Effect, audioType, objectId);
            }
        }

        /// <summary>
        /// This uses the Default group, so an instance set to Refugee_Pack plays nothing here.
        /// </summary>
        public void PlayGeneralButtonSound()
        {
            PlaySoundEffect(AudioDataType.Tap_Icon); // play tap_icon sound
        }
    }
}
