/*
 * Shows one zombie type in a list: a portrait, the type's current level and an optional count. The
 * portrait is loaded asynchronously, and EntryObject is activated only once a sprite arrives.
 * EnableEntry switches the entry between its normal and tinted look and shows or hides the level.
 */
using UnityEngine;
using UnityEngine.UI;

using Obbenor.Game.IOC;
using Obbenor.Game.Data;
using Obbenor.Game.Assets;
using Obbenor.Game.Core;

namespace Obbenor.Game.UI
{
    public class ExpendedZombieEntry : MonoBehaviour
    {
        private static Context context { get { return MainContext.Instance; } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(true); } }
        private LockManager lockManager { get { return context.GetInstance<LockManager>(true); } }
        private AssetLoader assetLoader { get { return context.GetInstance<AssetLoader>(true); } }

        public GameObject EntryObject;
        public GameObject LevelObject;
        public GameObject CountObject;
        public Text LevelText;
        public Text CountText;
        public Image PortraitImage;

        public UIColorScaler EntryColorScaler;

        private const string CountFormat = "x{0}";

        public void DisplayZombieEntry(string zombieType, int count)
        {
            PortraitDataComponent portraitData = staticData.GetFirstDataComponent<PortraitDataComponent>(zombieType);
            int zombieLevel = lockManager.GetEntityLevel(zombieType);

            // Any count of zero or more is shown, e.g. 3 as "x3" and 0 as "x0"; a negative count
            // hides the count display.
            if (count >= 0)
            {
                CountText.text = string.Format(CountFormat, count);
                CountObject.SetActive(true);
            }
            else
            {
                CountObject.SetActive(false);
            }

            LevelText.text = zombieLevel.ToString();

            LoadSpriteAsset(portraitData.PortraitAsset);
        }

        public void EnableEntry(bool enable)
        {
            // The color scaler receives the inverted flag, so disabling the entry applies its
            // alternate color.
            EntryColorScaler.ChangeColor(!enable);
            LevelObject.SetActive(enable);
        }

        private void LoadSpriteAsset(AssetLink assetLink)
        {
            // With no asset link nothing is loaded and EntryObject is left as it was.
            if (assetLink.IsNull())
            {
                return;
            }

            assetLoader.Load(assetLink, (loadedAsset) =>
            {
                if (loadedAsset != null)
                {
                    // The "as" cast yields null if the loaded asset is not a Sprite.
                    PortraitImage.sprite = loadedAsset as Sprite;
                    EntryObject.SetActive(true);
                }
            }, true);
        }
    }
}
