using Obbenor.Game.Data;
using Newtonsoft.Json;
using System;
using System.Text;
using Obbenor.Game.Unity;
using UnityEngine;

namespace Obbenor.Game.Util
{
    /// <summary>
    /// Static class for holding utility methods regarding compression.
    /// </summary>
    public static class CompressionUtil
    {
        /// <summary>
        /// Compresses a serializable object using LZMA.
        /// </summary>
        /// <returns>The resulting compressed string.</returns>
        /// <param name="obj">the object to compress</param>
        public static string CompressJsonObject(object obj)
        {
            // First we serialize using json, as that is how the results are sent around
            string serializedJsonObject = JsonConvert.SerializeObject(obj);
            // Then we compress that string down
            return CompressString(serializedJsonObject);
        }

        /// <summary>
        /// Compresses a string using LZMA.
        /// </summary>
        /// <returns>The resulting compressed string.</returns>
        /// <param name="stringToCompress">the string to compress</param>
        public static string CompressString(string stringToCompress)
        {
            // UTF-8 with Base64 keeps any text intact: DecompressString reverses the same three
            // steps in the opposite order.
            byte[] inputByteArray = Encoding.UTF8.GetBytes(stringToCompress);
            // A 256 KiB dictionary limits how far back matches are searched, trading ratio for
            // memory.
            byte[] compressedByteArray = LZMAtools.CompressByteArrayToLZMAByteArray(inputByteArray,
                LZMAtools.LZMADictionarySize.Dict256KiB);
            // Base64 output is about four thirds of the compressed byte length, so 300 bytes
            // become 400 characters.
            string resultingString = System.Convert.ToBase64String(compressedByteArray);
            return resultingString;
        }

        /// <summary>
        /// Decompresses a compressed LZMA string and returns the object ot it.
        /// </summary>
        /// <returns>The decompressed object.</returns>
        /// <param name="compressedData">Compressed string.</param>
        public static T DecompressJsonObject<T>(string compressedData)
        {
            // Since the uncompress process produces a string, we need to deserialize it using json
            string decodedString = DecompressString(compressedData);
            // Input must have been written by CompressJsonObject or CompressString; other text
            // makes FromBase64String throw a FormatException before any decompression.
            return JsonConvert.DeserializeObject<T>(decodedString);
        }

        /// <summary>
        /// Decompresses a compressed LZMA string and returns the string as expected.
        /// </summary>
        /// <returns>The uncompressed string.</returns>
        /// <param name="compressedData">Compressed string.</param>
        public static string DecompressString(string compressedData)
        {
            // Null input throws ArgumentNullException here.
            byte[] compressedBytes = System.Convert.FromBase64String(compressedData);
            byte[] data = LZMAtools.DecompressLZMAByteArrayToByteArray(compressedBytes);
            string decodedString = Encoding.UTF8.GetString(data);
            return decodedString;
        }
    }
}
