/*
 * Fires the open trigger on its Animator each time the object is enabled; DoOpenAnimation lets
 * callers fire it again without re-enabling.
 */
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class UIOpenAnimation : MonoBehaviour
    {
        public Animator OpenAnimator;
        public string OpenAnimationTrigger = "Open";

        private void OnEnable()
        {
            DoOpenAnimation();            
        }

        public void DoOpenAnimation()
        {
            OpenAnimator.SetTrigger(OpenAnimationTrigger);
        }        
    }
}
