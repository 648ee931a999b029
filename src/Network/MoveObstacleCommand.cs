/*
 * Tells the server an obstacle entity has moved to a new grid cell. Its payload derives from
 * PaymentCommandPayload instead of SessionCommandPayload, so along with the entity id and the X
 * and Y coordinates it carries whether to pay with extra diamonds. No response handler or callback
 * is defined here.
 */
namespace Obbenor.Game.Network
{
    public class MoveObstacleCommand : ServerCommand<CommandPayload, CommandResponse>
    {
        private const string CommandUrl = "/obstacles/move/1";

        public enum Result
        {
            Fail = -1,
            Success = 0,
        }

        public MoveObstacleCommand(string entityId, int newGridX, int newGridY, bool payWithExtraDiamonds)
        {
            commandUrl = CommandUrl;

            // The payment flag comes last in this constructor but first in the payload
            // constructor, so the arguments are reordered here.
            payload = new Payload(networkManager, payWithExtraDiamonds, entityId, newGridX, newGridY);
        }

        public class Payload : PaymentCommandPayload
        {
            public string EntityId;
            public int PosX;
            public int PosY;

            public Payload(NetworkManager networkManager, bool payWithExtraDiamonds, string entityId, int x, int y) 
                            : base(networkManager, payWithExtraDiamonds)
            {
                EntityId = entityId;
                PosX = x;
                PosY = y;
            }
        }
    }
}
