/*
 * Upgrades a user action with a currency reward: a kind and an amount.
 */
using Newtonsoft.Json;
using Obbenor.Game.Core;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
    public class RemovableComponent : UserActionComponent
    {
        public Currency RewardCurrency;
        public int RewardAmount;
    }
}
