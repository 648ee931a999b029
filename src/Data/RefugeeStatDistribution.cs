/*
 * Static data holding refugee stat entries, one per Level and Grade pair, with HP and damage
 * spreads and a reload time. ValueRange is a min/max pair with a step size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
    public class RefugeeStatDistribution : StaticDataComponent
    {
        public List<RefugeeStatDistributionEntry> StatsDistribution;
    }

    [Serializable]
    public class RefugeeStatDistributionEntry
    {
        public int Level;
        public GradeEnum Grade;
        public ValueRange HPSpread;
        public ValueRange DamageSpread;
        public float ReloadTime;
    }

    [Serializable]
    public class ValueRange
    {
        public float Min;
        public float Max;
        /// <summary>
        /// The initializer and the constructor default both give a step of 1.
        /// </summary>
        public float Increment = 1f;
        public ValueRange(float min = 0f, float max = 0f, float increment = 1f)
        {
            this.Min = min;
            this.Max = max;
            this.Increment = increment;
        }
    }
}
