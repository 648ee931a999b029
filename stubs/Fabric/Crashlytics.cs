// Stand-in for Fabric's Crashlytics Unity SDK (Fabric.Crashlytics.Crashlytics): accepts the calls
// the game makes and sends nothing.
namespace Fabric.Crashlytics {
    public static class Crashlytics {
        public static void Log(string message) {
        }

        public static void RecordCustomException(string name, string reason, string stackTraceString) {
        }
    }
}
