// The store's Facebook like popup, whose reward flies to the resource bar.
using Obbenor.Game.UI;
using UnityEngine;

namespace Obbenor.Host
{
    public static partial class GameScenes
    {
        // The like popup's prefab: its reward's icons fly to the resource bar some at a time.
        static GameObject FacebookLikePopup()
        {
            GameObject prefab = StandInScenes.NewPrefab("FacebookLikePopup");
            GameObject reward = StandInScenes.NewPrefab("CollectingReward");
            reward.AddComponent<HomeSiteUICollectingEffectManager>().SpawnNumberPerTime = 1;
            StandInScenes.FillPlaceholders(reward);
            prefab.AddComponent<FacebookLikePopup>().CollectingRewardPrefab = reward;
            StandInScenes.FillPlaceholders(prefab);
            return prefab;
        }
    }
}
