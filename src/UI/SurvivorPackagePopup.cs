/*
 * Shows a purchase popup for one of three survivor packs. It fills in the pack icon, title,
 * survivor count and price, and shows which survivor grades and levels the pack can give at the
 * player's current HQ level. Each Initialize method stores the purchase callback, activates the
 * object and reads the HQ level. It then calls SetIcon, SetTitle, SetPeopleCount and
 * SetCurrencyButton, looks up the pack's range data by key and hands it to SetUIWithData. The
 * range data is loaded from the static data model into a dictionary on first use and reused on
 * later openings. OnClick runs the stored callback and hides the popup, while OnClose only hides
 * it.
 */
namespace Obbenor.Game.UI
{
    using Obbenor.Game.Core;
    using Obbenor.Game.Data;
    using Obbenor.Game.IOC;
    using Obbenor.Game.Unity;
    using Obbenor.Game.Util;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class SurvivorPackagePopup : MonoBehaviour
    {
        /// <summary>
        /// Index should match GradeEnum index.
        /// </summary>
        public List<Sprite> GradeIconList;
        /// <summary>
        /// SetIcon hides every entry and then shows index 0, 1 or 2 for BronzePack, SilverPack or
        /// GoldPack, so the list needs at least three entries.
        /// </summary>
        public List<GameObject> IconList;
        /// <summary>
        /// Hidden when the HQ level's at-least bundle is empty, and shown when the bundle has one
        /// or two entries.
        /// </summary>
        public GameObject ContainsAtLeastGameObject;

        /// <summary>
        /// SetTitle shows TitleText and HeadQuarterText together when it gets an HQ level, and
        /// shows only TitleTextAlone otherwise.
        /// </summary>
        public Text TitleText;
        public Text HeadQuarterText;
        public Text TitleTextAlone;
        public Text PeopleCountText;

        /// <summary>
        /// Slot 1 shows the lowest rarity and slot 2 the highest, and slot 2 is hidden when both
        /// rarities share a grade.
        /// </summary>
        public Text AvailableLevelTitle;
        public Text AvailableLevelGrade1;
        public Text AvailableLevelGrade2;
        public Text AvailableLevelText1;
        public Text AvailableLevelText2;

        public Image AvailableLevelIcon1;
        public Image AvailableLevelIcon2;

        /// <summary>
        /// Slot 1 and slot 2 show bundle entries 0 and 1 of the HQ level's at-least data.
        /// </summary>
        public Text ContainsAtLeastTitle;
        public Text ContainsAtLeastGrade1;
        public Text ContainsAtLeastGrade2;
        public Text ContainsAtLeastText1;
        public Text ContainsAtLeastText2;

        /// <summary>
        /// Filled with EnsuringNumberTextFormat, so a count of 2 reads "x2".
        /// </summary>
        public Text EnsureNumber1;
        public Text EnsureNumber2;

        public Image ContainsAtLeastIcon1;
        public Image ContainsAtLeastIcon2;

        /// <summary>
        /// CostText shows the amount with group separators and takes the sufficient or insufficient
        /// resource color, and PurchaseButton is tinted by currency.
        /// </summary>
        public Text CostText;
        public Image PurchaseButton;

        /// <summary>
        /// ChangeCurrencyButtonImage activates one of these three for Diamond, Gas or Supply, and
        /// leaves all three as they were for any other currency.
        /// </summary>
        public GameObject DiamondImageObject;
        public GameObject SupplyImageObject;
        public GameObject GasImageObject;

        /// <summary>
        /// This is a localization key, not a format, and the localized string it resolves to is
        /// passed to string.Format with the level as {0}.
        /// </summary>
        public const string LevelTextFormat = "level_format";
        /// <summary>
        /// Used directly as a format without localization.
        /// </summary>
        public const string EnsuringNumberTextFormat = "x{0}";

        /// <summary>
        /// Localization keys for the titles of the three packs, resolved in SetTitle.
        /// </summary>
        public const string SurvivalPackLocalization = "paidproducts_refugeepack_low_displaynamewithline";
        public const string ElitePackLocalization = "paidproducts_refugeepack_mid_displaynamewithline";
        public const string LegendaryPackLocalization = "paidproducts_refugeepack_high_displaynamewithline";
        public const string HeadQuarterLocalization = "headquarters";
        private const string AvailableLevelLocalization = "refugee_pack_available_level_text";
        private const string ContainsAtLeastLocalization = "refugee_pack_contains_at_least_text";

        /// <summary>
        /// SetUIWithData uses the level bounds to build level text, where a min-grade row runs up
        /// to 6 and a max-grade row starts at 1.
        /// </summary>
        private const int SurvivorLevelMax = 6;
        private const int SurvivorLevelMin = 1;
        /// <summary>
        /// Every pack shows the same survivor count, and GradeIconCount is the sprite count below
        /// which SetGradeIcon warns.
        /// </summary>
        private const int SurvivorPackSurvivorsCount = 5;
        private const int GradeIconCount = 4;

        /// <summary>
        /// Stays null until the first GetCachedStaticData call, which fills it once, keyed by each
        /// record's EntityName.
        /// </summary>
        private Dictionary<string, SurvivorRangeByHqLevelData> survivorRangeData;
        /// <summary>
        /// Replaced by each Initialize call and read by OnClick, and it stays set after the popup
        /// is hidden.
        /// </summary>
        private System.Action onClick;

        #region Injections

        /// <summary>
        /// Every injected property below calls GetInstance on each access and does not cache the
        /// instance.
        /// </summary>
        private static Context context { get { return MainContext.Instance; } }

        private PurchaseManager purchaseManager { get { return context.GetInstance<PurchaseManager>(true); } }

        private HomeSiteManager homeSiteManager { get { return context.GetInstance<HomeSiteManager>(true); } }

        private GlobalManager globalManager { get { return GlobalManager.Instance; } }

        private Util.ILoggerHandler logger { get { return context.GetInstance<Util.ILoggerHandler>(true); } }

        private Data.IStaticDataModel staticData { get { return context.GetInstance<Data.IStaticDataModel>(true); } }

        private Core.AudioManager audioManager { get { return context.GetInstance<Core.AudioManager>(true); } }

        private Core.UserDataManager userDataManager { get { return context.GetInstance<Core.UserDataManager>(true); } }

        private Core.LocalizationManager localizationManager { get { return context.GetInstance<Core.LocalizationManager>(true); } }

        private Core.CurrencyManager currencyManager { get { return context.GetInstance<Core.CurrencyManager>(true); } }

        #endregion

        /// <summary>
        /// Appends " ~ {1}" to the localized level format so one string.Format call with (min, max)
        /// renders a range. For example, if the localized format were "{0}", then (1, 6) would give
        /// "1 ~ 6".
        /// </summary>
        public string LevelRangeTextFormat
        {
            get { return localizationManager.GetString(LevelTextFormat) + " ~ {1}"; }
        }

        #region Public
        /// <summary>
        /// Passes the HQ level to SetTitle, so the title is shown with the headquarters level line.
        /// </summary>
        public void InitializeSurvivalPack(System.Action callback, CurrencyAmount cost)
        {
            this.onClick = callback;
            gameObject.SetActive(true);

            int hqLevel = DataUtil.GetHqLevel(userDataManager.GetLocalUserData());

            // The same pack string picks the icon and is the static-data key, so it has to equal
            // the record's EntityName for data to be found.
            this.SetIcon("BronzePack");
            this.SetTitle(SurvivalPackLocalization, hqLevel);
            this.SetPeopleCount(SurvivorPackSurvivorsCount);
            SetCurrencyButton(cost);

            //// 5 Survivors, Always (1 ~ HQLevel [Survival Pack Grade])

            SurvivorRangeByHqLevelData availableData = this.GetCachedStaticData("BronzePack");
            this.SetUIWithData(availableData, hqLevel);
        }

        public void InitializeElitePack(System.Action callback, CurrencyAmount cost)
        {
            this.onClick = callback;
            gameObject.SetActive(true);

            int hqLevel = DataUtil.GetHqLevel(userDataManager.GetLocalUserData());

            this.SetIcon("SilverPack");
            this.SetTitle(ElitePackLocalization, hqLevel);
            this.SetPeopleCount(SurvivorPackSurvivorsCount);
            SetCurrencyButton(cost);

            //// 5 Survivors, Always (1 ~ HQLevel [Elite Pack Grade])

            SurvivorRangeByHqLevelData availableData = this.GetCachedStaticData("SilverPack");
            this.SetUIWithData(availableData, hqLevel);
        }

        /// <summary>
        /// Calls SetTitle without an HQ level, so it takes the -1 default and the title shows
        /// alone. The range data is still read for the HQ level.
        /// </summary>
        public void InitializeLegendaryPack(System.Action callback, CurrencyAmount cost)
        {
            this.onClick = callback;
            gameObject.SetActive(true);

            int hqLevel = DataUtil.GetHqLevel(userDataManager.GetLocalUserData());

            this.SetIcon("GoldPack");
            this.SetTitle(LegendaryPackLocalization);
            this.SetPeopleCount(SurvivorPackSurvivorsCount);
            SetCurrencyButton(cost);

            //// 5 Survivors, Always (1 ~ HQLevel [Legendary Pack Grade])

            SurvivorRangeByHqLevelData availableData = this.GetCachedStaticData("GoldPack");
            this.SetUIWithData(availableData, hqLevel);
        }

        /// <summary>
        /// Runs the callback before hiding the popup. With no callback stored, it logs an error and
        /// the popup stays open.
        /// </summary>
        public void OnClick()
        {
            if (onClick == null)
            {
                logger.LogError("Invalid Survivor Package Purchasement");
                return;
            }

            onClick();
            Dismiss();
        }
        #endregion

        /// <summary>
        /// Hides the popup without running the callback.
        /// </summary>
        public void OnClose()
        {
            this.Dismiss();
        }

        /// <summary>
        /// Only deactivates the object, and fields such as onClick and the cached range data are
        /// kept.
        /// </summary>
        private void Dismiss()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The audio manager is resolved from the context each time and null-checked before a
        /// one-shot tap sound is played.
        /// </summary>
        public void PlayButtonSound()
        {
            if (audioManager != null)
            {
                audioManager.PlayOneShot(CustomAudioSource.Type.Effect,
                    AudioDataType.Tap_Icon, 1.0f, string.Empty);
            }
        }

        /// <summary>
        /// Hiding every icon first leaves only the selected pack icon visible, and an unknown pack
        /// string leaves all of them hidden.
        /// </summary>
        private void SetIcon(string pack)
        {
            for (int i = 0; i < IconList.Count; ++i)
                IconList[i].SetActive(false);

            if (pack == "BronzePack")
            {
                IconList[0].SetActive(true);
            }
            else if (pack == "SilverPack")
            {
                IconList[1].SetActive(true);
            }
            else if (pack == "GoldPack")
            {
                IconList[2].SetActive(true);
            }
        }

        /// <summary>
        /// The default of -1 marks that no HQ level was given and picks the single-title layout.
        /// </summary>
        private void SetTitle(string packageName, int hqLevel = -1)
        {
            if (hqLevel != -1)
            {
                TitleText.gameObject.SetActive(true);
                HeadQuarterText.gameObject.SetActive(true);
                TitleTextAlone.gameObject.SetActive(false);

                TitleText.text = localizationManager.GetString(packageName);

                // For HQ level 3, this reads as the localized headquarters word, a space, and the
                // localized level format filled with 3.
                HeadQuarterText.text =
                    localizationManager.GetString(HeadQuarterLocalization) + " " +
                    string.Format(localizationManager.GetString(LevelTextFormat), hqLevel);
            }
            else
            {
                TitleText.gameObject.SetActive(false);
                HeadQuarterText.gameObject.SetActive(false);
                TitleTextAlone.gameObject.SetActive(true);

                TitleTextAlone.text = localizationManager.GetString(packageName);
            }
        }

        private void SetPeopleCount(int count)
        {
            this.PeopleCountText.text = $"{count}";
        }

        /// <summary>
        /// CanAfford is checked against the local user data each time the popup opens, so the cost
        /// color reflects current balances.
        /// </summary>
        private void SetCurrencyButton(CurrencyAmount currency)
        {
            ChangeCurrencyButtonImage(currency.Currency);

            // "n0" formats with no decimals and culture group separators, so 12500 becomes
            // "12,500" under a comma-grouping culture.
            this.CostText.text = currency.Amount.ToString("n0");

            this.CostText.color = this.currencyManager.CanAfford(userDataManager.GetLocalUserData(), currency) ?
                UiUtil.SufficientResourceTextColor :
                UiUtil.InsufficientResourceTextColor;
        }

        /// <summary>
        /// Loads every SurvivorRangeByHqLevelData record on the first call. Dictionary.Add throws
        /// if two records share an EntityName, and a missing key returns null, which SetUIWithData
        /// logs as an error.
        /// </summary>
        private SurvivorRangeByHqLevelData GetCachedStaticData(string packName)
        {
            if (survivorRangeData == null)
            {
                survivorRangeData = new Dictionary<string, SurvivorRangeByHqLevelData>();
                List<SurvivorRangeByHqLevelData> dataArray = staticData.GetAllDataComponents<SurvivorRangeByHqLevelData>();

                for (int i = 0; i < dataArray.Count; ++i)
                    survivorRangeData.Add(dataArray[i].EntityName, dataArray[i]);
            }

            SurvivorRangeByHqLevelData result;
            return survivorRangeData.TryGetValue(packName, out result) ? result : null;
        }

        private void SetUIWithData(SurvivorRangeByHqLevelData data, int hqLevel)
        {
            // The title is set before the null check, so it still appears when no data is found.
            AvailableLevelTitle.text = localizationManager.GetString(AvailableLevelLocalization);

            if (data == null)
            {
                logger.LogError("No SurvivorRangeByHQLevelData");
                return;
            }

            // Both per-level arrays are indexed by hqLevel - 1, so HQ level 1 reads index 0 and
            // each array needs at least hqLevel entries.
            SurvivorRangeByHqLevelData.SurvivorRarity minRarity = data.minByHQLevel[hqLevel - 1];
            SurvivorRangeByHqLevelData.SurvivorRarity maxRarity = data.maxByHQLevel[hqLevel - 1];

            // Different grades split the range into two rows, the min grade and the max grade.
            if (minRarity.grade != maxRarity.grade) // Its Needed To Show TWO Rarities.
            {
                SetAvailableLevelUI(true);

                SetGradeIcon(AvailableLevelIcon1, AvailableLevelGrade1, minRarity.grade);
                SetGradeIcon(AvailableLevelIcon2, AvailableLevelGrade2, maxRarity.grade);

                // The min-grade row runs from its level up to SurvivorLevelMax, so level 3 renders
                // as the range 3 to 6. At level 6, only the single level is shown.
                if (minRarity.level != SurvivorLevelMax) // Under-max
                {
                    // ex) 1 ~ 6 Pro
                    AvailableLevelText1.text = string.Format(LevelRangeTextFormat, minRarity.level, SurvivorLevelMax);
                }
                else // Max
                {
                    // ex) 6 Pro
                    AvailableLevelText1.text = string.Format(localizationManager.GetString(LevelTextFormat), minRarity.level);
                }

                // The max-grade row runs from SurvivorLevelMin up to its level, so level 2 renders
                // as the range 1 to 2. At level 1, only the single level is shown.
                if (maxRarity.level != SurvivorLevelMin) // Over-min
                {
                    // ex) 1 ~ 2 Special
                    AvailableLevelText2.text = string.Format(LevelRangeTextFormat, SurvivorLevelMin, maxRarity.level);
                }
                else // Min
                {
                    // ex) 1 Special
                    AvailableLevelText2.text = string.Format(localizationManager.GetString(LevelTextFormat), maxRarity.level);
                }
            }
            else // No need to show TWO Rarities.
            {
                // With one grade, a single row spans minRarity.level to maxRarity.level, so levels
                // 3 and 5 give the range 3 to 5.
                SetAvailableLevelUI(false);

                SetGradeIcon(AvailableLevelIcon1, AvailableLevelGrade1, minRarity.grade);
                AvailableLevelText1.text = string.Format(LevelRangeTextFormat, minRarity.level, maxRarity.level);
                //// Equals to ~ say, "6 Master", "3 ~ 5 Pro", "1 ~ 2 Special"
            }

            // The at-least bundle uses the same hqLevel - 1 index as the min and max arrays.
            SurvivorRangeByHqLevelData.SurvivorUniqueLevelBundle bundleData = data.atLeastByHQLevel[hqLevel - 1];

            // The branches cover 0, 1 and 2 entries, and any larger count only logs an error,
            // leaving the at-least section as the previous call set it.
            if (bundleData.bundle.Count == 0)
            {
                // No data to show, just hide.
                ContainsAtLeastGameObject.SetActive(false);
            }
            else if (bundleData.bundle.Count == 1)
            {
                ContainsAtLeastTitle.text = localizationManager.GetString(ContainsAtLeastLocalization);
                ContainsAtLeastGameObject.SetActive(true);

                SurvivorRangeByHqLevelData.SurvivorRarityAndCountPair currentBundle = bundleData.bundle[0];

                SetContainsAtLeastUI(false);

                SetGradeIcon(ContainsAtLeastIcon1, ContainsAtLeastGrade1, currentBundle.rarity.grade);
                // A level of 0 is shown as "?" in the level format in place of a number.
                ContainsAtLeastText1.text = currentBundle.rarity.level == 0 ?
                    string.Format(localizationManager.GetString(LevelTextFormat), "?") :
                    string.Format(localizationManager.GetString(LevelTextFormat), currentBundle.rarity.level);
                EnsureNumber1.text = string.Format(EnsuringNumberTextFormat, currentBundle.count);
            }
            else if (bundleData.bundle.Count == 2)
            {
                ContainsAtLeastTitle.text = localizationManager.GetString(ContainsAtLeastLocalization);
                ContainsAtLeastGameObject.SetActive(true);

                SurvivorRangeByHqLevelData.SurvivorRarityAndCountPair firstMinBundle = bundleData.bundle[0];
                SurvivorRangeByHqLevelData.SurvivorRarityAndCountPair secondMinBundle = bundleData.bundle[1];

                // Shows both at-least slots, with entry 0 in slot 1 and entry 1 in slot 2.
                SetContainsAtLeastUI(true);

                SetGradeIcon(ContainsAtLeastIcon1, ContainsAtLeastGrade1, firstMinBundle.rarity.grade);
                SetGradeIcon(ContainsAtLeastIcon2, ContainsAtLeastGrade2, secondMinBundle.rarity.grade);

                ContainsAtLeastText1.text = firstMinBundle.rarity.level == 0 ?
                    string.Format(localizationManager.GetString(LevelTextFormat), "?") :
                    string.Format(localizationManager.GetString(LevelTextFormat), firstMinBundle.rarity.level);

                ContainsAtLeastText2.text = secondMinBundle.rarity.level == 0 ?
                    string.Format(localizationManager.GetString(LevelTextFormat), "?") :
                    string.Format(localizationManager.GetString(LevelTextFormat), secondMinBundle.rarity.level);

                EnsureNumber1.text = string.Format(EnsuringNumberTextFormat, firstMinBundle.count);
                EnsureNumber2.text = string.Format(EnsuringNumberTextFormat, secondMinBundle.count);
            }
            else
            {
                logger.LogError("Survivors count which are ensured by data exceeds what current UI can handle");
            }
        }

        /// <summary>
        /// When there are too few sprites, this only warns and still indexes GradeIconList by the
        /// enum's integer value.
        /// </summary>
        private void SetGradeIcon(Image icon, Text text, GradeEnum grade)
        {
            if (GradeIconList.Count < GradeIconCount)
            {
                logger.LogWarning("Icons which are in IconList are insufficient.");
            }

            icon.sprite = GradeIconList[(int)grade];
            // The grade name comes from the localization key that RefugeeUtil maps to the grade.
            text.text = localizationManager.GetString(RefugeeUtil.GetGradeLocalizationData(grade));
            //// say, "Master", "Pro", "Special"
        }

        /// <summary>
        /// Slot 1 is always shown, and isTwo switches slot 2's grade, text and icon and the parent
        /// of its text object.
        /// </summary>
        private void SetAvailableLevelUI(bool isTwo)
        {
            if (isTwo)
            {
                this.AvailableLevelGrade1.gameObject.SetActive(true);
                this.AvailableLevelGrade2.gameObject.SetActive(true);
                this.AvailableLevelText1.gameObject.SetActive(true);
                this.AvailableLevelText2.gameObject.SetActive(true);
                this.AvailableLevelIcon1.gameObject.SetActive(true);
                this.AvailableLevelIcon2.gameObject.SetActive(true);

                this.AvailableLevelText1.transform.parent.gameObject.SetActive(true);
                this.AvailableLevelText2.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                this.AvailableLevelGrade1.gameObject.SetActive(true);
                this.AvailableLevelGrade2.gameObject.SetActive(false);
                this.AvailableLevelText1.gameObject.SetActive(true);
                this.AvailableLevelText2.gameObject.SetActive(false);
                this.AvailableLevelIcon1.gameObject.SetActive(true);
                this.AvailableLevelIcon2.gameObject.SetActive(false);

                this.AvailableLevelText1.transform.parent.gameObject.SetActive(true);
                this.AvailableLevelText2.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Works like SetAvailableLevelUI, and also switches the EnsureNumber count labels.
        /// </summary>
        private void SetContainsAtLeastUI(bool isTwo)
        {
            if (isTwo)
            {
                this.ContainsAtLeastGrade1.gameObject.SetActive(true);
                this.ContainsAtLeastGrade2.gameObject.SetActive(true);
                this.ContainsAtLeastText1.gameObject.SetActive(true);
                this.ContainsAtLeastText2.gameObject.SetActive(true);
                this.ContainsAtLeastIcon1.gameObject.SetActive(true);
                this.ContainsAtLeastIcon2.gameObject.SetActive(true);
                this.EnsureNumber1.gameObject.SetActive(true);
                this.EnsureNumber2.gameObject.SetActive(true);

                this.ContainsAtLeastText1.transform.parent.gameObject.SetActive(true);
                this.ContainsAtLeastText2.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                this.ContainsAtLeastGrade1.gameObject.SetActive(true);
                this.ContainsAtLeastGrade2.gameObject.SetActive(false);
                this.ContainsAtLeastText1.gameObject.SetActive(true);
                this.ContainsAtLeastText2.gameObject.SetActive(false);
                this.ContainsAtLeastIcon1.gameObject.SetActive(true);
                this.ContainsAtLeastIcon2.gameObject.SetActive(false);
                this.EnsureNumber1.gameObject.SetActive(true);
                this.EnsureNumber2.gameObject.SetActive(false);

                this.ContainsAtLeastText1.transform.parent.gameObject.SetActive(true);
                this.ContainsAtLeastText2.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Diamond gets the diamond button color, and Gas and Supply share the resource color. Any
        /// other currency tints the button red, logs a warning and leaves the currency images
        /// unchanged.
        /// </summary>
        private void ChangeCurrencyButtonImage(Currency currency)
        {
            if (currency == Currency.Diamond)
            {
                this.PurchaseButton.color = AlertPopup.DiamondColorButton;
                this.DiamondImageObject.SetActive(true);
                this.SupplyImageObject.SetActive(false);
                this.GasImageObject.SetActive(false);
            }
            else if (currency == Currency.Gas)
            {
                this.PurchaseButton.color = AlertPopup.ResourceColorButton;
                this.GasImageObject.SetActive(true);
                this.DiamondImageObject.SetActive(false);
                this.SupplyImageObject.SetActive(false);
            }
            else if (currency == Currency.Supply)
            {
                this.PurchaseButton.color = AlertPopup.ResourceColorButton;
                this.SupplyImageObject.SetActive(true);
                this.DiamondImageObject.SetActive(false);
                this.GasImageObject.SetActive(false);
            }
            else
            {
                this.PurchaseButton.color = Color.red;
                this.logger.LogWarning("The Currency not implemented yet");
            }
        }
    }
}
