namespace Obbenor.Game.Data
{
    using Obbenor.Game.Assets;

    /// <summary>
    /// Prefab and weapon for the refugee, assigned and resting states.
    /// </summary>
    public class PeopleVariantsData : StaticDataComponent
    {
        public AssetLink RefugeePrefab;
        public string RefugeeWeapon;

         public AssetLink AssignedPrefab;
        public string AssignedWeapon;

        //This prefab will be added on the structure and the assigned prefab will be removed.
        public AssetLink RestingPrefab;
        public string RestingWeapon;
    }
}
