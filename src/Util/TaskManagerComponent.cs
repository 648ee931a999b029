/*
 * Empty MonoBehaviour; TaskManager runs the coroutines it starts on an instance of it.
 */
using UnityEngine;

namespace Obbenor.Game.Util
{
    public class TaskManagerComponent : MonoBehaviour
    {
    }
}
