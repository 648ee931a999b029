/*
 * Static data for a war truck sub-ability. Its truck movement speed rate defaults to 1.0.
 */
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
    public class WarTruckSubAbilityData : StaticDataComponent
    {
        public SubAbilityType AbilityType;
        public AssetLink AbilityImage;
        public bool TurnOnAtStart;
        public float TruckMovementSpeedRate = 1.0f;
    }
}
