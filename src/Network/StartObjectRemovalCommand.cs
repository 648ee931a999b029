/*
 * Requests removal of one obstacle entity, optionally instant, sending its id and the payment
 * choice with the session data.
 */
namespace Obbenor.Game.Network
{
    /// <summary>
    /// The class is typed on the base CommandPayload, so code that reads payload through this class
    /// sees only the base type, even though a Payload subclass is stored.
    /// </summary>
    public class StartObjectRemovalCommand : ServerCommand<CommandPayload, CommandResponse>
    {
        /// <summary>
        /// FailMaxRemovableCountExceeded has no explicit value, so it follows Success and equals 1.
        /// </summary>
        public enum Result
        {
            Fail = -1,
            Success = 0,
            FailMaxRemovableCountExceeded    // 撤去中のオブジェクト数が上限を超えたため処理に失敗しました
        }

        const string CommandUrl = "/obstacles/remove/1";
	    
        public StartObjectRemovalCommand(string removingEntityId, bool isInstant, bool payWithExtraDiamonds)
        {
            commandUrl = CommandUrl;
            payload = new Payload(networkManager, payWithExtraDiamonds, removingEntityId, isInstant);
        }
	    
		public class Payload : PaymentCommandPayload
        {
            public string EntityId;
            public bool IsInstant;

            public Payload(NetworkManager networkManager, bool payWithExtraDiamonds, string entityId, bool isInstant): base(networkManager, payWithExtraDiamonds)
            {
                EntityId = entityId;
                IsInstant = isInstant;
            }
        }

        public class Response : CommandResponseWithTime
        {
        }
    }
}
