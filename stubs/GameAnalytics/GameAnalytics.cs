// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK.GameAnalytics and its settings):
// accepts the calls the game makes and sends nothing.
using System.Collections.Generic;

namespace GameAnalyticsSDK {
    public class GameAnalytics {
        public static Settings SettingsGA { get; } = new Settings();
    }

    public class Settings {
        // The platforms the keys are set for (RuntimePlatform values); none are set here.
        public List<object> Platforms { get; } = new List<object>();
        public List<string> Build { get; } = new List<string>();

        public void UpdateGameKey(int index, string gameKey) {
        }

        public void UpdateSecretKey(int index, string secretKey) {
        }
    }
}
