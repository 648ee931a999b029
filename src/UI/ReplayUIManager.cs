/*
 * Drives the replay HUD. It fills the attacker header and the zombie spawn slots from
 * CombatModel's attacker data. It tracks plundered resources by comparing the world's remaining
 * structure resources against a baseline. It passes speed and pause button presses to
 * SimulationManager. UpdateResourceView(true) must run before any UpdateResourceView(false) or
 * DisplayResult call, because the cached baseline fields are set only on that path. The HUD
 * counters and the result screen both read the same current and cached totals.
 */
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class ReplayUIManager : MonoBehaviour
    {
        private const string NormalSpeedText = "1x";
        private const string FastSpeedText = "2x";
        
        private static Context context { get { return MainContext.Instance; } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(true); } }
        private CombatUIManager combatUIManager { get { return context.GetInstance<CombatUIManager>(true); } }
        private CombatModel combatModel { get { return context.GetInstance<CombatModel>(true); } }
        private WorldEngine worldEngine { get { return context.GetInstance<WorldEngine>(true); } }
        private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(true); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(true); } }
        private SimulationManager simulationManager { get { return context.GetInstance<SimulationManager>(true);} }
        private TimerManager timerManager { get { return context.GetInstance<TimerManager>(true);} }
        
        public Text AttackerNameText;
        public Text AttackerTrophiesText;
        public LeagueTrophyUI TrophyIcon;
        public CombatPlunderedResourceUI AttackResourceUI;
        public ZombieSpawnPanel SpawnedZombiePanel;
        public ReplayResultScreenUI ReplayResultScreen;
        public Text SpeedButtonText;
        public GameObject PauseButtonPauseImage;
        public GameObject PauseButtonPlayImage;

        /// <summary>
        /// Baseline totals, captured only when UpdateResourceView runs with initializing true.
        /// Until then they stay at 0, so a plundered amount comes out negative: 0 - 500 gives -500.
        /// </summary>
        private float cachedPlunderableGas;
        private float cachedPlunderableSupply;
        private float cachedPlunderableZChemical;

        /// <summary>
        /// Recomputed from scratch on each UpdateResourceView call. DisplayResult reads them right
        /// after refreshing.
        /// </summary>
        private float currentLeftGas;
        private float currentLeftSupply;
        private float currentLeftZChemical;
        private const string TimerReplayFormat = "replay_ends_in";

        public void InitializeHUD()
        {
            AttackerNameText.text = combatModel.AttackerData.Name;
            AttackerTrophiesText.text = combatModel.AttackerData.Trophy.ToString();
            TrophyIcon.DisplayUI (combatModel.AttackerData);
        }

        /// <summary>
        /// Fills slots in list order with cargo trucks that carry passengers and are not upgrading,
        /// up to the slot count. Empty or upgrading trucks take no slot.
        /// </summary>
        public void InitializeButtonPanels()
        {
            int panelCount = 0;

            for (int i = 0; i < combatModel.AttackerData.CargoTrucks.Count; i++)
            {
                CargoTruckUserData cargoTruck = combatModel.AttackerData.CargoTrucks[i];
                if (cargoTruck.PassengerCount > 0 && !timerManager.IsCargoTruckUpgrading(combatModel.AttackerData, cargoTruck.Id) && panelCount < SpawnedZombiePanel.ZombieList.Length)
                {
                    SpawnedZombiePanel.ZombieList[panelCount].Initialize(
                        cargoTruck.Id,
                        cargoTruck.TruckName,
                        cargoTruck.PassengerType,
                        cargoTruck.PassengerCount,
                        null);
                    ++panelCount;
                } else if (panelCount >= SpawnedZombiePanel.ZombieList.Length)
                {
                    logger.LogWarning("Cargo truck count is over the spawn slot count!! : " + cargoTruck.PassengerType);
                }
            }

            GridLayoutGroup layoutGroup = SpawnedZombiePanel.GetComponent<GridLayoutGroup>();
            // A missing GridLayoutGroup is only logged; the unused slots below are still hidden.
            if (layoutGroup != null) { layoutGroup.startCorner = GridLayoutGroup.Corner.LowerLeft; }
            else { logger.LogError("Not able to find gridlayout"); }

            // Slots from panelCount to the end get no truck and are hidden. For example, 5 slots
            // and 2 qualifying trucks hide slots 2 to 4.
            for (int i = panelCount; i < SpawnedZombiePanel.ZombieList.Length; i++)
            {
                SpawnedZombiePanel.ZombieList[i].SetActive(false);
            }
        }

        public void StartCombat()
        {
            combatUIManager.TimerTitleText.text = localizationManager.GetString(TimerReplayFormat);
        }

        public void UpdateResourceView(bool initializing)
        {
            var structures = worldEngine.World.GetStructures();

            // The totals are zeroed first, so each call is a full recount over the structure
            // enumerator, not an increment.
            currentLeftGas = 0.0f;
            currentLeftSupply = 0.0f;
            currentLeftZChemical = 0.0f;

            while (structures.MoveNext())
            {
                for (int j = 0; j < structures.Current.ContainedResources.Count; j++)
                {
                    // Each ContainedResources entry adds the structure's whole remaining amount
                    // for its currency. Currencies other than these three are ignored.
                    switch (structures.Current.ContainedResources[j].Currency)
                    {
                        case Currency.Supply:
                            currentLeftSupply += structures.Current.GetRemainedResource(Currency.Supply);
                            break;
                        case Currency.Gas:
                            currentLeftGas += structures.Current.GetRemainedResource(Currency.Gas);
                            break;
                        case Currency.ZChemical:
                            currentLeftZChemical += structures.Current.GetRemainedResource(Currency.ZChemical);
                            break;
                    }
                }
            }

            if (initializing)
            {
                cachedPlunderableGas = currentLeftGas;
                cachedPlunderableSupply = currentLeftSupply;
                cachedPlunderableZChemical = currentLeftZChemical;
            }

            // Plundered is baseline minus remaining, truncated toward zero. A baseline of 1000.0
            // with 640.5 remaining gives (int)359.5 = 359, while the plunderable panel shows 640.
            int plunderedGas = (int) (cachedPlunderableGas - currentLeftGas);
            int plunderedSupply = (int) (cachedPlunderableSupply - currentLeftSupply);
            int plunderedZChemical = (int) (cachedPlunderableZChemical - currentLeftZChemical);

            AttackResourceUI.DisplayResourceWithoutTrophyPoint(plunderedGas, plunderedSupply, plunderedZChemical);
            combatUIManager.PlunderableResourceUI.DisplayResourceWithoutTrophyPoint((int)currentLeftGas, (int)currentLeftSupply, (int)currentLeftZChemical);
        }

        public void DisplayResult(BattleLogRecord battleLog, int destructionPct, int killPct)
        {
            // Refreshes the current totals without touching the baseline, so the result screen
            // matches what the HUD last computed.
            UpdateResourceView(false);

            int plunderedGas = (int) (cachedPlunderableGas - currentLeftGas);
            int plunderedSupply = (int) (cachedPlunderableSupply - currentLeftSupply);
            int plunderedZChemical = (int) (cachedPlunderableZChemical - currentLeftZChemical);
            ReplayResultScreen.DisplayResult(battleLog, destructionPct, killPct,
                (int) currentLeftGas, (int) currentLeftSupply, (int) currentLeftZChemical,
                plunderedGas, plunderedSupply, plunderedZChemical);
        }

        public void OnToggleSpeedPressed()
        {
            simulationManager.ToggleWorldSpeed();
            // The label reads the multiplier after toggling. Only a multiplier of exactly 1 shows
            // 1x; any other value shows 2x.
            SpeedButtonText.text = (simulationManager.WorldSpeedMultiplier == 1) ? NormalSpeedText : FastSpeedText;
        }

        public void OnPausePressed()
        {
            simulationManager.TogglePause();
            // Each image is flipped from its own active state, not set from the pause state, so
            // the two stay opposite only if they start opposite.
            PauseButtonPlayImage.SetActive(!PauseButtonPlayImage.activeSelf);
            PauseButtonPauseImage.SetActive(!PauseButtonPauseImage.activeSelf);
        }
    }
}
