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
    /// 생존 보너스 정보 팝업
    /// </summary>
    public class SurvivorBonusPopup : MonoBehaviour
    {
        /// <summary>
        /// 생존 보너스 획득할 시 표시될 파티클의 프리팹
        /// </summary>
        public GameObject CollectingEffectPrefab;

        /// <summary>
        /// 별갯수를 표시하는 Slider
        /// </summary>
        public Slider StarSlider;

        #region Text

        /// <summary>
        /// 별갯수를 표시하는 Text
        /// </summary>
        public Text StarText;

        /// <summary>
        /// 다이아몬드 결과량을 표시하는 Text
        /// </summary>
        public Text DiamondText;

        /// <summary>
        /// 금속 결과량을 표시하는 Text
        /// </summary>
        public Text SupplyText;

        /// <summary>
        /// 가스 결과량을 표시하는 Text
        /// </summary>
        public Text GasText;

        /// <summary>
        /// 설명을 표시하는 Text
        /// </summary>
        public Text DescriptionText;

        #endregion Text

        public Button BackgroundCloseButton;

        /// <summary>
        /// 보상을 받을 수 있을 때 활성화되는 GameObject[]
        /// </summary>
        public GameObject[] EnableObjectForReward;

        /// <summary>
        /// 보상을 받을 수 있을 때 비활성화되는 GameObject[]
        /// </summary>
        public GameObject[] DisableObjectForReward;

        #region 보상 결과량

        /// <summary>
        /// 다이아몬드 결과량
        /// </summary>
        int rewardDiamond;

        /// <summary>
        /// 금속 결과량
        /// </summary>
        int rewardSupply;

        /// <summary>
        /// 가스 결과량
        /// </summary>
        int rewardGas;

        #endregion 보상 결과량

        #region 메세지 전달 key

        /// <summary>
        /// 일반 상태의 설명 key
        /// </summary>
        const string NormalSurvivorDescription = "survivor_bonus_popup_normal_notice_message";

        /// <summary>
        /// 보상을 받을 수 있는 상태일 때의 설명 key
        /// </summary>
        const string RewardSurvivorDescription = "survivor_bonus_popup_reward_notice_message";

        #endregion 메세지 전달 key

        const string BonusCountTextFormat = "{0}/{1}";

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
        /// 홈 사이트의 UI 관리를 위한 HomeSiteUiManager
        /// </summary>
        HomeSiteUiManager homeSiteUiManager { get { return context.GetInstance<HomeSiteUiManager>(); } }

        /// <summary>
        /// 홈 사이트의 오디오 관리를 위한 HomeSiteAudioManager
        /// </summary>
        HomeSiteAudioManager homeSiteAudioManager { get { return context.GetInstance<HomeSiteAudioManager>(); } }

        /// <summary>
        /// 재화 관리를 위한 CurrencyManager
        /// </summary>
        CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(); } }

        /// <summary>
        /// 시뮬레이션 관리를 위한 SimulationManager
        /// </summary>
        SimulationManager simulationManager { get { return context.GetInstance<SimulationManager>(); } }

        /// <summary>
        /// 컨텐츠의 로컬라이징 관리를 위한 LocalizationManager
        /// </summary>
        LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }

        /// <summary>
        /// UI를 활성화합니다.
        /// </summary>
        /// <param name="achieved">획득 가능한 상태인지 여부</param>
        public void DisplayUI(bool achieved)
        {
            // The bonus data is looked up again on every call rather than cached.
            var csurvivorBonus = staticData.GetFirstDataComponent<SurvivorBonusData>(DataUtil.GetSurvivorDataName());

            //소유 상태가 아닐 경우엔 소유 상태가 아닌 상태의 별을 표시하도록 한다.
            var cactivated = achieved ? csurvivorBonus.RequireStars : userData.SurvivorBonusData.CurrentStar;

            // maxValue is assigned before value so the star count is not clamped by an older
            // maximum.
            StarSlider.maxValue = csurvivorBonus.RequireStars;
            StarSlider.value = cactivated;
            StarText.text = string.Format(BonusCountTextFormat, cactivated, csurvivorBonus.RequireStars);
            string c_diplayDescriptionKey = achieved ? RewardSurvivorDescription : NormalSurvivorDescription;
            DescriptionText.text = localizationManager.GetString(c_diplayDescriptionKey);

            // The amounts are reset before being filled by the out parameters of the helper.
            rewardDiamond = 0; rewardSupply = 0; rewardGas = 0;
            DataUtil.GetSurvivorBonusRewardAmount(csurvivorBonus, userData, out rewardDiamond, out rewardSupply, out rewardGas);

            // "n0" formats with group separators and no decimals, e.g. 12345 becomes "12,345".
            DiamondText.text = rewardDiamond.ToString("n0");
            SupplyText.text = rewardSupply.ToString("n0");
            GasText.text = rewardGas.ToString("n0");

            //보상을 받을 수 있는지 여부에 따라 활성화 또는 비활성화되는 GameObject[]
            for (int i = 0; i < EnableObjectForReward.Length; i++)
            {
                // Every array element must be assigned; a null entry would throw here.
                EnableObjectForReward[i].SetActive(achieved);
            }

            for (int i = 0; i < DisableObjectForReward.Length; i++)
            {
                DisableObjectForReward[i].SetActive(!achieved);
            }

            // In the reward view the background cannot close the popup, so it is closed through
            // the reward action.
            BackgroundCloseButton.enabled = !achieved;
        }

        /// <summary>
        /// 버튼이 클릭했을 때 호출되는 메서드.
        /// </summary>
        public void OnRewardClick()
        {
            // Effects start from the positions of each currency text, so the texts must stay in
            // place until the click.
            CollectReward(DiamondText.transform.position, Currency.Diamond, rewardDiamond);
            CollectReward(SupplyText.transform.position, Currency.Supply, rewardSupply);
            CollectReward(GasText.transform.position, Currency.Gas, rewardGas);
            // The bonus is completed after all three currencies are handed out and before the
            // tracking events, which read the same user data.
            userDataManager.CompleteSurvivorBonus(userData);

            TrackingEventListener.Instance.PushForSurvivorBonusReceive(userData);
            GoogleAnalyticsManager.Instance.PushForSurvivorBonusReceive(userData);

            // The popup destroys itself after collecting, so any further click on it has no
            // effect.
            OnClose();
        }

        void CollectReward(Vector3 spawnPosition, Currency currency, int amount)
        {
            // In Home mode the currency bar is updated by the effect callback, when the effect
            // reaches the resource bar; in other modes the currency is received immediately
            // without the effect.
            if (simulationManager.Mode == SimulationManager.SimMode.Home)
            {
                var ccolledtingObject = Instantiate(CollectingEffectPrefab);
                var cpopup = ccolledtingObject.GetComponent<PopupTextUI>();
                cpopup.Initialize(amount.ToString("n0"));

                var cCollectingEffect = ccolledtingObject.GetComponent<CollectingEffectManager>();
                cCollectingEffect.SetToUIPosition(spawnPosition);
                cCollectingEffect.SetToResourceIcon(currency);
                cCollectingEffect.StartEffect(homeSiteUiManager.GetResourceBarUI(currency),
                    (float collectingTime) =>
                    {
                        homeSiteAudioManager.PlayCollectingSound(currency);
                        homeSiteAudioManager.PlayIncreaseResourcesSound(currency);
                        // The amount is applied with the collecting time passed by the effect, so
                        // the bar change is timed to the effect.
                        homeSiteUiManager.ChangeResourceAmount(currency, amount, collectingTime);
                    }
                );
            }
            else
            {
                currencyManager.Receive(userData, currency, amount, false, true);
            }
        }

        /// <summary>
        /// 보고있던 UI를 닫습니다.
        /// </summary>
        public void OnClose()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// 일반 버튼 클릭 음원을 재생합니다.
        /// </summary>
        public void OnPlayButtonSound()
        {
            homeSiteAudioManager.PlayGeneralButtonSound();
        }
    }
}
