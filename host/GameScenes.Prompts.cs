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

        // The settings panel and its two tabs, one on at a time, each showing its content while it
        // is on: the settings, and the news list (on its own window, hidden until shown), whose
        // elements are made from one prefab, with the badges of new news on the tab and the panel's
        // button.
        static void SettingNews(SettingNewsUIManager settingNewsUIManager)
        {
            settingNewsUIManager.SettingUI = Child<SettingUI>(settingNewsUIManager.UIObject.transform, "SettingUI");
            UnityEngine.UI.ToggleGroup tabs = settingNewsUIManager.UIObject.AddComponent<UnityEngine.UI.ToggleGroup>();
            settingNewsUIManager.SettingTap = Child<UnityEngine.UI.Toggle>(settingNewsUIManager.UIObject.transform, "SettingTab");
            settingNewsUIManager.SettingTap.group = tabs;
            settingNewsUIManager.SettingTap.onValueChanged.AddListener(settingNewsUIManager.OnSettingsToggled);
            UnityEngine.UI.Toggle newsTab = Child<UnityEngine.UI.Toggle>(settingNewsUIManager.UIObject.transform, "NewsTab");
            newsTab.group = tabs;
            NewsUI newsUI = Hidden(settingNewsUIManager.UIObject.transform, "NewsUI").AddComponent<NewsUI>();
            newsUI.UIObject = newsUI.gameObject;
            newsUI.NewsScrollRect = ScrollView(newsUI, "NewsScrollRect");
            newsUI.ElementPanel = newsUI.NewsScrollRect.content.gameObject;
            GameObject elementPrefab = StandInScenes.NewPrefab("NewsElement");
            elementPrefab.AddComponent<NewsElementUI>();
            StandInScenes.FillPlaceholders(elementPrefab);
            newsUI.NewsElementPrefab = elementPrefab;
            newsUI.NewsTabBadge = Hidden(newsTab, "Badge");
            newsUI.NewsButtonBadge = Hidden(settingNewsUIManager, "NewsButtonBadge");
            newsTab.onValueChanged.AddListener(on =>
            {
                if (on)
                {
                    newsUI.Init();
                    newsUI.DisplayUI();
                }
                else
                {
                    newsUI.DisableUI();
                }
            });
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
