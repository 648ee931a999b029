/*
 * Reports the killing of a site zombie of the given type. The constructor sets only the endpoint
 * and a session payload holding the type, and no response handler or callback is defined here.
 */
namespace Obbenor.Game.Network
{
    public class KillZombieCommand : ServerCommand<KillZombieCommand.Payload, CommandResponse>
    {
        private const string CommandUrl = "/siteZombies/kill/1";

        public KillZombieCommand(string zombieType)
        {
            commandUrl = CommandUrl;

            payload = new Payload(networkManager, zombieType);
        }

        public class Payload : SessionCommandPayload
        {
            public string ZombieType;

            public Payload(NetworkManager networkManager, string zombieType) : base(networkManager)
            {
                ZombieType = zombieType;
            }
        }
    }
}
