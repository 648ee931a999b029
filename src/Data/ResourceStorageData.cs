/*
 * Static data for storage capacity per resource kind, with a protection percentage.
 */
namespace Obbenor.Game.Data
{
    public class ResourceStorageData : StaticDataComponent
    {
        public int SupplyStorage;
        public int GasStorage;
        public int ZChemicalStorage;
        public int PeopleStorage;
        public float ProtectionRatePct;
    }
}
