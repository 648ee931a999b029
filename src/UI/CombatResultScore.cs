/*
 * Fills the combat result score panel with a localized win or lose title, the destruction and kill
 * percentages, and one active star object per score point. Both display methods store the score
 * and the win flag, and PlayScoreAnimation later passes them to the star animator, so one of the
 * display methods must run before the animation is played.
 */
using System;
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class CombatResultScore : MonoBehaviour
    {
        private const string WinMessageDescription = "combat_result_win";
        private const string LoseMessageDescription = "combat_result_lose";

        public Text CombatResultText;
        public Text DestructionPointText;
        public Text KillPointText;
        public Animator StarAnimator;
        public GameObject[] StarList;
        private const string PtcValueFormat = "{0}%"; 

        private int score;
        private bool win;

        private Context context => MainContext.Instance;
        private LocalizationManager localizationManager => context.GetInstance<LocalizationManager>();

        /// <summary>
        /// A positive score counts as a win, and zero or below as a loss. For example, score 2 with
        /// destructionPct 64 shows two stars, "64%", and the win title wrapped in a white color
        /// tag.
        /// </summary>
        public void DisplayCombatResultScore(int score, int destructionPct, int killPct)
        {
            this.score = score;

            win = score > 0;
            if (win)
                CombatResultText.text = "<color=#FFFFFF>" + localizationManager.GetString(WinMessageDescription) + "</color>";
            else
                CombatResultText.text = "<color=#999999>" + localizationManager.GetString(LoseMessageDescription) + "</color>";

            DestructionPointText.text = String.Format(PtcValueFormat, destructionPct);
            KillPointText.text = String.Format(PtcValueFormat, killPct);
            // Stars below index score are switched on and the rest are switched off, so score must
            // lie between 0 and StarList.Length for the indexing to stay in range.
            for (var i = 0; i < score; ++i)
            {
                StarList[i].SetActive(true);
            }

            for (var i = score; i < StarList.Length; ++i)
            {
                StarList[i].SetActive(false);
            }
        }

        public void PlayScoreAnimation()
        {
            // The values come from the last display call, and Start is set last so the bool and
            // the integer are already in place when the trigger fires.
            StarAnimator.SetBool("CombatResult", win);
            StarAnimator.SetInteger("Score", score);
            StarAnimator.SetTrigger("Start");
        }

        /// <summary>
        /// Does the same as DisplayCombatResultScore but leaves CombatResultText untouched, so no
        /// win or lose title is shown.
        /// </summary>
        public void DisplayCombatSummary(int score, int destructionPct, int killPct)
        {
            this.score = score;

            win = score > 0;
            DestructionPointText.text = String.Format(PtcValueFormat, destructionPct);
            KillPointText.text = String.Format(PtcValueFormat, killPct);
            for (var i = 0; i < score; ++i)
            {
                StarList[i].SetActive(true);
            }

            for (var i = score; i < StarList.Length; ++i)
            {
                StarList[i].SetActive(false);
            }
        }
    }
}
