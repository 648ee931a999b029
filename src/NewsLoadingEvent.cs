/*
 * A loading step that, when the user data manager returns news, stores it in a popup container on
 * the global in-game information.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;

namespace Obbenor.Game
{
    namespace Unity
    {
        public class NewsLoadingEvent : ILoadingEvent
        {
            private static Context context { get { return MainContext.Instance; } }
            private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }

            public void StartEvent()
            {
                NewsPopupData newsData = userDataManager.CheckOutNews();
                if (newsData != null)
                {
                    GlobalManager.Instance.GetIngameInformation().NewsPopupContainer = new NewsPopupContainer(newsData);
                }
            }

            public bool IsEventFinish()
            {
                // Always finished, so the loading loop moves on at once without waiting a frame.
                return true;
            }
        }
    }
}
