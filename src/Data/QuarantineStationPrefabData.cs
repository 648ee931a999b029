/*
 * Holds the west wall prefab for the quarantine station.
 */
namespace Obbenor.Game.Data
{
    using Obbenor.Game.Assets;

    public class QuarantineStationPrefabData : StaticDataComponent
    {
        public AssetLink WestWallPrefab;
    }
}
