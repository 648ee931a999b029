/*
 * Replaces a Text's content with a language's display name, using the text it had at Start as the
 * key for the localization manager.
 */
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Data;

namespace Obbenor.Game.Util
{
    public class UILanguageDisplayName : MonoBehaviour
    {
        public Text objectToTranslate = null;        
        private string initialText;

        private Context context { get { return UnityContext.Instance; } }

        private LocalizationManager localizationManager
        { get { return context.GetInstance<LocalizationManager>(); } }

        // Use this for initialization
        void Start()
        {
            // Captured once, so later Translate calls look up the authored key rather than the
            // display name written over it.
            this.initialText = this.objectToTranslate.text;
            Translate();
        }

        public void Translate()
        {
            LanguageData language = localizationManager.GetLanguage(this.initialText);
            if (language != null)
            {
                this.objectToTranslate.text = language.DisplayName;
            }
            else
            {
                // Unknown keys are shown with a leading # instead.
                this.objectToTranslate.text = "#" + this.objectToTranslate.text;
            }
        }
    }
}
