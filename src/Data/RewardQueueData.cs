/*
 * Static data naming a queue of currency amounts handed out in list order.
 */
using System.Collections.Generic;

namespace Obbenor.Game.Data
{
    public class RewardQueueData : StaticDataComponent
    {
        public string QueueName;
        public List<CurrencyAmount> Queue;
    }
}
