/*
 * Payment command payload: the session payload from the base class plus a flag for paying with
 * extra diamonds.
 */
using Obbenor.Game.Core;

namespace Obbenor.Game.Network
{
    public class PaymentCommandPayload : SessionCommandPayload
    {
        public bool PayWithExtraDiamonds;

        public PaymentCommandPayload(NetworkManager networkManager, bool payWithExtraDiamonds)
            : base(networkManager)
        {
            PayWithExtraDiamonds = payWithExtraDiamonds;
        }
    }
}
