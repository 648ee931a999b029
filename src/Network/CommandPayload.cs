/*
 * Holds the fields that command payloads share, together with the basic response shapes. The
 * NetworkManager constructor stamps the payload with the device id, a freshly generated command id
 * and the manager's current time. Gas, supply and diamond amounts stay zero until
 * SaveResourceInformation records them. Responses carry an integer result code, optionally with a
 * server time.
 */
namespace Obbenor.Game.Network
{
    using System;
    using Util;

    public abstract class CommandPayload
    {
        public string Duid;
        public Guid CommandID;
        public DateTime ActionTime;

        public float Gas;
        public float Supply;
        public float Diamond;

        public CommandPayload(NetworkManager networkManager)
        {
            Duid = networkManager.DeviceId;
            CommandID = NetworkManager.GenerateCommandID();
            ActionTime = networkManager.GetTime();
        }

        /// <summary>
        /// The parameterless form leaves every field at its default: a null device id, an empty
        /// Guid and DateTime.MinValue.
        /// </summary>
        public CommandPayload() { }

        public void SaveResourceInformation(float gas, float supply, float diamond)
        {
            Gas = gas;
            Supply = supply;
            Diamond = diamond;
        }
    }

    public class CommandResponse
    {
        public int Result;
    }

    public class CommandResponseWithTime : CommandResponse
    {
        public DateTime ResultTime;
    }
}
