/*
 * Saves a bunker's stored gas and supply amounts to the server, keyed by building id and sent with
 * the session data.
 */
namespace Obbenor.Game.Network
{
    public class UpdateBunkerResourcesCommand: ServerCommand<UpdateBunkerResourcesCommand.Payload, CommandResponse>
    {
        const string CommandUrl = "/building/bunker/save/1";

        public UpdateBunkerResourcesCommand(string buildingId, int gasAmount, int supplyAmount)
        {
            commandUrl = CommandUrl;
            payload = new Payload(networkManager, buildingId, gasAmount, supplyAmount);
        }

        public class Payload: SessionCommandPayload
        {
            public string BuildingId;
            /// <summary>
            /// The amounts are sent as given; nothing here checks for negative or out-of-range
            /// values.
            /// </summary>
            public int GasAmount;
            public int SupplyAmount;

            public Payload(NetworkManager networkManager, string buildingId, int gasAmount, int supplyAmount): base(networkManager)
            {
                BuildingId = buildingId;
                GasAmount = gasAmount;
                SupplyAmount = supplyAmount;
            }
        }
    }
}
