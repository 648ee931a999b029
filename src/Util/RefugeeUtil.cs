/*
 * Gives static helpers for a quarantine station's refugees and for grade text keys. The list
 * methods read the station's refugee arrival data and turn each listed id into a world object
 * through the world engine. They keep only those ids whose object stands on a grid square occupied
 * by a quarantine station, which IsRefugeeInQuarantineStation checks. Services and the local user
 * data come from MainContext on every access, so each call sees the context's state at that
 * moment.
 */
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.World;
using Obbenor.Game.IOC;

namespace Obbenor.Game.Util
{
    /**
 * Util class of refugee
 
 */
    public class RefugeeUtil 
    {

        /// <summary>
        /// None of these properties is cached; userDataModel in particular calls GetLocalUserData
        /// again on every read.
        /// </summary>
        private static Context context { get { return MainContext.Instance; } }
        private static UserRefugeeManager userRefugeeManager { get { return context.GetInstance<UserRefugeeManager>(); } }
        private static UserDataModel userDataModel { get { return context.GetInstance<UserDataManager>().GetLocalUserData(); } }
        private static WorldEngine worldEngine { get { return context.GetInstance<WorldEngine>(); } }
        private static AssignmentManager assignmentManager { get { return context.GetInstance<AssignmentManager>(); } }
        private static IWorldEventHandler worldEventHandler { get { return context.GetInstance<IWorldEventHandler>(); } }
        /// <summary>
        /// Localization keys returned by GetGradeLocalizationData, one per grade.
        /// </summary>
        private const string JuniorGradeString = "rarity_common";
        private const string SeniorGradeString = "rarity_rare";
        private const string EliteGradeString = "rarity_elite";
        private const string HeroGradeString = "rarity_legendary";

        /// <summary>
        /// Public pack names, not referenced by any method in this class.
        /// </summary>
        public const string SurvivalPack = "BronzePack";
        public const string ElitePack = "SilverPack";
        public const string LegendaryPack = "GoldPack";

        /// <summary>
        /// Dead and living inhabitants, dead first, counting only those standing inside a
        /// quarantine station; unknown ids are skipped.
        /// </summary>
        public static List<string> GetRefugeesPhysicallyInStation(string stationId)
        {
            var inhabitants = new List<string>();
            RefugeeArrivalData arrivalData = userRefugeeManager.GetRefugeeArrivalData(userDataModel, stationId);

            // With no arrival data for the station, callers get an empty list rather than null.
            if (arrivalData == null)
            {
                return inhabitants;
            }

            // Dead ids are added before living ones, so the returned order follows that split
            // rather than arrival order.
            for (int i = 0; i < arrivalData.DeadInhabitants.Count; i++)
            {
                var worldObject = worldEngine.GetWorldObjectFromId(arrivalData.DeadInhabitants[i]);

                if (worldObject == null)
                {
                    continue;
                }

                if (IsRefugeeInQuarantineStation(worldObject))
                {
                    inhabitants.Add(arrivalData.DeadInhabitants[i]);
                }
            }

            for (int i = 0; i < arrivalData.CurrentInhabitants.Count; i++)
            {
                var worldObject = worldEngine.GetWorldObjectFromId(arrivalData.CurrentInhabitants[i]);

                if (worldObject == null)
                {
                    continue;
                }

                if (IsRefugeeInQuarantineStation(worldObject))
                {
                    inhabitants.Add(arrivalData.CurrentInhabitants[i]);
                }
            }

            return inhabitants;
        }

        /// <summary>
        /// Reads only CurrentInhabitants. For example, with 2 dead and 3 living refugees inside a
        /// station, this returns 3 ids while GetRefugeesPhysicallyInStation returns 5.
        /// </summary>
        public static List<string> GetAliveRefugeesPhysicallyInStation(string stationId)
        {
            var inhabitants = new List<string>();
            RefugeeArrivalData arrivalData = userRefugeeManager.GetRefugeeArrivalData(userDataModel, stationId);

            if (arrivalData == null)
            {
                return inhabitants;
            }

            for (int i = 0; i < arrivalData.CurrentInhabitants.Count; i++)
            {
                var worldObject = worldEngine.GetWorldObjectFromId(arrivalData.CurrentInhabitants[i]);

                if (worldObject == null)
                {
                    continue;
                }

                if (IsRefugeeInQuarantineStation(worldObject))
                {
                    inhabitants.Add(arrivalData.CurrentInhabitants[i]);
                }
            }

            return inhabitants;
        }

        /// <summary>
        /// Decides by position alone. The refugee's position is mapped to its nav grid square, and
        /// the refugee counts as inside when that square's occupying structure carries the
        /// QuarantineStation tag.
        /// </summary>
        public static bool IsRefugeeInQuarantineStation(WorldObject refugeeObject)
        {
            // The returned grid square is used without a null check.
            var refugeeGridSquare = worldEngine.World.NavGrid.GetGridSquareContainingPosition(refugeeObject.Position, true);
            // An empty square has no occupying structure, and then the result is false.
            var refugeeGridSquareStructure = refugeeGridSquare.OccupyingStructure;

            // Any quarantine station counts, not only the one whose id was given.
            if (refugeeGridSquareStructure != null && refugeeGridSquareStructure.HasTag(StructureTag.QuarantineStation))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns an empty string for grades not listed.
        /// </summary>
        public static string GetGradeLocalizationData(GradeEnum grade)
        {
            var locailizationData = string.Empty;
            switch (grade)
            {
                // Only the four listed grades are mapped; for example, Senior gives rarity_rare
                // and Hero gives rarity_legendary.
                case GradeEnum.Junior:
                    locailizationData = JuniorGradeString;
                    break;
                case GradeEnum.Senior:
                    locailizationData = SeniorGradeString;
                    break;
                case GradeEnum.Elite:
                    locailizationData = EliteGradeString;
                    break;
                case GradeEnum.Hero:
                    locailizationData = HeroGradeString;
                    break;
            }

            return locailizationData;
        }
    }
}
