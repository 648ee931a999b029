/*
 * Maps static data file names to a version number and a hash. Entries are stored as a list of
 * dictionaries, and a lookup returns the first one that contains the name. The short fields match
 * the JSON keys. The JsonIgnore properties give readable names over them without being written as
 * extra keys.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace Obbenor.Game.Data
{
    [Serializable]
    public class StaticDataVersionModel
    {
        public int version;
        public List<Dictionary<string, StaticDataFileVersionInfo>> file_data;

        public StaticDataFileVersionInfo GetDataForFileName(string fileName) {
            // Only the first dictionary holding the key counts; later duplicates are ignored. A
            // null file_data or a null fileName throws instead.
            Dictionary<string, StaticDataFileVersionInfo> entry = file_data.Find((Dictionary<string, StaticDataFileVersionInfo> item) => {
                return item.ContainsKey(fileName);
            });
            if (entry == null) {
                return null;
            }
            return entry[fileName];
        }
    }

    public class StaticDataFileVersionInfo
    {
        public int ver;
        public string h;

        [JsonIgnore]
        public int Version {
            get { return this.ver; }
            set { this.ver = value; }
        }

        [JsonIgnore]
        public string Hash {
            get { return this.h; }
            set { this.h = value; }
        }
    }
}
