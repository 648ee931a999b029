/*
 * Shows a line of popup text and, if asked at initialization, destroys its own game object when
 * OnFinish is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class PopupTextUI : MonoBehaviour
    {
        public Text Context;

        private bool doDestroy = false;

        public void Initialize(string text, bool destroyAfterFinish = false)
        {
            Context.text = text;
            doDestroy = destroyAfterFinish;
        }

        public void OnFinish()
        {
            // When the flag is not set, OnFinish leaves the object in place.
            if (doDestroy)
            {
                Destroy(gameObject);
            }
        }
    }
}
