/*
 * Runs the boot sequence as a coroutine. It clears the main context, loads the persistent scene
 * additively and initializes the global manager, localization, the tip text and the progress bar.
 * It then waits for bootstrapping to finish and runs the queued loading events one at a time, each
 * to completion. Last, it unloads the progress bar, turns on the tutorial click blocker, and opens
 * the intro narrative for a newly created account or the home scene otherwise.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Network;
using Obbenor.Game.Tutorial;
using Obbenor.Game.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Obbenor.Game
{
    namespace Unity
    {
        public class LoadingManager : MonoBehaviour
        {
            private const string PersistentSceneName = "Persistent";

            public string DebugAlternativeDeviceId;
            public LoadingProgress LoadingObject;
            public Text TipsText;
            public List<string> Tips;
            public UnderAttackUI UnderAttackUI;
            public Text VersionText;
            public FadingScreenController BlackScreen;

            /// <summary>
            /// Events run in queue order, and each must report finished before the next one starts.
            /// </summary>
            Queue<ILoadingEvent> loadingEventQueue = new Queue<ILoadingEvent>();

            IEnumerator Start()
            {
                // Disable black screen, otherwise there's a flash
                BlackScreen.gameObject.SetActive(false);

                // The version label is filled in but kept hidden.
                VersionText.gameObject.SetActive(false);
                VersionText.text = Application.version;

                yield return StartCoroutine(Load());
            }

            public IEnumerator Load()
            {
                // The main context is cleared before the persistent scene loads.
                MainContext.Clear();

                SceneManager.LoadScene(PersistentSceneName, LoadSceneMode.Additive);

                // LoadScene finishes on the next frame, so this wait lets the persistent scene's
                // objects exist before they are used.
                yield return null;

                GlobalManager.Instance.Initialize();

                BootstrapManager bootstrapManger = UnityContext.Instance.GetInstance<BootstrapManager>();

                // Have to call this before accessing the anything in the loading screen,
                // if we need to have the translations there.
                LocalizationManager localizationManager = UnityContext.Instance.GetInstance<LocalizationManager>();
                // If localization cannot start this early, the tip label is hidden, though a tip
                // is still chosen below.
                if (!localizationManager.InitializeBeforeLoadingScreen())
                {
                    TipsText.gameObject.SetActive(false);
                }

                InitializeTipsText(localizationManager);

                LoadingObject.Init(localizationManager);

                // Wait until components are successfully initialized
                while (!bootstrapManger.IsBootstrapComplete())
                {
                    yield return null;
                }

                // Order: the forced update check, the under-attack screen and Game Center, then
                // news, but only if its popup has not been shown.
                loadingEventQueue.Enqueue(new ForceUpdateLoadingEvent());

                loadingEventQueue.Enqueue(UnderAttackUI);
                loadingEventQueue.Enqueue(new GameCenterLoadingEvent());

                if (!GlobalManager.Instance.GetIngameInformation().DisplayedNewsPopup)
                {
                    loadingEventQueue.Enqueue(new NewsLoadingEvent());
                }

                while (loadingEventQueue.Count > 0)
                {
                    ILoadingEvent loadingEvent = loadingEventQueue.Dequeue();

                    loadingEvent.StartEvent();

                    // Each unfinished event is polled once per frame, and an event that never
                    // finishes keeps the loading screen up.
                    while (!loadingEvent.IsEventFinish())
                    {
                        yield return null;
                    }
                }

                LoadingObject.Unload();

                TutorialManager tutorialManager = UnityContext.Instance.GetInstance<TutorialManager>();
                tutorialManager.ClickBlocker.SetActive(true);

                NetworkManager networkManager = MainContext.Instance.GetInstance<NetworkManager>();

                // A newly created account goes to the intro narrative; any other sign-in result
                // goes to the home scene behind the black screen.
                if (networkManager.LastSignInResult == SignInPlayerCommand.Result.Created)
                {
                    SceneNavigationManager sceneNavigationManager = MainContext.Instance.GetInstance<SceneNavigationManager>();
                    sceneNavigationManager.LoadScene(UI.Scene.Intro_Narrative);
                }
                else
                {
                    SceneNavigationManager sceneNavigationManager = MainContext.Instance.GetInstance<SceneNavigationManager>();
                    BlackScreen.Initialize();
                    sceneNavigationManager.LoadScene(UI.Scene.Home);
                }
            }

            private void InitializeTipsText(LocalizationManager localizationManager)
            {
                System.Random rand = new System.Random();
                if (TipsText != null)
                {
                    // A random entry from Tips is used as a localization key.
                    TipsText.text = localizationManager.GetString(Tips[rand.Next(Tips.Count)]);
                }
                else
                {
                    UnityEngine.Debug.unityLogger.LogWarning("Missing", "TipsText is null");
                }
            }
        }
    }
}
