/*
 * Replaces the text of listed UI labels with localized strings, using each label's design-time
 * text as its lookup key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;

namespace Obbenor.Game.Util
{
    public class UITextTranslator : MonoBehaviour
    {
        public List<Text> objectsToTranslate = new List<Text>();

        private List<string> initialTexts = new List<string>();

        private Context context
        {
            get
            {
                return UnityContext.Instance;
            }
        }

        private LocalizationManager localizationManager
        {
            get
            {
                return context.GetInstance<LocalizationManager>(true);
            }
        }

        // Use this for initialization
        void Start()
        {
            // Keys are captured once, before the first translation, so later Translate calls look
            // up the original key rather than already translated text. The lists stay
            // index-aligned, so a label added after Start has no key.
            initialTexts = new List<string>(objectsToTranslate.Count);
            for (int i = 0; i < objectsToTranslate.Count; i++)
            {
                initialTexts.Add(objectsToTranslate[i].text);
            }
            Translate();
        }

        public void Translate()
        {
            for (int i = 0; i < objectsToTranslate.Count; i++)
            {
                objectsToTranslate[i].text = localizationManager.GetString(initialTexts[i]);
            }
        }
    }
}
