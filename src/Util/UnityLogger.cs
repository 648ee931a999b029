/*
 * Implements the singleton and logger-handler interfaces with empty bodies, so every message
 * passed in is discarded.
 */
using Obbenor.Game.IOC;
using UnityEngine;

namespace Obbenor.Game.Util
{
    public class UnityLogger : ISingleton, ILoggerHandler
    {
        public void Log(string message)
        {
        }

        public void LogWarning(string message)
        {
        }

        public void LogError(string message)
        {
        }
    }
}
