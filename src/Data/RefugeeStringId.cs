/*
 * Packs a refugee's level, grade, ability category, internal id and an optional legendary ability
 * into one underscore-separated string, and parses it back. Each segment is a short prefix
 * followed by an integer, and the enums are stored as their int values. Encoding and decoding
 * depend on the same prefixes and the same separator, so changing any constant breaks strings that
 * already exist.
 */
using Obbenor.Game.Data;
using System;
using System.Text;

namespace Obbenor.Game.Data
{
    public static class RefugeeStringId
    {
        private const string LevelPrefix = "L";
        private const string GradePrefix = "G";
        private const string CategoryPrefix = "C";
        private const string IdPrefix = "Id";
        private const string LegendaryAbilityPrefix = "LA";
        private const char Separator = '_';

        /// <summary>
        /// Builds "L{level}_G{grade}_C{category}_Id{id}". Example: level 3, grade 2, category 1, id
        /// 45 gives "L3_G2_C1_Id45". With legendaryAbility 7 it gives "L3_G2_C1_Id45_LA7".
        /// </summary>
        public static string EncodeRefugeeData(
            int level,
            GradeEnum grade,
            PeopleAbilityCategory category,
            int internalId,
            int legendaryAbility = -1)
        {
            // The capacity of 16 is only a starting size; the builder grows for longer ids.
            StringBuilder builder = new StringBuilder(LevelPrefix, 16);
            builder.Append(level);
            builder.Append(Separator);
            builder.Append(GradePrefix);
            builder.Append((int)grade);
            builder.Append(Separator);
            builder.Append(CategoryPrefix);
            builder.Append((int)category);
            builder.Append(Separator);
            builder.Append(IdPrefix);
            builder.Append(internalId);
            // Any negative value, including the default -1, leaves out the legendary segment.
            if (legendaryAbility >= 0)
            {
                builder.Append(Separator);
                builder.Append(LegendaryAbilityPrefix);
                builder.Append(legendaryAbility);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Returns false only when fewer than four segments exist, and in that case no ref value is
        /// changed.
        /// </summary>
        public static bool DecodeRefugeeData(string encodedId,
            ref int level,
            ref GradeEnum grade,
            ref PeopleAbilityCategory category,
            ref int internalId,
            ref int legendaryAbilityId)
        {
            string[] parsedStrings = encodedId.Split(Separator);
            if (parsedStrings.Length < 4)
                return false;

            // Prefixes are skipped by length, not checked. A segment that fails to parse sets its
            // value to 0, and a segment shorter than its prefix makes Substring throw.
            Int32.TryParse(parsedStrings[0].Substring(LevelPrefix.Length), out level);
            Int32 gradeId = 0;
            Int32.TryParse(parsedStrings[1].Substring(GradePrefix.Length), out gradeId);
            grade = (GradeEnum)gradeId;
            Int32 categoryId = 0;
            Int32.TryParse(parsedStrings[2].Substring(CategoryPrefix.Length), out categoryId);
            category = (PeopleAbilityCategory)categoryId;
            Int32.TryParse(parsedStrings[3].Substring(IdPrefix.Length), out internalId);
            // Without a fifth segment, legendaryAbilityId keeps its incoming value, so callers who
            // want -1 to mean none must pass -1 in.
            if (parsedStrings.Length > 4)
            {
                Int32.TryParse(parsedStrings[4].Substring(LegendaryAbilityPrefix.Length), out legendaryAbilityId);
            }

            return true;
        }
    }
}
