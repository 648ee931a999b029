/*
 * Describes one mission: its name and description texts, the building level and refugee level it
 * needs, the reward category, the grades that can be obtained, and portrait and illustration
 * assets.
 */
namespace Obbenor.Game.Data
{
    using UnityEngine;

    public class MissionDataComponent : StaticDataComponent
    {
        public string MissionName;
        public string Description;
        public string CarryOutDescription;
        public int MissionBuildingLevel;
        public int RequireRefugeeLevel;
        public PeopleAbilityCategory RewardCategory;
        public GradeEnum[] GettableGrades;
        public Obbenor.Game.Assets.AssetLink MissionPortrait;
        public Obbenor.Game.Assets.AssetLink MissionIllustration;
    }
}
