/*
 * Unlocks a paid slot for an assignment, sending the assignment id and the payment choice through
 * PaymentCommandPayload.
 */
namespace Obbenor.Game.Network
{
    public class UnlockPaidSlotCommand: ServerCommand<UnlockPaidSlotCommand.Payload, CommandResponse>
    {
        const string CommandUrl = "/people/unlock_paidslot/1";

        public UnlockPaidSlotCommand(string assignmentId, bool payWithExtraDiamonds)
        {
            commandUrl = CommandUrl;
            // The payment flag is passed before the assignment id, which reverses the
            // constructor's order.
            payload = new Payload(networkManager, payWithExtraDiamonds, assignmentId);
        }

        public class Payload : PaymentCommandPayload
        {
            public string AssignmentId;

            public Payload(NetworkManager networkManager, bool payWithExtraDiamonds, string assignmentId) : base(networkManager, payWithExtraDiamonds)
            {
                AssignmentId = assignmentId;
            }
        }
    }
}
