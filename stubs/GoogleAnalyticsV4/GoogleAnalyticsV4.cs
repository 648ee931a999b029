// Stand-in for the Google Analytics (v4) Unity plugin's GoogleAnalyticsV4 component: accepts the
// calls the game makes and sends nothing.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour {
    public void StartSession() {
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value) {
    }

    public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping) {
    }

    public void LogItem(string transID, string name, string sku, string category, double price, long quantity) {
    }
}
