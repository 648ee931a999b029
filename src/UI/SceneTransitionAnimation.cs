/*
 * Plays the scene-change overlay. On Start it registers itself with SceneNavigationManager and
 * hides its root. The leave animation shows the root and zeroes the loading images.
 * OnLeaveSceneFinished hands control back to the manager and fades the images in. The enter
 * animation fades them out, and OnEnterSceneFinished hides the root again.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using Obbenor.Game.IOC;
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class SceneTransitionAnimation : MonoBehaviour
    {
        private const string SceneEnterTriggerName = "OnEnterScene";
        private const string SceneLeaveTriggerName = "OnLeaveScene";
        private const float LoadingImageFadeTime = 0.5f;
        private static Context context { get { return UnityContext.Instance; } }
        private SceneNavigationManager sceneNavigationManager { get { return context.GetInstance<SceneNavigationManager>(true); } }
        public Animator SceneTransitionAnimator;
        public List<SpriteRenderer> LoadingImages;
        public GameObject SceneTransitionRoot;
        public Text SceneTransitionText;
        bool fadingIn;

        protected void Start()
        {
            sceneNavigationManager.CurrentSceneTransitionAnimation = this;
            SceneTransitionRoot.SetActive(false);
        }

        public void PlayLeaveSceneAnimation(Scene previousScene, Scene nextScene)
        {
            SceneTransitionRoot.SetActive(true);
            SceneTransitionAnimator.SetTrigger(SceneLeaveTriggerName);
            SetImageAlphas(0.0f);
        }

        public void OnLeaveSceneFinished()
        {
            sceneNavigationManager.OnLeaveSceneAnimationFinished();
            StartCoroutine(FadeLoadingImages(true));
        }

        public void PlayEnterSceneAnimation(Scene previousScene, Scene nextScene)
        {
            // Unity can't start coroutines on an inactive object, so the whole enter animation is
            // skipped while this object is inactive.
            if (gameObject.activeInHierarchy)
            {
                SceneTransitionAnimator.SetTrigger(SceneEnterTriggerName);
                StartCoroutine(FadeLoadingImages(false));
            }
        }

        public void OnEnterSceneFinished()
        {
            sceneNavigationManager.FinishEnterSceneAnimation();
            SceneTransitionRoot.SetActive(false);
        }

        IEnumerator FadeLoadingImages(bool nowFadingIn)
        {
            fadingIn = nowFadingIn;
            // Always starts fully off or fully on, not from the current alpha. Each frame steps by
            // deltaTime / 0.5; at 0.02 s per frame that is 0.04, or about 25 frames.
            float currentAlpha = fadingIn ? 0.0f : 1.0f;

            while (true)
            {
                currentAlpha += (fadingIn ? 1.0f : -1.0f) * Time.deltaTime / LoadingImageFadeTime;
                SetImageAlphas(currentAlpha);

                if (fadingIn && currentAlpha >= 1.0f || !fadingIn && currentAlpha <= 0.0f)
                {
                    break;
                }

                yield return null;
            }
        }

        void SetImageAlphas(float alpha)
        {
            for (int i = 0; i < LoadingImages.Count; i++)
            {
                Color color = LoadingImages[i].color;
                // Clamped because the fade loop's last step can overshoot below 0 or above 1.
                color.a = Mathf.Clamp(alpha, 0.0f, 1.0f);
                LoadingImages[i].color = color;
            }

            Color textColor = SceneTransitionText.color;
            textColor.a = Mathf.Clamp(alpha, 0.0f, 1.0f);
            SceneTransitionText.color = textColor;
        }
    }
}
