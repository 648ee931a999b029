using UnityEngine;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// Marks a door of a building model; its Animator sits on the parent object.
    /// </summary>
    public class Door : MonoBehaviour
    {
        public bool IsFront;
    }
}
