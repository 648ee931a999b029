namespace Obbenor.Host
{
    public class DbgLogger : Obbenor.Game.IOC.ISingleton, Obbenor.Game.Util.ILoggerHandler
    {
        public void Log(string message) { UnityEngine.Debug.Log("[game] " + message); }
        public void LogWarning(string message) { UnityEngine.Debug.LogWarning("[game] " + message); }
        public void LogError(string message) { UnityEngine.Debug.LogError("[game] " + message + "\n" + new System.Diagnostics.StackTrace(1, true)); }
    }
}
