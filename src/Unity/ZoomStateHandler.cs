/*
 * On the first entry into the animator state it is attached to, it calls EnableUserControl on the
 * main camera's WorldCamera. The initiated flag makes later entries do nothing.
 */
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class ZoomStateHandler : StateMachineBehaviour
    {
        private bool initiated;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!initiated)
            {
                WorldCamera worldCam = Camera.main.GetComponent<WorldCamera>();
                worldCam.EnableUserControl(stateInfo);
                initiated = true;
            }
        }
    }
}
