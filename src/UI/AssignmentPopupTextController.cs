using System.Collections.Generic;
using System.Text;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using UnityEngine;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// Pops up, at the last given position, the bonuses that a newly assigned survivor brings, one
    /// line per ability, as the survivor info screen names and formats them.
    /// </summary>
    public class AssignmentPopupTextController
    {
        private GameObject popupPrefab;
        private Vector3 position;

        private static Context context { get { return MainContext.Instance; } }
        private UserRefugeeManager userRefugeeManager { get { return context.GetInstance<UserRefugeeManager>(); } }
        private AssignmentBonusManager assignmentBonusManager { get { return context.GetInstance<AssignmentBonusManager>(); } }

        /// <summary>
        /// The prefab holds a PopupTextUI.
        /// </summary>
        public AssignmentPopupTextController(GameObject popupPrefab)
        {
            this.popupPrefab = popupPrefab;
        }

        public void UpdatePosition(Vector3 position)
        {
            this.position = position;
        }

        /// <summary>
        /// Nothing pops up for a plain unassignment (no refugeeName) or for a survivor without
        /// bonuses; the popup destroys itself when it has played.
        /// </summary>
        public void Show(string refugeeName, string unassignRefugeeName, AssignmentUserData assignmentUserData)
        {
            if (string.IsNullOrEmpty(refugeeName))
            {
                return;
            }

            RefugeeData refugeeData = userRefugeeManager.GetRefugeeData(refugeeName, false);
            if (refugeeData == null)
            {
                return;
            }

            List<RefugeeAbilityData> abilityList = new List<RefugeeAbilityData>(refugeeData.AbilityList);
            abilityList.Sort((RefugeeAbilityData data1, RefugeeAbilityData data2) => (int)data1.Type - (int)data2.Type);

            StringBuilder text = new StringBuilder();
            for (int i = 0; i < abilityList.Count; i++)
            {
                if (Mathf.Approximately(abilityList[i].Value, 0f))
                {
                    continue;
                }

                if (text.Length > 0)
                {
                    text.Append('\n');
                }

                text.Append(assignmentBonusManager.GetBonusNameDescription(abilityList[i].Type));
                text.Append(' ');
                text.Append(assignmentBonusManager.GetBonusValueDescription(abilityList[i].Type, abilityList[i].Value));
            }

            if (text.Length == 0)
            {
                return;
            }

            GameObject popupObject = Object.Instantiate(popupPrefab, position, popupPrefab.transform.rotation);
            popupObject.GetComponent<PopupTextUI>().Initialize(text.ToString(), true);
        }
    }
}
