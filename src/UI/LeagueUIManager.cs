/*
 * Shows the league panel over the home site. While the panel is visible, world input is blocked.
 * Each league row gets its lowest trophy threshold, the bonus gas and supply rewards are filled
 * in, and the local user's sub-league is marked by recoloring its text and moving an indicator
 * onto it. DisplayUI and CloseUI pair up through the UIObject active state, so the input block and
 * the OnEnterUICallback subscription are each added and removed once per open and close.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class LeagueUIManager : UnitySingleton
    {
        public GameObject UIObject;
        public Text BonusGasRewardText;
        public Text BonusSupplyRewardText;
        public RectTransform CurrentLeagueIndicator;
        public Color RegularColor;
        public Color HighlightColor;
        public LeagueEntryUI[] LeagueEntries;

        /// <summary>
        /// Text recolored by the previous DisplayUI call, kept so it can be reset to RegularColor
        /// before a new highlight is applied.
        /// </summary>
        Text LastHighlightedText;

        private Context context { get { return MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }
        private UserDataModel userData { get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); } }

        private LeagueManager leagueManager { get { return context.GetInstance<LeagueManager>(true); } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(true); } }
        private HomeSiteUiManager homeSiteUiManager { get { return context.GetInstance<HomeSiteUiManager>(true); } }
        private HomeSiteManager homeSiteManager { get { return context.GetInstance<HomeSiteManager>(true); } }

        public void DisplayUI()
        {
            homeSiteUiManager.OnOpenUI();
            // Only an open from the hidden state blocks input and subscribes CloseUI, so calling
            // DisplayUI on an already open panel does not raise BlockWorldInput twice.
            if (!UIObject.activeSelf)
            {
                homeSiteManager.InputManager.BlockWorldInput++;
                homeSiteUiManager.OnEnterUICallback += CloseUI;
            }

            UIObject.SetActive(true);
            // Loop through the leagues and fill in the required trophies
            // Also set the current league data.

            LeagueDataComponent currentLeagueData = leagueManager.GetLocalUserLeagueData(false);

            int rewardedGas = 0;
            int rewardedSupply = 0;
            // The bonus amounts come back through out parameters and are shown with group
            // separators, e.g. 12500 as "12,500" in an English culture.
            leagueManager.GetLeagueBonusReward(currentLeagueData, out rewardedGas, out rewardedSupply);
            BonusGasRewardText.text = rewardedGas.ToString("n0");
            BonusSupplyRewardText.text = rewardedSupply.ToString("n0");


            List<LeagueDataComponent> leagueDataList = leagueManager.GetLeagueDataList();
            for(int i = 0; i < LeagueEntries.Length; i++)
            {
                // Stays at -1, and is displayed as "-1", when no league data has this row's level.
                int requiredTrophies = -1;

                // Find the LeagueData which corresponds to the Ui index
                // Save the MinRange of this LeagueData
                for (int j = 0; j < leagueDataList.Count; j++)
                {
                    if (i == leagueDataList[j].LeagueLevel - 1)
                    {
                        // Keeps the smallest MinRange among all data sharing this LeagueLevel. For
                        // example, values 1400, 1200 and 1000 for level 3 leave 1000 on entry 2.
                        if (requiredTrophies > leagueDataList[j].MinRange || requiredTrophies < 0)
                        {
                            requiredTrophies = leagueDataList[j].MinRange;
                        }
                    }
                }

                LeagueEntries[i].RequireTrophyText.text = requiredTrophies.ToString();

            }

            


            // If user is in a league then highlight appropriately...
            if (currentLeagueData != null)
            {
               
                // LeagueLevel and SubLeagueLevel are 1-based, so level 1, sub-level 1 maps to
                // LeagueEntries[0].SubLeagueTexts[0].
                int currentLeagueIndex = currentLeagueData.LeagueLevel - 1;
                int currentSubLeagueIndex = currentLeagueData.SubLeagueLevel - 1;
                bool isValidIndex = true;
                
                if (currentLeagueIndex < 0 || currentLeagueIndex >= LeagueEntries.Length)
                {
                    logger.Log("the league index data is wrong : " + currentLeagueIndex);
                    isValidIndex = false;
                }
                else if (currentSubLeagueIndex < 0 || currentSubLeagueIndex >= LeagueEntries[currentLeagueIndex].SubLeagueTexts.Length)
                {
                    logger.Log("the sub league index data is wrong : " + currentSubLeagueIndex);
                    isValidIndex = false;
                }

                
                // The old highlight is reset before the validity return, so a bad index leaves no
                // stale highlight.
                if (LastHighlightedText != null)
                {
                    LastHighlightedText.color = RegularColor;
                }
                if (!isValidIndex)
                {
                    CurrentLeagueIndicator.gameObject.SetActive(false);
                    return;
                }
                LeagueEntries[currentLeagueIndex].SubLeagueTexts[currentSubLeagueIndex].color = HighlightColor;
                LastHighlightedText = LeagueEntries[currentLeagueIndex].SubLeagueTexts[currentSubLeagueIndex];
                // SetParent keeps the world transform by default, which changes the local scale
                // under the new parent. The saved local scale is restored, and a zero
                // localPosition centers the indicator on the highlighted text.
                Vector3 oldScale = CurrentLeagueIndicator.localScale;
                CurrentLeagueIndicator.gameObject.SetActive(true);
                CurrentLeagueIndicator.SetParent(LastHighlightedText.transform);
                CurrentLeagueIndicator.localPosition = Vector3.zero;
                CurrentLeagueIndicator.localScale = oldScale;
            }
            else
            {
                if (LastHighlightedText != null)
                {
                    LastHighlightedText.color = RegularColor;
                }
                CurrentLeagueIndicator.gameObject.SetActive(false);
            }
        }

        public void CloseUI()
        {
            // Mirrors the check in DisplayUI, so the counter and subscription are only undone when
            // they were actually added.
            if(UIObject.activeSelf)
            {
                homeSiteManager.InputManager.BlockWorldInput--;
                homeSiteUiManager.OnEnterUICallback -= CloseUI;
            }
            UIObject.SetActive(false);
        }
    }
}
