/*
 * Runs scene changes as a staged sequence. LoadScene starts the leave animation on the registered
 * SceneTransitionAnimation, whose completion calls OnLeaveSceneAnimationFinished. Queued
 * PreSceneChangeActions then run one at a time, each continuing the chain through
 * NotifyPreSceneChangeStepComplete, and the Unity scene loads once the queue is empty. In the new
 * scene, OnSceneStarted and the pending-task counter decide when to play the enter animation, fire
 * tutorial triggers and raise OnSceneEnter. previousScene and sceneToLoad are shared by all steps
 * and also decide whether a transition is shown.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine.Events;
using Obbenor.Game.IOC;
using UnityEngine.SceneManagement;
using Obbenor.Game.Assets;
using Obbenor.Game.Tutorial;
using Obbenor.Game.UI;
using UnityEngine;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using Obbenor.Game.Core;

namespace Obbenor.Game.UI
{
    public class SceneNavigationManager : ISingleton
    {
        private static Context context { get { return MainContext.Instance; } }
        private TutorialManager tutorialManager { get { return context.GetInstance<TutorialManager>(true); } }
        private AudioManager audioManager { get {return context.GetInstance<AudioManager>(true);} }
        private CombatModel combatModel { get { return context.GetInstance<CombatModel>(true); } }
        private AssetLoader assetLoader { get { return context.GetInstance<AssetLoader>(true); } }

        /// <summary>
        /// Set by SceneTransitionAnimation.Start. While null, LoadScene skips the animation and
        /// changes scene immediately.
        /// </summary>
        public SceneTransitionAnimation CurrentSceneTransitionAnimation { get; set; }
        public Action<Scene> OnSceneEnter;

        private Scene sceneToLoad;
        private bool isLoadingScene = false;
        /// <summary>
        /// Gate for scene entry. Pending tasks raise it and completed tasks lower it; the enter
        /// logic runs only at 0. It is reset before each load.
        /// </summary>
        private int postSceneChangeTasksPending;
        private Scene previousScene;

        /// <summary>
        /// Each action must call NotifyPreSceneChangeStepComplete when done, or the load never
        /// moves past it.
        /// </summary>
        public Queue<Action> PreSceneChangeActions = new Queue<Action>();

        /// <summary>
        /// Leaving any of these scenes skips the transition animation.
        /// </summary>
        private List<Scene> noTransitionFromScenes = new List<Scene>()
        {
            Scene.None, Scene.Loading, Scene.Intro, Scene.Intro_Narrative
        };

        public Scene GetSceneFromName(string sceneName)
        {
            // Enum.Parse throws ArgumentException for a name that matches no Scene value.
            return (Scene)Enum.Parse(typeof(Scene), sceneName);
        }

        public void LoadScene(Scene sceneToLoad)
        {
            audioManager.StopByType(CustomAudioSource.Type.Effect);
            // A new request while a load is already running cancels it. That clears the pending
            // actions, replays the enter animation and sets the target back to the scene in use.
            if (isLoadingScene)
            {
                CancelSceneLoading();
            }

            // previousScene takes the last target, which is the current scene once a load has
            // finished; IsShowingTransition checks it.
            previousScene = this.sceneToLoad;
            this.sceneToLoad = sceneToLoad;

            isLoadingScene = true;

            if (CurrentSceneTransitionAnimation != null && IsShowingTransition())
            {
                // Transition text appears only when entering a PvP mission that is neither a
                // replay nor a revenge attack.
                bool showTransitionText = sceneToLoad == Scene.Mission && combatModel.IsPvp() && !combatModel.IsReplay && !combatModel.AttackIsRevenge;
                CurrentSceneTransitionAnimation.SceneTransitionText.gameObject.SetActive(showTransitionText);
                CurrentSceneTransitionAnimation.PlayLeaveSceneAnimation(previousScene, sceneToLoad);
            }
            else
            {
                // Just load the scene immediately if the transition object is not here
                ExecuteSceneChange();
            }
        }

        public void ForceLoadScene(Scene newSceneToLoad)
        {
            audioManager.StopByType(CustomAudioSource.Type.Effect);
            // Both fields are set to the new scene, so the enter animation and IsShowingTransition
            // treat the change as coming from the target itself.
            previousScene = newSceneToLoad;
            sceneToLoad = newSceneToLoad;
            if (isLoadingScene && CurrentSceneTransitionAnimation != null)
            {
                CurrentSceneTransitionAnimation.PlayEnterSceneAnimation(previousScene, sceneToLoad);
            }

            ExecuteSceneChange();
        }

        public void CancelSceneLoading()
        {
            PreSceneChangeActions.Clear();
            isLoadingScene = false;
            sceneToLoad = previousScene;

            if (CurrentSceneTransitionAnimation != null)
            {
                CurrentSceneTransitionAnimation.PlayEnterSceneAnimation(previousScene, sceneToLoad);
            }
        }

        public bool IsLoadingScene()
        {
            return isLoadingScene;
        }

        public void OnLeaveSceneAnimationFinished()
        {
            ExecutePreChangeSceneActions();
        }

        private void ExecutePreChangeSceneActions()
        {
            // Runs one action per call; the next runs only when NotifyPreSceneChangeStepComplete
            // comes back here.
            if (PreSceneChangeActions.Count > 0)
            {
                Action action = PreSceneChangeActions.Dequeue();
                action();
            }
            else
            {
                ExecuteSceneChange();
            }
        }

        public void NotifyPreSceneChangeStepComplete()
        {
            ExecutePreChangeSceneActions();
        }

        void ExecuteSceneChange()
        {
            // Pending actions and the task counter are cleared before loading, so nothing left
            // over carries into the next scene.
            PreSceneChangeActions.Clear();
            isLoadingScene = false;
            postSceneChangeTasksPending = 0;
            assetLoader.ClearCache();
            
            if (CurrentSceneTransitionAnimation != null && CurrentSceneTransitionAnimation.gameObject.activeInHierarchy)
            {
                CurrentSceneTransitionAnimation.StartCoroutine(HandleSceneLoadingAsync());
            }
            else
            {
                // Do not use asynchronous scene load as it's fast enough & causes issues in legacy devices(ex. Mi Tab 2)
                // CurrentSceneTransitionAnimation may not exist when this scene change execution is initiated from splash scene 
                SceneManager.LoadScene(sceneToLoad.ToString());
            }
        }

        IEnumerator HandleSceneLoadingAsync()
        {
            // Unused assets are unloaded and garbage collected before the async load starts.
            AsyncOperation unloadAssets = Resources.UnloadUnusedAssets();
            yield return unloadAssets;
            System.GC.Collect();
            SceneManager.LoadSceneAsync(sceneToLoad.ToString());
        }

        public void OnSceneStarted()
        {
            CheckReadyToEnterScene();
        }

        public void NotifySceneEnterTaskPending()
        {
            postSceneChangeTasksPending++;
        }

        public void NotifySceneEnterTaskComplete()
        {
            postSceneChangeTasksPending--;
            CheckReadyToEnterScene();
        }

        void CheckReadyToEnterScene()
        {
            // Runs on scene start and after each completed task. With no tasks registered, entry
            // happens directly from OnSceneStarted.
            if (postSceneChangeTasksPending == 0)
            {
                if (IsShowingTransition())
                {
                    CurrentSceneTransitionAnimation.PlayEnterSceneAnimation(previousScene, sceneToLoad);
                }
                switch (sceneToLoad)
                {
                    case Scene.Home:
                        tutorialManager.OnTrigger(TutorialManager.TutorialTrigger.HomeSceneStarted);
                        break;
                    case Scene.Mission:
                        tutorialManager.OnTrigger(TutorialManager.TutorialTrigger.CombatSceneStarted);
                        break;
                }
                if (OnSceneEnter != null)
                {
                    OnSceneEnter(sceneToLoad);
                }
            }
        }

        public bool IsShowingTransition()
        {
            // Depends only on previousScene, so it answers for the scene being left, not the
            // target.
            return !noTransitionFromScenes.Contains(previousScene);
        }

        public Scene GetSceneToLoad()
        {
            return sceneToLoad;
        }

        public Scene GetPreviousScene()
        {
            return previousScene;
        }

        public void FinishEnterSceneAnimation()
        {
        }
    }
}
