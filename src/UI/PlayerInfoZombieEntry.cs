/*
 * Fills the zombie section of the player profile with the user's zombies, ordered by their
 * IntConstantData value. A zombie is enabled when the user's highest-level cargo truck meets its
 * unlock requirement. A zombie with no required structure is always enabled; otherwise the truck's
 * level must reach the level of the first required structure. Zombies beyond the available entries
 * are logged as a warning and not shown.
 */
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using System.Collections.Generic;
using Obbenor.Game.Core;

namespace Obbenor.Game.UI
{
    public class PlayerInfoZombieEntry : MonoBehaviour
    {
        public ExpendedZombieEntry[] zombieEntries;

        #region Injection
        private static Context context { get { return MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        private LockManager lockManager { get { return context.GetInstance<LockManager>(); } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
        #endregion

        public void DisplayEntry(UserDataModel userData)
        {

            UpgradableComponent heavyTruckComponent = null;
            // Keeps the cargo truck with the highest level. Ties keep the earlier truck, and with
            // no trucks the value stays null.
            for (int i = 0; i < userData.CargoTrucks.Count; i++)
            {
                UpgradableComponent iteratingComponent = lockManager.GetCachedUpgradableComponent(userData.CargoTrucks[i].TruckName);
                if (heavyTruckComponent == null || iteratingComponent.EntityLevel.Level > heavyTruckComponent.EntityLevel.Level)
                {
                    heavyTruckComponent = iteratingComponent;
                }
            }

            List<IntConstantData> allZombieIntConstantDataList = userData.Zombies.ConvertAll(zombieName => staticData.GetFirstDataComponent<IntConstantData>(zombieName));
            // Sorted in ascending order of Value, so lower values take the earlier entries.
            allZombieIntConstantDataList.Sort(delegate (IntConstantData item1, IntConstantData item2)
            {
                return item1.Value - item2.Value;
            });

            for (int i = 0; i < allZombieIntConstantDataList.Count; i++)
            {
                bool isActive = false;
                AttackZombieData data = staticData.GetFirstDataComponent<AttackZombieData>(allZombieIntConstantDataList[i].EntityName);
                UpgradableComponent zombieComponent = lockManager.GetCachedUpgradableComponent(allZombieIntConstantDataList[i].EntityName);

                // Only the first required structure name is checked; an empty list means no
                // requirement.
                string heavyTruckUnlockRequirement = data.RequiredStructureNames.Count == 0 ? null : data.RequiredStructureNames[0];

                if (string.IsNullOrEmpty(heavyTruckUnlockRequirement))
                {
                    isActive = true;
                }
                else
                {
                    UpgradableComponent heavyTruckRequirement = lockManager.GetCachedUpgradableComponent(heavyTruckUnlockRequirement);
                    // Example: a best truck at level 3 against a requirement at level 2 enables
                    // the entry, and with no trucks the entry stays disabled.
                    isActive = heavyTruckComponent != null && heavyTruckComponent.EntityLevel.Level >= heavyTruckRequirement.EntityLevel.Level;
                }

                string iteratingZombieName = zombieComponent.EntityName;

                if (i < zombieEntries.Length)
                {
                    zombieEntries[i].DisplayZombieEntry(iteratingZombieName, -1);
                    zombieEntries[i].EnableEntry(isActive);
                }
                else
                {
                    logger.LogWarning("Lack of zombie entry!!");
                }
            }
        }
    }
}
