// Stand-in for the LZMAtools plugin (LZMA compression of byte arrays), handing on to
// SharpCompress's LZMA. Byte layout, as the classic LZMA-alone format: 5 bytes of LZMA properties,
// the uncompressed length as 8 bytes little-endian, then the LZMA stream.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

public static class LZMAtools {
    public enum LZMADictionarySize {
        Dict256KiB = 256 * 1024
    }

    const int PropertiesLength = 5;
    const int HeaderLength = PropertiesLength + 8;

    public static byte[] CompressByteArrayToLZMAByteArray(byte[] inByteArray, LZMADictionarySize dictionarySize) {
        var output = new MemoryStream();
        output.Position = HeaderLength;
        byte[] properties;
        using(var lzma = new LzmaStream(new LzmaEncoderProperties(false, (int)dictionarySize), false, output)) {
            lzma.Write(inByteArray, 0, inByteArray.Length);
            properties = lzma.Properties;
        }
        byte[] result = output.ToArray();
        Array.Copy(properties, result, PropertiesLength);
        BitConverter.TryWriteBytes(new Span<byte>(result, PropertiesLength, 8), (long)inByteArray.Length);
        if(!BitConverter.IsLittleEndian)
            Array.Reverse(result, PropertiesLength, 8);
        return result;
    }

    public static byte[] DecompressLZMAByteArrayToByteArray(byte[] inByteArray) {
        if(inByteArray.Length < HeaderLength)
            throw new InvalidDataException("LZMA data shorter than its header");
        byte[] properties = new byte[PropertiesLength];
        Array.Copy(inByteArray, properties, PropertiesLength);
        byte[] lengthBytes = new byte[8];
        Array.Copy(inByteArray, PropertiesLength, lengthBytes, 0, 8);
        if(!BitConverter.IsLittleEndian)
            Array.Reverse(lengthBytes);
        long length = BitConverter.ToInt64(lengthBytes, 0);
        var input = new MemoryStream(inByteArray, HeaderLength, inByteArray.Length - HeaderLength);
        var result = new byte[length];
        using(var lzma = new LzmaStream(properties, input, input.Length, length)) {
            int read = 0;
            while(read < length) {
                int n = lzma.Read(result, read, (int)(length - read));
                if(n <= 0)
                    throw new InvalidDataException("LZMA stream ended early");
                read += n;
            }
        }
        return result;
    }
}
