/*
 * Fills and animates the end-of-battle screen from a BattleLogRecord and resource amounts passed
 * by the caller, then returns to the home scene when the player leaves. DisplayResult sets names,
 * trophies, leagues, percentages, star animation, resources and expended units, then fires the
 * Open animator trigger. The leave button is toggled separately through ActiveLeaveButton and
 * InactiveLeaveButton.
 */
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using UnityEngine;
using UnityEngine.UI;

using Context = Obbenor.Game.IOC.Context;
using MainContext = Obbenor.Game.IOC.MainContext;

namespace Obbenor.Game.UI
{
    public class ReplayResultScreenUI : MonoBehaviour
    {
        #region Variables

        public GameObject ResultUIObject;
        public CombatConditionMessageUI ReplayResultPointUI;
        public CombatPlunderedResourceUI PlunderedResourceUI;
        public CombatPlunderedResourceUI AttackerResourceUI;
        public CombatExpendedZombieUI ExpendedZombieUI;
        public GameObject LeaveButtonObject;
        public Animator ResultScreenAnimator;
        public GameObject DoubleRewardLabel;
        
        public Text AttackerNameText;
        public Text AttackerTrophiesText;
        public LeagueTrophyUI AttackerTrophyIcon;

        public Text DefenderNameText;
        public Text DefenderTrophiesText;
        public LeagueTrophyUI DefenderTrophyIcon;
        
        /// <summary>
        /// Refreshed at the end of DisplayResult, after the texts are set.
        /// </summary>
        public TextAlignment TextAlignment;
        
        private const string PtcValueFormat = "{0}%";

        private static Context context
        {
            get { return MainContext.Instance; }
        }

        private CombatAudioManager combatAudioManager
        {
            get { return context.GetInstance<CombatAudioManager>(); }
        }

        private SceneNavigationManager sceneNavigationManager
        {
            get { return context.GetInstance<SceneNavigationManager>(); }
        }

        private UserDataModel userDataModel
        {
            get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
        }

        #endregion Variables

        #region Methods

        /// <summary>
        /// The left amounts go to PlunderedResourceUI unchanged. The attacker amounts go to
        /// AttackerResourceUI and are doubled only when the local user is the attacker and the log
        /// records a double reward.
        /// </summary>
        public void DisplayResult(BattleLogRecord battleLog, int destructionPct, int killPct, int leftGasAmount, 
                int leftSupplyAmount, int leftZChemicalAmount, int attackerGasAmount, 
                int attackerSupplyAmount, int attackerZChemicalAmount)
        {
            ResultUIObject.SetActive(true);

            // The local player counts as attacker when their name equals the log's AttackerName;
            // only then can the double-reward label and multiplier apply.
            bool bImAttacker = userDataModel.Name == battleLog.AttackerName;
            var doubleReward = false;

            if (bImAttacker)
            {
                doubleReward = battleLog.ReceivedDoubleReward;
                DoubleRewardLabel.SetActive(battleLog.ReceivedDoubleReward);
            }
            else
            {
                DoubleRewardLabel.SetActive(false);
            }

            AttackerNameText.text = battleLog.AttackerName;
            AttackerTrophiesText.text = battleLog.AttackerTrophy.ToString();
            AttackerTrophyIcon.DisplayUI(battleLog.AttackerLeague);

            DefenderNameText.text = battleLog.OpponentUserName;
            DefenderTrophiesText.text = battleLog.OpponentUserTrophy.ToString();
            DefenderTrophyIcon.DisplayUI(battleLog.OpponentUserLeague);

            UpdateCombatPoint(destructionPct, killPct);
            
            ReplayResultPointUI.PlayStarAnimation(battleLog.Score);
            PlunderedResourceUI.DisplayResourceWithoutTrophyPoint(leftGasAmount, leftSupplyAmount, leftZChemicalAmount);

            // Multiplying by 2.0 or 1.0 keeps whole values, e.g. 1250 gas shows as 2500 with
            // double reward and 1250 otherwise.
            float rewardMultiplier = doubleReward ? 2.0f : 1.0f;
            AttackerResourceUI.DisplayResourceWithoutTrophyPoint((int)(attackerGasAmount * rewardMultiplier), (int)(attackerSupplyAmount * rewardMultiplier), (int)(attackerZChemicalAmount * rewardMultiplier));
            ExpendedZombieUI.DisplayExpendedZombie(battleLog.DeployedUnits);

            // The Open trigger starts the screen animation after all values are in place.
            ResultScreenAnimator.SetTrigger("Open");
            
            this.TextAlignment.UpdateText();
        }
 
        private void UpdateCombatPoint(int destructionPct, int killPct)
        {
            ReplayResultPointUI.UpdateCombatPoint(destructionPct, killPct);
        }

        /// <summary>
        /// Stops combat music only when that manager resolves, then loads the home scene.
        /// </summary>
        public void LeaveMission()
        {
            if (combatAudioManager != null)
            {
                combatAudioManager.StopCombatBGM();
            }

            sceneNavigationManager.LoadScene(Scene.Home);
        }

        /// <summary>
        /// DisplayResult never shows this button, so it stays hidden until this is called.
        /// </summary>
        public void ActiveLeaveButton()
        {
            LeaveButtonObject.SetActive(true);
        }

        public void InactiveLeaveButton()
        {
            LeaveButtonObject.SetActive(false);
        }

        #endregion Methods
    }
}
