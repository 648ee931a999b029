/*
 * Starts the intro background music when the object starts. It plays at once if DelayInSeconds is
 * zero or less, and otherwise a coroutine plays it after that many seconds.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using System.Collections;
using UnityEngine;

namespace Obbenor.Game
{
    namespace Unity
    {
        public class IntroStartBGM : MonoBehaviour
        {
            private static Context context { get { return MainContext.Instance; } }
            private AudioManager audioManager { get { return context.GetInstance<AudioManager>(); } }

            public float DelayInSeconds;

            void Start()
            {
                if (DelayInSeconds <= 0)
                {
                    PlayIntroBGM();
                }
                else
                {
                    StartCoroutine(PlayWithDelay(DelayInSeconds));
                }
            }

            void PlayIntroBGM()
            {
                string bgmAudioClipName = audioManager.GetAudioClipName(AudioDataType.BGM_Intro);
                // Playing is skipped when the clip is already playing under this object's name, so
                // starting again does not layer a second copy.
                if (!audioManager.IsPlaying(bgmAudioClipName, name))
                {
                    audioManager.Play(CustomAudioSource.Type.BGM, bgmAudioClipName, name);
                }
            }

            IEnumerator PlayWithDelay(float seconds)
            {
                yield return new WaitForSeconds(DelayInSeconds);
                PlayIntroBGM();
            }
        }
    }
}
