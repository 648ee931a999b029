/*
 * Holds the settings that travel with one spawned object: occupant lists, health and armor
 * adjustments, resource contents, weapon attributes and several spawn flags. The constructor gives
 * every list and both weapon attribute objects an empty instance, so callers can add entries
 * without null checks.
 */
using Obbenor.Game.Data;
using System.Collections.Generic;

namespace Obbenor.Game.World
{
    public class UserSpawnAttributes
    {
        public List<ObjectSpec> PassengersOrResidents;
        public List<ObjectSpec> Assignees;
        public List<ObjectSpec> Refugees;
        public float HpBonusPct;
        public float HpBonus;
        public float StartingHP;
        public List<CurrencyAmount> ResourceContent;
        public bool UnderConstruction;
        public bool IsRefugee;
        public bool IsAdvertisementPawn;
        public float MovementSpeedBonusCoef;
        public float ArmorBonus;
        public WeaponSpawnAttributes WeaponAttributes;
        public WeaponSpawnAttributes WeaponOnDeathAttributes;

        public UserSpawnAttributes()
        {
            PassengersOrResidents = new List<ObjectSpec>();
            Assignees = new List<ObjectSpec>();
            Refugees = new List<ObjectSpec>();
            HpBonusPct = 0;
            // StartingHP starts at -1 rather than 0. HpBonus, IsRefugee, MovementSpeedBonusCoef
            // and ArmorBonus are not set here, so they keep the language defaults of 0 or false.
            StartingHP = -1;
            ResourceContent = new List<CurrencyAmount>();
            UnderConstruction = false;
            IsAdvertisementPawn = false;
            WeaponAttributes = new WeaponSpawnAttributes();
            WeaponOnDeathAttributes = new WeaponSpawnAttributes();
        }
    }
}
