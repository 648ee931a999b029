/*
 * Static data for resource generation: currency kind, hourly rate, maximum held and a protection
 * percentage.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Newtonsoft.Json;
using UnityEngine;

namespace Obbenor.Game.Data
{
    public class ResourceGenerationData : StaticDataComponent
    {
        public Currency ResourceKind;
        public int ResourcePerHour;
        public int HoldsMax;
        public float ProtectionRatePct;
    }
}
