/*
 * Finds and caches the middle segments of the west and south walls. When either cached value is
 * null, its getter recomputes both. Each wall-end grid cell from the site user data is converted
 * to a world position through the navigation grid and passed to WallUtil.
 */
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class WallSectionHelper : MonoBehaviour
    {
        private Structure westWallMidSection;
        private Structure southWallMidSection;

        private static Context context => MainContext.Instance;
        private WorldEngine worldEngine => context.GetInstance<WorldEngine>(true);

        public Structure GetWestWallMidsection()
        {
            if(westWallMidSection == null)
            {
                UpdateWallMidSections();
            }

            return westWallMidSection;
        }

        public Structure GetSouthWallMidsection()
        {
            if (southWallMidSection == null)
            {
                UpdateWallMidSections();
            }

            return southWallMidSection;
        }

        /// <summary>
        /// The getters refresh only while their cached value is null, so a non-null cached segment
        /// stays until this method is called again.
        /// </summary>
        public void UpdateWallMidSections()
        {
            westWallMidSection = UpdateWallMidSection(new Vec2(worldEngine.SiteUserData.WestWallEnd.GridPosX, worldEngine.SiteUserData.WestWallEnd.GridPosY));
            southWallMidSection = UpdateWallMidSection(new Vec2(worldEngine.SiteUserData.SouthWallEnd.GridPosX, worldEngine.SiteUserData.SouthWallEnd.GridPosY));
        }

        private Structure UpdateWallMidSection(Vec2 sampleGridPosition)
        {
            return WallUtil.GetMiddleWallSegment(worldEngine.World.NavGrid.GetGridSquarePostion((int)sampleGridPosition.x, (int)sampleGridPosition.y), worldEngine.World);
        }
    }
}
