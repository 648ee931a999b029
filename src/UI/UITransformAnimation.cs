/*
 * Applies named sets of instant transform changes to UI elements; each element can set an anchored
 * position, a local scale and an active state. PlayAnimation picks the Normal, Highlighted or
 * Pressed list by name and applies its elements in order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    [System.Serializable]
    public class UIAnimationElement
    {
        public RectTransform TargetUI;

        public bool PositionAnimation = false;
        /// <summary>
        /// Only x and y are used, since the Vector3 converts to the Vector2 anchoredPosition.
        /// </summary>
        public Vector3 Position;

        public bool ScaleAnimation = false;
        public Vector3 Scale;

        public bool ActiveAnimation = false;
        public bool ActiveTarget = false;
    }

    public class UITransformAnimation : MonoBehaviour
    {
        [Header("Normal")] private const string NormalAnimationName = "Normal";
        public List<UIAnimationElement> NormalAnimation;

        [Header("Highlighted")] private const string HighlightedAnimationName = "Highlighted";
        public List<UIAnimationElement> HighlightedAnimation;

        [Header("Pressed")] private const string PressedAnimationName = "Pressed";
        public List<UIAnimationElement> PressedAnimation;

        public void PlayAnimation(string name)
        {
            // Any other name is ignored.
            if(name == NormalAnimationName)
            {
                PlayAnimation(NormalAnimation);
            }
            else if(name == HighlightedAnimationName)
            {
                PlayAnimation(HighlightedAnimation);
            }
            else if(name == PressedAnimationName)
            {
                PlayAnimation(PressedAnimation);
            }
        }

        private void PlayAnimation(List<UIAnimationElement> animation)
        {
            // Changes apply at once with no interpolation; when two elements target the same
            // transform, the later one wins.
            for (int i = 0; i < animation.Count; i++)
            {
                var elem = animation[i];

                if (elem.PositionAnimation)
                {
                    elem.TargetUI.anchoredPosition = elem.Position;
                }

                if (elem.ScaleAnimation)
                {
                    elem.TargetUI.localScale = elem.Scale;
                }

                if (elem.ActiveAnimation)
                {
                    // Runs after position and scale, so those are set even on an element that is
                    // being hidden.
                    elem.TargetUI.gameObject.SetActive(elem.ActiveTarget);
                }
            }
        }
    }
}
