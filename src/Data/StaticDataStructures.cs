/*
 * Shared serializable structures. StructureUserData places a named object, with an Id, on grid
 * coordinates, and ZombieCount holds start and maximum counts for one zombie type. The Tags list
 * of StructureUserData is excluded from JSON, and the type makes sure that list is never null
 * after construction or deserialization.
 */
using Obbenor.Game.Assets;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
    [Serializable]
    public class StructureUserData
    {
        public int GridPosX;
        public int GridPosY;

        public string ObjectName;

        public string Id;
        /// <summary>
        /// Never read from or written to JSON, so tags saved here do not survive serialization.
        /// </summary>
        [JsonIgnore]
        public List<Obbenor.Game.Core.StructureTag> Tags;

        public StructureUserData() {
            Tags = new List<Obbenor.Game.Core.StructureTag>();
        }

        public StructureUserData(StructureUserData other) {
            this.GridPosX = other.GridPosX;
            this.GridPosY = other.GridPosY;
            this.ObjectName = other.ObjectName;
            this.Id = other.Id;
            // The reference is copied, so both objects share one Tags list and a change through
            // either shows in both.
            this.Tags = other.Tags;
        }

        /// <summary>
        /// Json.NET runs this after it fills the object, replacing a null Tags with an empty list.
        /// </summary>
        [System.Runtime.Serialization.OnDeserializedAttribute]
        private void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            if (this.Tags == null)
            {
                this.Tags = new List<Core.StructureTag>();
            }
        }
    }

    [Serializable]
    public class ZombieCount
    {
        public string ZombieType;
        public int MaxCount;
        public int StartCount;
    }
}
