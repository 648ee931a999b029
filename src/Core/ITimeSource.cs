/*
 * Implementers supply the time as a DateTime through a single GetTime call.
 */
using System;

namespace Obbenor.Game.Core
{
    public interface ITimeSource
    {
        DateTime GetTime();
    }
}
