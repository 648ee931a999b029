using System.Collections.Generic;
using Obbenor.Game.Assets;

namespace Obbenor.Game.Data
{
    /// <summary>
    /// Describes a site grid that is Width by Height cells. Only the west and south sides have wall
    /// end entries. Nature entries carry their own grid positions.
    /// </summary>
    public class SiteData : StaticDataComponent
    {
        public string SiteName; // Name of the site
        public List<AssetLink> SitePrefabs; // The prefab for each grid cell in the site
        public int Width; // The width of the site
        public int Height; // The height of the site
        public StructureUserData WestWallEnd; // The wall end that is used for the western side
        public StructureUserData SouthWallEnd; // The wall end that is used for the southern side
        public string CornerNatureObject; // Corner filling nature for large sites
        public List<StructureUserData> Nature; // The set of nature structures to be used for the environment
    }
}
