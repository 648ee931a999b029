using System;
using UnityEngine.EventSystems;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// Pointer event of a people entry: the entry and the pointer data go to the listeners.
    /// </summary>
    [Serializable]
    public class AssignmentDragEvent : UnityEngine.Events.UnityEvent<PeopleAssignmentEntry, PointerEventData>
    {
    }
}
