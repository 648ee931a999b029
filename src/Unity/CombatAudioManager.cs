/*
 * Five clips are loaded in Start and unloaded in OnDestroy under the same fixed names, and those
 * names tie loading, playing and unloading together. Music goes through PlayBGM, which first stops
 * this component's current tune, then either keeps the returned source or, when AudioManager
 * returns none, stores the name as pending for OnClipLoaded to retry. TriggerFadeOut only arms the
 * fade; Update lowers the volume each frame and finishes with StopCombatBGM. Result and star
 * jingles are one-shots and leave the music state alone.
 */
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// Combat music and jingles, played through the AudioManager. The combat's own clips are
    /// loaded when the combat scene starts and unloaded with it; music asked for before its clip
    /// has loaded starts when the clip arrives.
    /// </summary>
    public class CombatAudioManager : SceneAudioManager
    {
        /// <summary>
        /// These names are the keys in AudioManager, used by LoadClip, the play calls and OnDestroy
        /// alike.
        /// </summary>
        private const string PreviewBGMName = "Combat_Preview_BGM";
        private const string BattleBGMName = "Combat_Battle_BGM";
        private const string WinSoundName = "Combat_Win";
        private const string LoseSoundName = "Combat_Lose";
        private const string IncreaseStarSoundName = "Combat_Increase_Star";

        public AssetLink PreviewBGM;
        public AssetLink BattleBGM;
        public AssetLink WinSound;
        public AssetLink LoseSound;
        public AssetLink IncreaseStarSound;

        /// <summary>
        /// Seconds that TriggerFadeOut takes to silence the music.
        /// </summary>
        public float FadeOutTime = 1f;

        /// <summary>
        /// After PlayBGM exactly one of playingBGMName and pendingBGMName is set; StopCombatBGM
        /// clears both.
        /// </summary>
        private string playingBGMName;
        private CustomAudioSource playingBGM;
        private string pendingBGMName;

        /// <summary>
        /// Fade state, armed by TriggerFadeOut and read by Update.
        /// </summary>
        private bool fadingOut;
        private float fadeOutTimer;
        private float fadeStartVolume;

        private static Context context { get { return MainContext.Instance; } }
        private AudioManager audioManager { get { return context.GetInstance<AudioManager>(); } }

        protected void Start()
        {
            LoadClip(PreviewBGM, PreviewBGMName);
            LoadClip(BattleBGM, BattleBGMName);
            LoadClip(WinSound, WinSoundName);
            LoadClip(LoseSound, LoseSoundName);
            LoadClip(IncreaseStarSound, IncreaseStarSoundName);
        }

        protected void Update()
        {
            if (!fadingOut)
            {
                return;
            }

            // Example: FadeOutTime 1 and start volume 0.8 give volume 0.6 after 0.25 s. With
            // FadeOutTime 0 or less the first frame stops the music, so the division below is
            // never reached.
            fadeOutTimer += Time.deltaTime;
            if (fadeOutTimer >= FadeOutTime)
            {
                StopCombatBGM();
                return;
            }

            playingBGM.volume = Mathf.Lerp(fadeStartVolume, 0f, fadeOutTimer / FadeOutTime);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The music is stopped before its clip is unloaded.
            StopCombatBGM();
            audioManager.UnloadAudioClip(PreviewBGMName);
            audioManager.UnloadAudioClip(BattleBGMName);
            audioManager.UnloadAudioClip(WinSoundName);
            audioManager.UnloadAudioClip(LoseSoundName);
            audioManager.UnloadAudioClip(IncreaseStarSoundName);
        }

        public void PlayPreviewOpponentBGM()
        {
            PlayBGM(PreviewBGMName);
        }

        public void PlayBattleOpponentBGM()
        {
            PlayBGM(BattleBGMName);
        }

        /// <summary>
        /// Stops both combat tunes, a fade in progress included.
        /// </summary>
        public void StopCombatBGM()
        {
            fadingOut = false;
            // Clearing the pending name keeps a clip that finishes loading later from starting the
            // music again.
            pendingBGMName = null;

            if (playingBGMName != null)
            {
                audioManager.Stop(playingBGMName, name);
            }

            playingBGMName = null;
            playingBGM = null;
        }

        /// <summary>
        /// Music that is not playing yet is simply dropped.
        /// </summary>
        public void TriggerFadeOut()
        {
            pendingBGMName = null;

            // A second trigger during a fade returns here, so the timer and start volume are not
            // reset.
            if (playingBGM == null || fadingOut)
            {
                return;
            }

            fadingOut = true;
            fadeOutTimer = 0f;
            fadeStartVolume = playingBGM.volume;
        }

        public void PlayBattleResultSound(bool isWin)
        {
            // The GameObject's name is passed as the owner id, as in the other AudioManager calls
            // here.
            audioManager.PlayOneShot(CustomAudioSource.Type.Effect, isWin ? WinSoundName : LoseSoundName, 1f, name);
        }

        public void PlayIncreaseStar()
        {
            audioManager.PlayOneShot(CustomAudioSource.Type.Effect, IncreaseStarSoundName, 1f, name);
        }

        public void PlaySkillActivation(AudioDataType activeSound)
        {
            PlaySoundEffect(activeSound);
        }

        private void PlayBGM(string clipName)
        {
            StopCombatBGM();

            // A null source leaves the name pending until its clip is loaded.
            playingBGM = audioManager.Play(CustomAudioSource.Type.BGM, clipName, name, true);
            if (playingBGM != null)
            {
                playingBGMName = clipName;
            }
            else
            {
                pendingBGMName = clipName;
            }
        }

        private void LoadClip(AssetLink clipAsset, string clipName)
        {
            // An unset link is skipped, so no load callback comes for that name.
            if (clipAsset == null || clipAsset.IsNull())
            {
                return;
            }

            audioManager.LoadAudioClip(clipAsset, clipName, OnClipLoaded);
        }

        private void OnClipLoaded(string clipName)
        {
            // Only a load matching the pending name restarts the music; other clips finishing load
            // are ignored.
            if (clipName != null && clipName == pendingBGMName)
            {
                // PlayBGM clears the pending name through StopCombatBGM and sets it again if Play
                // still returns null.
                PlayBGM(clipName);
            }
        }
    }
}
