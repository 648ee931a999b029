using UnityEngine;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// Marks the point on a model or UI entry where effects are placed.
    /// </summary>
    public class EffectSocket : MonoBehaviour
    {
    }
}
