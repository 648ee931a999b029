/*
 * String constants naming content views, so callers share one spelling instead of repeating
 * literals. Each value equals its field name exactly.
 */
using UnityEngine;

namespace Obbenor.Game.Util
{
    public class ContentViewName
    {
        /// <summary> Shop view name </summary>
        public const string Shop = "Shop";
        public const string Treasure = "Treasure";
        public const string Shield = "Shield";
        public const string People = "People";
        public const string WorldMap = "WorldMap";
        public const string PvP = "PvP";
        public const string PvE = "PvE";
        public const string Scout = "Scout";
        public const string Win = "Win";
        public const string Lose = "Lose";
        /// <summary>
        /// This is the ordinary string "None", not null or empty, so checks must compare against
        /// this text.
        /// </summary>
        public const string None = "None";
        public const string EmptyTruck = "EmptyTruck";
        /// <summary>
        /// String lookups must use this exact spelling, since the value matches the field name
        /// character for character.
        /// </summary>
        public const string PeopleManagerment = "PeopleManagerment";
        public const string PlayerInfo = "PlayerInfo";
        public const string BattleLog = "BattleLog";
        public const string Replay = "Replay";
        public const string Achievement = "Achievement";
        public const string Settings = "Settings";
        public const string LeaderBoard = "LeaderBoard";
        public const string Rename = "Rename";
        public const string Refill = "Refill";
    }
}
