/*
 * Supplies the current time by forwarding to the GlobalManager singleton's clock.
 */
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using System;

namespace Obbenor.Game.Unity
{
    public class UnityTimeSource : ITimeSource, ISingleton
    {
        public DateTime GetTime()
        {
            return GlobalManager.Instance.GetTime();
        }
    }
}
