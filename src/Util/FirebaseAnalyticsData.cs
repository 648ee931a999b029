/*
 * Declares groups of fixed text labels, one class of string constants per topic, such as diamond
 * spending, combat results, ad events and popup choices. There is no logic, shared state or call
 * order here, only values for other code to pass along. Because the members are const, each value
 * is compiled into every caller, so editing one changes the text produced only once those callers
 * are rebuilt.
 */
namespace Obbenor.Game.Util {
	/// <summary>
	/// The text produced is the string value, not the member name. Values are kept exactly as
	/// written, including spacing and capitalisation, so any code that matches on them must use the
	/// exact string.
	/// </summary>
	public class DiamondSpentCategoryValue{
		public const string Tutorial = "Tutorial";
		public const string Residence = "Residence";
		public const string Shield = "Shield";
		public const string DropdownMenu = "Dropdown Menu";
		public const string ResourceBuying = "Resource Buying";
		public const string Instant = "Instant";
		public const string JustForTime = "Just for Time";
		public const string TimeAndResource = "Time And Resource";
		public const string AllWarkersAreBusy = "Intant Finish when All Workers are Busy";
		public const string InstantFinishAnotherUpgrade = "Instant Finish when finishing another upgrade";
		public const string NotEnoughResource = "Not enough Resource";
		public const string FinishingUpReinforcing = "Finishing Up Reinforcing";
		public const string AtTransporter = "at Transporter";
		public const string AtReinforceAll = "at Reinforce All";
	}

	/// <summary>
	/// Accept has the same text as AdRewardEventName.Accept, so the text alone does not tell the
	/// two apart.
	/// </summary>
	public class PeopleManagementStatusName {
		public const string Accept = "Accept";
		public const string Reject = "Reject";
		public const string Assigned = "Assigned";
		public const string Unassigned = "Unassigned";
		public const string Banish = "Banish";
	}

	/// <summary>
	/// Each value equals its member name, except that the multi-word names are split by a space, as
	/// in Leave Battle and Time Out.
	/// </summary>
	public class PvPCombatResultStatusName {
		public const string Win = "Win";
		public const string Loss = "Loss";
		public const string LeaveBattle = "Leave Battle";
		public const string TimeOut = "Time Out";
	}

	public class AdUserEventActionName {
		public const string Impression = "Impression";
		public const string Click = "Click";
		public const string ButtonClick = "Button Click";
	}

	/// <summary>
	/// The member Priveiw holds the text "Preview"; refer to the member as it is spelled.
	/// </summary>
	public class ScoutCategoryName {
		public const string WorldMap = "World Map";
		public const string Priveiw = "Preview";
	}

	/// <summary>
	/// Several labels carry a bracketed qualifier, such as "Cancel (Build)". The qualifier is part
	/// of the stored text, not a separate value.
	/// </summary>
	public class ResourceSpentCategoryName {
		public const string SiteProduced = "Site Produced";
		public const string PvP = "PvP";
		public const string PvE = "PvE";
		public const string Store = "Store";
		public const string InSiteObstacles = "Obstacles (in-site)";
		public const string ExchangeZombiesInTransporter = "Exchange zombies in Transporter";
		public const string BuyBuilding = "Buy Building";
		public const string UpgradeBuilding = "Upgrade Building";
		public const string RemoveObstacle = "Remove Obstacle";
		public const string RemoveTree = "Remove Tree (Stone)";
		public const string ReplaceObstacle = "Replace Obstacle";
		public const string Scout = "Scout";
		public const string BuyTransporter = "Buy Transporter";
		public const string UpgradeTransporter = "Upgrade Transporter";
		public const string ReinforceZombies = "Reinforce Zombies ";
		public const string ReinforceAllZombies = "Reinforce All zombies";
		public const string ResearchZombies = "Research Zombies (Z-lab)";
		public const string ResearchWeapons = "Research Weapons (Garage)";
		public const string Ads = "Ads";
		public const string Achievements = "Achievements";
		public const string BuildCancel = "Cancel (Build)";
		public const string TransporterCancel = "Cancel (Transpoter)";
		public const string ReinforceCancel = "Cancel (Reinforce)";
		public const string UpgradeBuildingCancel = "Cancel (Upgrade Building)";
		public const string UpgradeTransporterCancel = "Cancel (Upgrade Transporter)";
		public const string ZLabUpgradeResearchCancel = "Cancel (Z-lab Research Upgrade)";
		public const string GarageUpgradeResearchCancel = "Cancel (Garage Research Upgrade)";
		public const string RemoveTreeCancel = "Cancel (Remove Tree)";
		public const string FacebookLike = "Facebook Like";
	}

	public class ReplayLogTypeName {
		public const string AttackLog = "Attack Log";
		public const string DefenseLog = "Defense Log";
	}

	/// <summary>
	/// The member Refugge holds the text "Refugee".
	/// </summary>
	public class PvERewardTypeName {
		public const string Refugge = "Refugee";
	}
	
	/// <summary>
	/// RemindLater produces "Remind", not its member name.
	/// </summary>
	public class RatingUserActionTypeName {
		public const string OpenPopup = "Open Popup";
		public const string Rating = "Rating";
		public const string RemindLater = "Remind";
		public const string NoThanks = "No Thanks";
	}

	public class UIClickName {
		public const string HomeScene = "Home Scene";
		public const string PeopleManagementButton = "People Management Button";
		public const string Setting = "Setting";
		public const string News = "News";
	}
	
	/// <summary>
	/// Mixes single labels with a format string that pairs two of them.
	/// </summary>
	public class AdRewardEventName {
		/// <summary>
		/// Composite format that joins two labels: string.Format(TwoWordsFormat, WatchAds,
		/// BeforeWatchingAds) gives "Watch Ads (Before watching ads)".
		/// </summary>
		public const string TwoWordsFormat = "{0} ({1})";
		public const string ZombiesWithResources = "Zombies with Resources";
		public const string DoubleRewardAtCombat = "Double Reward at Combat";
		public const string ExtraTransporter = "Extra Transporter";
		public const string WatchAds = "Watch Ads";
		public const string ClosePopup = "Close Pop-up";
		public const string Accept = "Accept";
		public const string BeforeWatchingAds = "Before watching ads";
		public const string Complete = "Complete";
		public const string Rewards = "Rewards";
		public const string AfterWatchingAds = "After watching ads";
	}
	
	/// <summary>
	/// DontShowThisAgainToday produces only the short text "Dont".
	/// </summary>
	public class NewsPopupActionType {
		public const string DontShowThisAgainToday = "Dont";
		public const string OK = "OK";
		public const string Cancel = "Cancel";
	}
}
