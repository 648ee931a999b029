using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// 생존 보너스 Button에 들어가는 hud
    /// </summary>
    public class SurvivorBonusHUD : MonoBehaviour
    {
        /// <summary>
        /// 생존 보너스가 표시되있을 때 배경의 UIColorScaler
        /// </summary>
        public UIColorScaler IconColorScaler;

        /// <summary>
        /// 별갯수가 표시되는 slider
        /// </summary>
        public Slider StarSlider;

        /// <summary>
        /// 별갯수 또는 남은 시간이 표시되는 Text
        /// </summary>
        public Text UIText;

        /// <summary>
        /// 남은 시간이 표시될 때만 표시되는 text
        /// </summary>
        public GameObject NextInText;

        /// <summary>
        /// 생존 보너스 정보 팝업의 prefab
        /// </summary>
        public GameObject SurvivorBonusInfoPopupPrefab;

        /// <summary>
        /// 생존 보너스에 대한 정보.
        /// </summary>
        SurvivorBonusData survivorBonusData;

        /// <summary>
        /// 흐른 시간
        /// </summary>
        float currentTime;

        /// <summary>
        /// UI가 갱신 초기화 되는 중
        /// </summary>
        bool intializeActivating;

        /// <summary>
        /// UI가 갱신되는 시간 간격
        /// </summary>
        const float UpdateTimeValue = 0.5f;

        /// <summary>
        /// UI text 표시에 사용되는 format.
        /// </summary>
        const string BonusCountTextFormat = "{0}/{1}";

        /// <summary>
        /// 생존 보너스를 받기 시작할 때 알림 메세지
        /// </summary>
        const string NotificationMessage = "survivor_bonus_cooldown_notification";

        /// <summary>
        /// context
        /// </summary>
        static Context context { get { return MainContext.Instance; } }

        /// <summary>
        /// 유저 데이터
        /// </summary>
        UserDataModel userData { get { return context.GetInstance<UserDataManager>().GetLocalUserData(); } }

        /// <summary>
        /// 유저 데이터에 대한 관리를 수행하는 UserDataManager
        /// </summary>
        UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }

        /// <summary>
        /// 정적 정보에 대한 IStaticDataModel
        /// </summary>
        IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }

        /// <summary>
        /// 게임 시간의 소스가 되는 ITimeSource
        /// </summary>
        ITimeSource timeSource { get { return context.GetInstance<ITimeSource>(); } }

        /// <summary>
        /// 홈 사이트의 오디오 관리를 위한 HomeSiteAudioManager
        /// </summary>
        HomeSiteAudioManager homeSiteAudioManager { get { return context.GetInstance<HomeSiteAudioManager>(); } }

        /// <summary>
        /// 컨텐츠의 로컬라이징 관리를 위한 LocalizationManager
        /// </summary>
        LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }

        /// <summary>
        /// 인게임 Notification 관리를 위한 GameNotificationManager
        /// </summary>
        GameNotificationManager gameNotificationManager { get { return context.GetInstance<GameNotificationManager>(); } }

        void OnEnable()
        {
            // The static data is looked up only once and cached for later enables.
            if (survivorBonusData == null)
            {
                survivorBonusData = staticData.GetFirstDataComponent<SurvivorBonusData>(DataUtil.GetSurvivorDataName());
            }

            // Without survivor bonus data the HUD hides itself; Update also returns early in that
            // case.
            if (survivorBonusData == null)
            {
                gameObject.SetActive(false);
                return;
            }

            // The active state shows the star count; otherwise the icon color changes and the time
            // until activation is shown.
            if (userDataManager.IsSurvivorActivated(userData))
            {

                UpdateActivatedState();
            }
            else
            {
                if (IconColorScaler != null)
                {
                    IconColorScaler.ChangeColor(true);
                }

                UpdateLeftTime();
            }
        }

        void Update()
        {
            if (survivorBonusData == null)
            {
                return;
            }

            // UI is refreshed about every UpdateTimeValue seconds (0.5), not every frame.
            if (UpdateTime.UpdateTimeInaccurately(UpdateTimeValue, ref currentTime))
            {
                var cactivated = userDataManager.IsSurvivorActivated(userData);
                if (!cactivated)
                {
                    UpdateLeftTime();
                    // Clearing the flag makes the next switch to the active state redraw the star
                    // display once.
                    intializeActivating = false;
                }
                else
                {
                    // While active, the star display is redrawn only when entering that state, not
                    // on every tick, so star changes made while it stays active are not shown
                    // until it is disabled and re-enabled or goes inactive.
                    if (!intializeActivating)
                    {
                        UpdateActivatedState();
                    }
                }
            }
        }

        /// <summary>
        /// 생존 보너스가 활성화로 갱신합니다.
        /// </summary>
        void UpdateActivatedState()
        {
            // maxValue is set before value so the slider does not clamp the star count to an old
            // maximum.
            StarSlider.maxValue = survivorBonusData.RequireStars;
            StarSlider.value = userData.SurvivorBonusData.CurrentStar;
            // Text reads as current/required, e.g. 3 of 10 stars gives "3/10".
            UIText.text = string.Format(BonusCountTextFormat, userData.SurvivorBonusData.CurrentStar, survivorBonusData.RequireStars);

            if (IconColorScaler != null)
            {
                IconColorScaler.ChangeColor(false);
            }

            // The "next in" label applies only to the countdown, so it is hidden here.
            if (NextInText != null && NextInText.activeSelf)
            {
                NextInText.SetActive(false);
            }

            intializeActivating = true;
        }

        /// <summary>
        /// 생존 보너스가 비활성화로 갱신합니다.
        /// </summary>
        void UpdateLeftTime()
        {
            StarSlider.value = 0;
            // Shows the remaining time as NextActivatedTime minus the current game time.
            UIText.text = UiUtil.GetTimeStringWithStringBuilder(userData.SurvivorBonusData.NextActivatedTime - timeSource.GetTime());

            intializeActivating = false;

            if (NextInText != null && !NextInText.activeSelf)
            {
                NextInText.SetActive(true);
            }
        }

        /// <summary>
        /// <para>생존 보너스 icon 클릭했을 시 호출됩니다. </para>
        /// 상태에 따라 생존 보너스 툴팁 또는 Info 팝업이 열리게 됩니다. 
        /// </summary>
        public void OnInfoButtonClick()
        {
            // Without a popup prefab the click is ignored, including the notice.
            if (SurvivorBonusInfoPopupPrefab == null)
            {
                return;
            }

            // Only when active does the popup open, always in the non-reward view; otherwise a
            // localized cooldown notice is shown.
            if (userDataManager.IsSurvivorActivated(userData))
            {
                homeSiteAudioManager.PlayGeneralButtonSound();
                var cpopup = GameObject.Instantiate(SurvivorBonusInfoPopupPrefab);
                var cpupupUI = cpopup.GetComponent<SurvivorBonusPopup>();
                cpupupUI.DisplayUI(false);
            }
            else
            {
                gameNotificationManager.ShowMessage(localizationManager.GetString(NotificationMessage),
                    GameNotificationManager.InGameMessageType.Notice);
            }
        }
    }
}
