/*
 * A command payload that also carries the network manager's current session ID, captured once at
 * construction; the parameterless constructor leaves SessionID null.
 */
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;

namespace Obbenor.Game.Network 
{
    public class SessionCommandPayload : CommandPayload 
    {
        public string SessionID;

        public SessionCommandPayload(NetworkManager networkManager) : base(networkManager) 
        {
            SessionID = networkManager.CurrentSessionId;
        }

        public SessionCommandPayload() { }
    }
}
