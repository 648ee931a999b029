// The news popup, the settings panel's news list, the store's Facebook like popup, whose reward
// flies to the resource bar.
using Obbenor.Game.UI;
using UnityEngine;

namespace Obbenor.Host
{
    public static partial class GameScenes
    {
        // The news popup's prefab, an asset of the asset bundles: closing it destroys the popup.
        static void RegisterNewsPopup()
        {
            GameObject prefab = StandInScenes.NewPrefab("NewsPopup");
            prefab.AddComponent<NewsPopupUI>().UIObject = prefab;
            StandInScenes.FillPlaceholders(prefab);
            StandInAssets.Register("NewsPopup", prefab);
        }

        // The settings panel and its news tab: the news list, hidden until shown, whose elements
        // are made from one prefab.
        static void SettingNews(SettingNewsUIManager settingNewsUIManager)
        {
            settingNewsUIManager.SettingUI = Child<SettingUI>(settingNewsUIManager.UIObject.transform, "SettingUI");
            NewsUI newsUI = Child<NewsUI>(settingNewsUIManager.SettingUI, "SettingNewsUI");
            settingNewsUIManager.SettingUI.SettingNewsUI = newsUI.gameObject;
            newsUI.UIObject = Hidden(newsUI, "UIObject");
            newsUI.NewsScrollRect = ScrollView(newsUI.UIObject.transform, "NewsScrollRect");
            newsUI.ElementPanel = newsUI.NewsScrollRect.content.gameObject;
            GameObject elementPrefab = StandInScenes.NewPrefab("NewsElement");
            elementPrefab.AddComponent<NewsElementUI>();
            StandInScenes.FillPlaceholders(elementPrefab);
            newsUI.NewsElementPrefab = elementPrefab;
        }

        // The like popup's prefab: its reward's icons fly to the resource bar some at a time.
        static GameObject FacebookLikePopup()
        {
            GameObject prefab = StandInScenes.NewPrefab("FacebookLikePopup");
            prefab.AddComponent<FacebookLikePopup>().CollectingRewardPrefab = UICollectingEffect("CollectingReward");
            StandInScenes.FillPlaceholders(prefab);
            return prefab;
        }

        // A reward's icons that fly from a popup to the resource bar some at a time.
        static GameObject UICollectingEffect(string name)
        {
            GameObject prefab = StandInScenes.NewPrefab(name);
            prefab.AddComponent<HomeSiteUICollectingEffectManager>().SpawnNumberPerTime = 1;
            StandInScenes.FillPlaceholders(prefab);
            return prefab;
        }
    }
}
