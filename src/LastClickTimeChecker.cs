/*
 * Runs the check for a newly begun touch every frame, keeping LastClickTime current while this
 * object exists.
 */
using UnityEngine;

namespace Obbenor.Game
{
    namespace Unity
    {
        public class LastClickTimeChecker : MonoBehaviour
        {
            void Update()
            {
                InputAuxiliary.UpdateClickTime();
            }
        }
    }
}
