/*
 * Shows an arrival summary by filling one grade row per info record, hiding the unused rows, and
 * then resizing the background to match.
 */
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class BuildingInfoTextUIForQS : MonoBehaviour
    {
        public GameObject ComponentObject;
        public BackgroundResizer BackgroundResizer;
        public BuildingInfoQSEntry[] GradeArray;

        public virtual void SetActive(bool active)
        {
            if (ComponentObject.activeSelf != active)
            {
                ComponentObject.SetActive(active);
            }
        }

        public bool GetActiveSelf()
        {
            return ComponentObject.activeSelf;
        }

        public void SetValue(ArrivalRefugeeInfoData arrivalInfoData)
        {
            // Records beyond the array length are skipped; with 2 records and 4 rows, rows 0 and 1
            // are filled and rows 2 and 3 are hidden.
            for (int i = 0; i < arrivalInfoData.InfoList.Count; i++)
            {
                if (i < GradeArray.Length)
                {
                    GradeArray[i].SetValue(arrivalInfoData.InfoList[i]);
                    GradeArray[i].gameObject.SetActive(true);
                }
            }
            for (int i = arrivalInfoData.InfoList.Count; i < GradeArray.Length; i++)
            {
                GradeArray[i].gameObject.SetActive(false);
            }
            // Resizing runs after the rows are shown or hidden.
            BackgroundResizer.SetSize();
        }
    }
}
