/*
 * Starts an ability research in a given building, optionally finishing it at once, with the
 * payment choice carried by PaymentCommandPayload.
 */
namespace Obbenor.Game.Network
{
    public class StartArmoryUpgradeCommand: ServerCommand<StartArmoryUpgradeCommand.Payload, CommandResponse>
    {
        const string CommandUrl = "/building/research/ability/1";

        public StartArmoryUpgradeCommand(string abilityEntityName, string buildingId, bool isInstant, bool payWithExtraDiamonds)
        {
            commandUrl = CommandUrl;
            // The constructor arguments go to Payload, and then the object initializer writes the
            // same fields again along with Duid and SessionID. Because the initializer runs last,
            // its values are the ones sent.
            payload = new Payload(networkManager, payWithExtraDiamonds, abilityEntityName, buildingId, isInstant)
            {
                Duid = networkManager.DeviceId,
                SessionID = networkManager.CurrentSessionId,
                AbilityEntityName = abilityEntityName,
                BuildingId = buildingId,
                IsInstant = isInstant,
                PayWithExtraDiamonds = payWithExtraDiamonds
            };
        }

        public class Payload : PaymentCommandPayload
        {
            public string AbilityEntityName;
            public string BuildingId;
            public bool IsInstant;

            /// <summary>
            /// payWithExtraDiamonds is handed to the base constructor; the remaining three
            /// arguments fill this class's own fields.
            /// </summary>
            public Payload(NetworkManager networkManager, bool payWithExtraDiamonds, string abilityEntityName, string buildingId, bool isInstant) : base(networkManager, payWithExtraDiamonds)
            {
                AbilityEntityName = abilityEntityName;
                BuildingId = buildingId;
                IsInstant = isInstant;
            }
        }
    }
}
