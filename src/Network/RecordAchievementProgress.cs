/*
 * Reports progress on an achievement. The payload carries the entity name and the amount the
 * progress went up by, sent as Amount. The class defines no response handler or callback.
 */
using System;

namespace Obbenor.Game.Network
{
    public class RecordAchievementProgress : ServerCommand<RecordAchievementProgress.Payload, CommandResponse>
    {
        private const string CommandUrl = "/achievement/record_progress/1";

        public RecordAchievementProgress(String entityName, int increasedAmount)
        {
            commandUrl = CommandUrl;

            payload = new Payload(networkManager, entityName, increasedAmount);
        }

        public class Payload : SessionCommandPayload
        {
            public string EntityName;
            public int Amount;

            public Payload(NetworkManager networkManager, string entityName, int amount) : base(networkManager)
            {
                EntityName = entityName;
                Amount = amount;
            }
        }
    }
}
