/*
 * Static data for wall prefabs, with one list of asset links per wall shape: island, end,
 * straight, corner, T-junction and cross. It also holds one flag for how straight pieces are
 * picked.
 */
using Obbenor.Game.Assets;
using System.Collections.Generic;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
    public class WallPrefabData : StaticDataComponent
    {
        public List<AssetLink> Island;
        public List<AssetLink> End;
        public List<AssetLink> Straight;
        public List<AssetLink> Corner;
        public List<AssetLink> TJunction;
        public List<AssetLink> Cross;
        public bool UseFirstStraightExceptForRuns;
    }
}
