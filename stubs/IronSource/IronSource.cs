// Stand-in for the IronSource ad SDK (IronSource, IronSourceConfig, IronSourceAdUnits,
// IronSourceEvents, IronSourcePlacement, IronSourceError): no ad network is reached. An ad is always
// ready and never capped; showing a rewarded video reports it opened, started, rewarded, ended and
// closed at once through IronSourceEvents.
using System;

public class IronSource {
    static readonly IronSource agent = new IronSource();

    public static IronSource Agent { get { return agent; } }

    // The reward that the ad network's dashboard would give for a placement.
    const string RewardName = "Reward";
    const int RewardAmount = 1;

    public void shouldTrackNetworkState(bool track) {
    }

    /// <summary>
    /// The app key and ad units are ignored, whereas the SDK's init sets up and loads those ad
    /// units.
    /// </summary>
    public void init(string appKey, params string[] adUnits) {
    }

    public void onApplicationPause(bool isPaused) {
    }

    public bool isRewardedVideoAvailable() {
        return true;
    }

    public bool isRewardedVideoPlacementCapped(string placementName) {
        return false;
    }

    public void showRewardedVideo(string placementName) {
        IronSourceEvents.RaiseRewardedVideoShown(new IronSourcePlacement(placementName, RewardName, RewardAmount));
    }

    public bool isInterstitialReady() {
        return true;
    }

    public bool isInterstitialPlacementCapped(string placementName) {
        return false;
    }

    /// <summary>
    /// Shows nothing, unlike the SDK, which displays an interstitial.
    /// </summary>
    public void showInterstitial(string placementName) {
    }

    public bool isOfferwallAvailable() {
        return true;
    }

    public void showOfferwall(string placementName) {
    }
}

public class IronSourceConfig {
    static readonly IronSourceConfig instance = new IronSourceConfig();

    public static IronSourceConfig Instance { get { return instance; } }

    public void setClientSideCallbacks(bool status) {
    }
}

public class IronSourceAdUnits {
    public const string REWARDED_VIDEO = "rewardedvideo";
}

public class IronSourceEvents {
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onRewardedVideoAdStartedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onRewardedVideoAdEndedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    /// <summary>
    /// This stub never raises the show-failed or availability-changed events, which the SDK raises
    /// on a failed show or an availability change.
    /// </summary>
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;

    internal static void RaiseRewardedVideoShown(IronSourcePlacement placement) {
        onRewardedVideoAdOpenedEvent?.Invoke();
        onRewardedVideoAdStartedEvent?.Invoke();
        onRewardedVideoAdRewardedEvent?.Invoke(placement);
        onRewardedVideoAdEndedEvent?.Invoke();
        onRewardedVideoAdClosedEvent?.Invoke();
    }
}

public class IronSourcePlacement {
    readonly string placementName, rewardName;
    readonly int rewardAmount;

    public IronSourcePlacement(string placementName, string rewardName, int rewardAmount) {
        this.placementName = placementName;
        this.rewardName = rewardName;
        this.rewardAmount = rewardAmount;
    }

    public string getPlacementName() {
        return placementName;
    }

    public string getRewardName() {
        return rewardName;
    }

    public int getRewardAmount() {
        return rewardAmount;
    }
}

public class IronSourceError {
    readonly int code;
    readonly string description;

    public IronSourceError(int code, string description) {
        this.code = code;
        this.description = description;
    }

    public int getErrorCode() {
        return code;
    }

    public string getDescription() {
        return description;
    }
}
