/*
 * Shows a guide mission panel with a copy of the given refugee's model and up to one pending
 * mission per main mission in the entry slots. DisplayUI blocks world input, registers OnClose on
 * the UI-entry callback and fills the slots. OnClose reverses both the input block and the
 * subscription, then destroys the panel. The two calls are meant to be paired, once each per
 * panel.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class GuideMissionUI : MonoBehaviour
    {
        public Transform ModelPosition;

        /// <summary>
        /// Fixed pool of entry slots; its length caps how many missions DisplayUI can list.
        /// </summary>
        public GuideMissionEntryUI[] GuideMissionEntryList;

        /// <summary>
        /// Clone of the displayed refugee's visual, created in DisplayUI.
        /// </summary>
        GameObject refugeeObject;

        static Context context
        {
            get { return MainContext.Instance; }
        }

        UserDataModel userData
        {
            get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
        }

        HomeSiteAudioManager homeSiteAudioManager
        {
            get { return context.GetInstance<HomeSiteAudioManager>(); }
        }

        GuideMissionManager guideMissionManager
        {
            get { return context.GetInstance<GuideMissionManager>(); }
        }

        UserSiteManager userSiteManager 
        {
            get { return context.GetInstance<UserSiteManager>(); }
        }

        HomeSiteManager homeSiteManager
        {
            get { return context.GetInstance<HomeSiteManager>(); }
        }

        HomeSiteUiManager homeSiteUiManager
        {
            get { return context.GetInstance<HomeSiteUiManager>(); }
        }

        public void DisplayUI(PhysicalObject displayingRefugee)
        {
            // The first-display events are sent once, and clearing the flag on the shared manager
            // makes later openings skip them.
            if (guideMissionManager.isGMBubbleFirstClick)
            {
                TrackingEventListener.Instance.PushForGuideMissionBubbleFirstDisplay(userData);
                GoogleAnalyticsManager.Instance.PushForGuideMissionBubbleFirstDisplay();
                guideMissionManager.isGMBubbleFirstClick = false;
            }

            homeSiteUiManager.OnOpenUI();
            // Paired with the decrement in OnClose, so every DisplayUI needs exactly one matching
            // OnClose to keep the counter balanced.
            homeSiteManager.InputManager.BlockWorldInput++;
            // Entering another UI fires this callback and closes the panel; OnClose removes the
            // subscription again.
            homeSiteUiManager.OnEnterUICallback += OnClose;

            refugeeObject = Instantiate(displayingRefugee.VisualObject, ModelPosition);
            refugeeObject.SetActive(true);
            Transform refugeeTransform = refugeeObject.transform;
            // The clone's local transform is reset so it sits exactly at ModelPosition, whatever
            // the source object's placement, rotation or scale.
            refugeeTransform.localPosition = Vector3.zero;
            refugeeTransform.localRotation = Quaternion.identity;
            refugeeTransform.localScale = Vector3.one;
            MonobehaviourUtil.TranslateLayer(refugeeTransform, "UI_EnableModel");

            // All slots are hidden first so that slots the loop below leaves unfilled stay hidden.
            for (int idx = 0; idx < GuideMissionEntryList.Length; idx++)
            {
                GuideMissionEntryList[idx].gameObject.SetActive(false);
            }

            int userHQLevel = userSiteManager.GetHqLevel();
            int getIdxNum = 0;
            List<int> includedMainIdList = new List<int>();
            for (int idx = 0; idx < userData.GuideMissionData.Count; idx++)
            {
                GuideMissionUserData data = userData.GuideMissionData[idx];
                GuideMissionData entryInfo = guideMissionManager.GetGuideMissionData(data.Id);
                // Skips rewarded missions, any later mission sharing an already listed MainId, and
                // missions above the HQ level. Example: at HQ 3, with A (main 1, HQ 2), B (main 1,
                // HQ 1) and C (main 2, HQ 5), only A is shown. B shares A's MainId, and C needs a
                // higher HQ.
                if (data.ReceivedRewardsYn || includedMainIdList.Contains(data.MainId) || userHQLevel < entryInfo.HQLevel) continue;

                GuideMissionEntryList[getIdxNum].gameObject.SetActive(true);
                GuideMissionEntryList[getIdxNum].DisplayUI(data.Id);
                includedMainIdList.Add(data.MainId);

                getIdxNum++;
                // Stops once every slot is used, so any remaining eligible missions are not shown.
                if (getIdxNum >= GuideMissionEntryList.Length)
                {
                    break;
                }
            }
        }

        public void OnClose()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
            homeSiteManager.InputManager.BlockWorldInput--;
            homeSiteUiManager.OnEnterUICallback -= OnClose;
            Destroy(gameObject);
        }
    }
}
