/*
 * A user action that adds a StaticLevelData for its entity level.
 */
namespace Obbenor.Game.Data
{
    public class UpgradableComponent : UserActionComponent
    {
        public StaticLevelData EntityLevel;
    }
}
