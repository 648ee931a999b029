/*
 * Composite format strings for string.Format, each a category prefix followed by one or two
 * numbered placeholders.
 */
using UnityEngine;

namespace Obbenor.Game.Util
{
    public class DaimondSpentCategoryFormat
    {
        public const string Resource = "Resource - {0}";
        public const string People = "People - {0}";
        /// <summary>
        /// Formats using {1} need two arguments, and string.Format throws FormatException with one.
        /// For example, ("Wall", 3) gives "New Building - Wall (3)".
        /// </summary>
        public const string NewBuilding = "New Building - {0} ({1})";
        public const string Upgrade = "Upgrade - {0} ({1})";
        public const string RemoveTree = "Remove Tree - {0} ({1})";
        public const string ReplaceObstacle = "Replace Obstacle - {0} ({1})";
        public const string ZLab = "Z Lab - {0} ({1})";
        /// <summary>
        /// The single variant leaves out the parenthesised second value, for callers with one
        /// argument.
        /// </summary>
        public const string ZLabSingle = "Z Lab - {0}";
        public const string WarTruck = "War Truck - {0} ({1})";
        public const string WarTruckSingle = "War Truck - {0}";
        public const string Reinforcing = "Reinforcing - {0} ({1})";
        public const string Scouting = "Scouting - {0}";
    }
}
