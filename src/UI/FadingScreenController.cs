/*
 * Covers a scene change with a full-screen image that fades from opaque to transparent over 0.7
 * seconds, then destroys itself. Initialize keeps the object across scene loads and waits for the
 * next scene load. That load activates the object and records the start time, which Update uses to
 * interpolate the image alpha.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class FadingScreenController : MonoBehaviour
    {
        public Image Screen;

        private const float FadeOutTime = 0.7f;

        private float fadeOutStartTime;

        private void Update()
        {
            // Destroys the object once the full fade time has passed since the start.
            if (Time.time - fadeOutStartTime >= FadeOutTime)
            {
                Destroy(this.gameObject);
                return;
            }

            // Example: 0.35 s after the start the interpolant is 0.5, so the alpha is 0.5.
            float interpolant = (Time.time - fadeOutStartTime) / FadeOutTime;

            Color color = Screen.color;
            color.a = Mathf.Lerp(1f, 0f, interpolant);
            Screen.color = color;
        }

        public void Initialize()
        {
            DontDestroyOnLoad(this.gameObject);
            // The handler only runs after a later scene load, so Initialize has to be called
            // before that load starts.
            SceneManager.sceneLoaded += StartBlackScreenAnimation;
        }

        private void StartBlackScreenAnimation(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
        {
            this.gameObject.SetActive(true);
            // Unsubscribes right away, so the fade only starts on the first scene load after
            // Initialize.
            SceneManager.sceneLoaded -= StartBlackScreenAnimation;
            fadeOutStartTime = Time.time;
        }
    }
}
