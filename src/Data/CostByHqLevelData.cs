/*
 * A cost currency with a list of amounts that goes by HQ level.
 */
namespace Obbenor.Game.Data
{
    using System.Collections.Generic;
    using Obbenor.Game.Core;

    public class CostByHqLevelData : StaticDataComponent
    {
        public Currency CostType;
        public List<int> AmountByHqLevel;
    }
}
