/*
 * Fills one row of a grade summary with a grade icon, the localized grade name and a level or
 * level range taken from one arrival info record.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class BuildingInfoQSEntry : MonoBehaviour
    {
        public UISpriteList GradeImage;
        public Text GradeText;
        public Text LevelText;
        const string GradeTextMinMaxFormat = "Lv.{0} ~ {1}";
        const string GradeTextFormat = "Lv.{0}";

        #region Properties
        static Context context
        {
            get { return MainContext.Instance; }
        }

        LocalizationManager localizationManager
        {
            get { return context.GetInstance<LocalizationManager>(true); }
        }
        #endregion

        public void SetValue(ArrivalRefugeeInfoData.ArrivalRefugeeInfo arrivalInfo)
        {
            // The grade's enum value is cast to int and used as the sprite index.
            GradeImage.ChangeImage((int)arrivalInfo.Grade);
            GradeText.text = localizationManager.GetString(Util.RefugeeUtil.GetGradeLocalizationData(arrivalInfo.Grade));
            // A real range shows both ends, so MinLevel 3 and MaxLevel 7 give "Lv.3 ~ 7"; when
            // MinLevel is not below MaxLevel only MinLevel is shown, as "Lv.3".
            if (arrivalInfo.MinLevel < arrivalInfo.MaxLevel)
            {
                LevelText.text = string.Format(GradeTextMinMaxFormat, arrivalInfo.MinLevel, arrivalInfo.MaxLevel);
            }
            else
            {
                LevelText.text = string.Format(GradeTextFormat, arrivalInfo.MinLevel);
            }
        }
    }
}
