namespace Obbenor.Game.Data
{
    using Obbenor.Game.Assets;

    public class CargoTruckData : StaticDataComponent
    {
        public int SeatCount;
        public AssetLink TruckPrefab;
        /// <summary>
        /// Left out of CSV export, so the UI prefab has to be set in the editor.
        /// </summary>
        [PreventExportCSV]
        public AssetLink UIPrefab;

        /// <summary>
        /// The distance from an enemy at which the truck will stop to unload.
        /// </summary>
        public float ObstacleStoppingDistance = 2;

        /// <summary>
        /// A negative value releases the pawns before the truck reaches the loader.
        /// </summary>
        public float ReleaseOffset = -1; // distance from the PawnLoader Object in meters before releasing pawns            
        public float ReleaseSpreadRadius = 1; // Radius in meters for pawns to spawn that were transported by truck. 
    }
}
