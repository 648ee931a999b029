/*
 * Logs text messages at three severities: plain, warning and error.
 */
namespace Obbenor.Game.Util
{
    public interface ILoggerHandler
    {
        void Log(string message);
        void LogWarning(string message);
        void LogError(string message);
    }
}
