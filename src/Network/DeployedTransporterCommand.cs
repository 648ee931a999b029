/*
 * Reports to the combat endpoint that a cargo truck was deployed, sending the truck's id in a
 * session payload and expecting only a result code back.
 */
namespace Obbenor.Game.Network
{
	public class DeployedTransporterCommand : ServerCommand<DeployedTransporterCommand.Payload, CommandResponse>
	{
		private const string CommandUrl = "/combat/deployed_transporter/1";

		public DeployedTransporterCommand(string cargoTruckId)
		{
			commandUrl = CommandUrl;
			payload = new Payload(networkManager, cargoTruckId);
		}

		public class Payload : SessionCommandPayload
		{
			public string CargoTruckId;

			public Payload(
				NetworkManager networkManager,
				string cargoTruckId) : base(networkManager)
			{
				CargoTruckId = cargoTruckId;
			}
		}
    }
}
