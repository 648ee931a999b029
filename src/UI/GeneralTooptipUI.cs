using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// A tooltip box: its text, with the box resized to fit on request, shown, hidden, moved and
    /// animated.
    /// </summary>
    public class GeneralTooptipUI : MonoBehaviour
    {
        public Text Text;
        public ResizingUIByText Resizer;
        public Animator Animator;

        public void SetText(string text, bool resize = false)
        {
            Text.text = text;

            if (resize && Resizer != null)
            {
                Resizer.UpdateImage();
            }
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public bool GetActive()
        {
            return gameObject.activeSelf;
        }

        public void SetPosition(Vector3 position)
        {
            transform.position = position;
        }

        public void SetParent(Transform parent)
        {
            transform.SetParent(parent);
        }

        /// <summary>
        /// Starts the named state from its beginning, so opening an open tooltip replays it.
        /// </summary>
        public void PlayAnimation(string stateName)
        {
            if (Animator != null)
            {
                Animator.Play(stateName, 0, 0f);
            }
        }
    }
}
