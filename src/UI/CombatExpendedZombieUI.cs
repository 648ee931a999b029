/*
 * Lists each deployed unit record as an entry showing its type and count, and widens the
 * background by a fixed amount per entry; an empty list hides the panel instead.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class CombatExpendedZombieUI : MonoBehaviour
    {
        public GameObject UIObject;

        public GameObject ExpendedZombieEntryPrefab;
        public RectTransform ExpendedZombieListTransform;
        public RectTransform BackgroundTransform;

        public float BackgroundWidthPerSlot;
        public float DefaultBackgroundWidth;

        public void DisplayExpendedZombie(List<DeployedUnitRecord> deployedUnitList)
        {
            if (deployedUnitList.Count == 0)
            {
                UIObject.gameObject.SetActive(false);

                return;
            }

            int count = deployedUnitList.Count;

            for (int i = 0; i < count; i++)
            {
                GameObject eachEntry = Instantiate(ExpendedZombieEntryPrefab, ExpendedZombieListTransform);
                // Position and scale are reset so each entry starts at the parent's origin at unit
                // scale.
                eachEntry.transform.localPosition = Vector3.zero;
                eachEntry.transform.localScale = Vector3.one;

                ExpendedZombieEntry behaviour = eachEntry.GetComponent<ExpendedZombieEntry>();
                behaviour.DisplayZombieEntry(deployedUnitList[i].ZombieType, deployedUnitList[i].Count);
            }

            Vector2 backgroundSize = BackgroundTransform.sizeDelta;
            // With a default width of 100 and 80 per slot, three entries give 340.
            backgroundSize.x = DefaultBackgroundWidth + (BackgroundWidthPerSlot * count);
            BackgroundTransform.sizeDelta = backgroundSize;
        }
    }
}
