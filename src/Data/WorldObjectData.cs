using Obbenor.Game.Assets;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
    /// <summary>
    /// Base of StructureData and WarTruckData. Health defaults to 100 and Armor to 0 when the JSON
    /// omits them.
    /// </summary>
    public class WorldObjectData : StaticDataComponent
    {
        // Base Health when the component is initialised prior to world plan being loaded
        public float Health = 100.0f;
        // Amount of damage mitigation will be applied to all attacks on this object
        public float Armor;
        // Any animation prefab for the in-world object in addition to any already in the scene at times like world plan loading
        public AssetLink Prefab;
        // The attack component for the in-world object used when AttackableComponent string pulled from world plan is null
        public string DefaultWeapon;
    }
}
