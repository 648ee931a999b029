/*
 * Holds the assignee label and the assign and unassign buttons for one slot; it has no behaviour
 * of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class SingleAssignmentSlotEntry : MonoBehaviour
    {
        public Text AssigneeDescription;
        public Button AssignButton;
        public Button UnassignButton;
    }
}
