using Obbenor.Game.UI;
using Obbenor.Game.Unity;

namespace Obbenor.Host
{
    public static partial class GameScenes
    {
        // The loading screen's under-attack screen, hidden until the sign-in tells of an attack on
        // the player's base.
        static UnderAttackUI UnderAttackScreen(LoadingManager loadingManager)
        {
            UnderAttackUI underAttackUI = Child<UnderAttackUI>(loadingManager, "UnderAttackUI");
            underAttackUI.UIObject = Hidden(underAttackUI, "UIObject");
            return underAttackUI;
        }
    }
}
