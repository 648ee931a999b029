/*
 * Configures one news popup: its type, priority, prefab and texts, plus groups of settings that
 * each belong to one popup type, as the group comments show. Helper enums give the priority levels
 * and the pages the popup can lead to.
 */
namespace Obbenor.Game.Data
{
    using Obbenor.Game.Assets;
    using Obbenor.Game.Data;
    using UnityEngine;

    public class NewsPopupData : StaticDataComponent
    {
        /// <summary>
        /// The values are set by hand, with 100 for Highest down to 5 for Lowest, so reordering
        /// members does not change them.
        /// </summary>
        public enum Priority
        {
            Highest = 100,
            Middle = 25,
            Low = 10,
            Lowest = 5,
        }

        /// <summary>
        /// Store is fixed at 0 and the others follow in order as 1 to 4, so adding a member in the
        /// middle shifts the numbers of those after it.
        /// </summary>
        public enum GoToPage
        {
            Store = 0,
            WorldMapStage,
            WorldMapHUD,
            LeaguePopup,
            HomeSiteHUD,
        }

        public NewsPopupType NewsType;
        public Priority Prioirty;
        public AssetLink PopupPrefab;

        //Title, Description
        public string Title;
        public string Description;

        // for NewsPopupType.StandardWithImage
        public string ImageUrl;
        public string GATrackingID;

        //for NewsPopupType.PaidHardcurrency
        public bool LocalizeImage;
        public bool HaveDontShowAgain;
        public bool HaveDontShowAgainToday;
        public string ToggleMessage;
        public string ButtonLabel;

        // for NewsPopupType.PaidUpgrade
        public StoreData.StoreCategory ItemCategory;
        /// <summary>
        /// Starts as true, and StringItem and IntItem give the item.
        /// </summary>
        public bool isSpecificItem = true;
        public string StringItem;
        public int IntItem;

        // for NewsPopupType.StandardWithMessage
        public AssetLink ArrowPrefab;
        public GoToPage Page;

        /// <summary>
        /// Starts as false, and the object-name fields below go with it.
        /// </summary>
        public bool ObjectNameBaseArrow = false;
        public string ParentObjectNameForArrow;
        public string ObjectNameForArrow;
        public float ArrowPositionX;
        public float ArrowPositionY;
        /// <summary>
        /// Both anchor values default to 0.5.
        /// </summary>
        public float ArrowAnchorX = 0.5f;
        public float ArrowAnchorY = 0.5f;

        // for NewsPopupType.GoToHelpshift
        public int HelpShiftLandingFAQID;
        public int HelpShiftLandingFAQSectionID;
    }
}
