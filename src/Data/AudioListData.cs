/*
 * Maps each audio type to its sound asset and its volume, gap time and limit settings. It also
 * lists every audio type name for display.
 */
namespace Obbenor.Game.Data
{
    using Assets; 
    using System.Collections.Generic;

    public class AudioListData : StaticDataComponent
    {
        public List<AudioListElement> AudioList;


        /// <summary>
        /// Converts each integer from 0 up to, but not including, Max into the enum and adds its
        /// name, so Max itself is never listed.
        /// </summary>
        public static List<string> GetAudioTypeToStringList()
        {
            List <string> enumList = new List<string>();
            for (int i = 0, size = (int)AudioDataType.Max; i < size; ++i)
            {
                AudioDataType type = (AudioDataType)i;
                enumList.Add(type.ToString());
            }
            return enumList;
        }
    }

    [System.Serializable]
    public class AudioListElement
    {
        public AudioDataType Type;
        public AssetLink SoundAsset;
        public float Volume;
        public float Gaptime;
        public int Limit;

    }
}
