/*
 * Shared compile-time constants: localization keys for dialog titles, questions and notifications,
 * preference key names, language names, animator names, user-data flag and list names, and a few
 * gameplay defaults. Because they are const, their values are inlined into code that uses them, so
 * a change needs that code rebuilt. Each localization key must match an entry in the localization
 * data to resolve.
 */
namespace Obbenor.Game.Util
{
    public class Constants
    {
        /// <summary>
        /// Each title key pairs with the question key of the same topic below.
        /// </summary>
        public const string ExchangeDiamondsTitle = "exchange_diamonds_for_resources_title";
        public const string CancelUpgradingTitle = "cancel_upgrade_title";
        public const string InstantCompleteTitle = "instant_complete_title";
        public const string InstantCompleteButtonTitle = "instant_complete_button_title";
        public const string PurchaseResidenceTitle = "purchase_residence_title";
        public const string PurchaseResourcesSupplyTitle = "purchase_resources_supply_title";
        public const string PurchaseResourcesGasTitle = "purchase_resources_gas_title";
        public const string PurchaseShieldTitle = "purchase_shield_title";

        public const string ExchangeDiamondsQuestion = "exchange_diamonds_for_resources";
        public const string InsufficientDiamondsQuestion = "insufficient_diamonds";
        public const string CancelUpgradingQuestion = "cancel_upgrade";
        public const string InstantCompleteQuestion = "instant_complete";
        public const string PurchaseResidenceQuestion = "purchase_residence";
        public const string PurchaseResourcesQuestion = "purchase_resources";
        public const string PurchaseShieldQuestion = "purchase_shield";

        /// <summary>
        /// Changing one of these strings changes the key under which the setting is stored and
        /// read.
        /// </summary>
        public const string EnableEffectPlayerPrefName = "EnableEffect";
        public const string EnableMusicPlayerPrefName = "EnableMusic";
        public const string LanguagePlayerPrefName = "Language";
        public const string LatestLanguageListJsonPrefName = "LanguageListJson";
        public const string EnglishLanguageName = "English";
        public const string SpanishLanguageName = "Spanish";
        public const string PortugueseLanguageName = "Portuguese";
        public const string GermanLanguageName = "German";
        public const string FrenchLanguageName = "French";
        public const string ItalianLanguageName = "Italian";

        public const string KoreanLanguageName = "Korean";

        /// <summary>
        /// Matched by exact name, so spelling and case matter.
        /// </summary>
        public const string OpenDoorsAnimationTrigger = "OpenDoors";
        public const string CloseDoorsAnimationTrigger = "CloseDoors";
        public const string AnimationMoveSpeedParameter = "MoveSpeed";
        public const float CargoTruckDropTime = 0.3f;

        public const string TutorialDoneFlagString = "_TUTORIAL_DONE";
        public const string SkipTutorialFlagString = "_SKIP_TUTORIAL";
        public const string FirstRefugeeArrivedFlagString = "_FIRST_REFUGEE_ARRIVED";
        public const string TryEnterWorldMapFlagString = "_TRY_ENTER_WORLD_MAP";

        public const string CargoTruckFollowThroughDistConstName = "CargoTruckFollowThroughDistance";
        public const float CargoTruckDefaultFollowThroughDistance = 4;
        public const int UnlimitedSplashTargets = 0;

        /// <summary>
        /// Holds the same text as SiteObstacleRemovingConstName below.
        /// </summary>
        public const string ObstaclesRemoveDataObject = "ObstacleRemoveData";
        public const string ObstaclesRemovableCountPerLevelList = "RemovableObstaclesPerLevel";
        public const string ObstaclesRemoveTimePerLevelList = "ObstacleRemoveTimesPerHqLevel";
        /// <summary>
        /// BackendNotificationHandler formats this with {0} as the removed obstacle count and {1}
        /// as the maximum removals.
        /// </summary>
        public const string ObjectsRemovedNotificationFormat = "obstacles_removed";
        public const string DefaultWarTruckEntity = "WarTruck_L1";

        public const string TryAgainText = "try_again";
        public const string ConnectionErrorPopupText = "connection_error_popup_text";

        public const string NewsListUserDataName = "NewsList";
        public const string NewsDontShowTodayUserDataName = "NewsDontShowToday";

        /// <summary>
        /// Example: formatting with "2h" and "10m" gives
        /// "2h&lt;color=#c99477&gt;-10m&lt;/color&gt;", the reduction shown after a minus sign
        /// inside a colored rich-text tag.
        /// </summary>
        public const string UpgradeTimeWithReductionFormat = "{0}<color=#c99477>-{1}</color>";

        public const string SiteObstacleRemovingConstName = "ObstacleRemoveData";
    }
}
