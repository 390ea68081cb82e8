// Shared by the ADPCM encoder stand-ins (adpcma_32, and ADPCMb_Encode links it): reads the samples of a PCM .wav file.
using System;
using System.IO;
using System.Text;

static class Wav
{
    /// <summary>
    /// The 16-bit samples of an 8- or 16-bit PCM .wav file, its channels mixed to one.
    /// </summary>
    public static short[] ReadMono(string path)
    {
        var bytes = File.ReadAllBytes(path);
        if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            throw new InvalidDataException(path + " is not a .wav file");

        int channels = 0, bits = 0, dataStart = -1, dataLength = 0;
        for (var position = 12; position + 8 <= bytes.Length;)
        {
            var id = Encoding.ASCII.GetString(bytes, position, 4);
            var length = BitConverter.ToInt32(bytes, position + 4);
            if (id == "fmt ")
            {
                if (BitConverter.ToInt16(bytes, position + 8) != 1)
                    throw new InvalidDataException(path + " is not PCM");
                channels = BitConverter.ToInt16(bytes, position + 10);
                bits = BitConverter.ToInt16(bytes, position + 22);
            }
            else if (id == "data")
            {
                dataStart = position + 8;
                dataLength = Math.Min(length, bytes.Length - dataStart);
                break;
            }
            position += 8 + length + (length & 1);
        }
        if (dataStart < 0 || channels < 1 || (bits != 8 && bits != 16))
            throw new InvalidDataException(path + " has no 8- or 16-bit PCM data");

        var frameSize = channels * bits / 8;
        var samples = new short[dataLength / frameSize];
        for (var i = 0; i < samples.Length; i++)
        {
            var sum = 0;
            for (var c = 0; c < channels; c++)
            {
                var at = dataStart + i * frameSize + c * bits / 8;
                sum += bits == 16 ? BitConverter.ToInt16(bytes, at) : (bytes[at] - 128) << 8;
            }
            samples[i] = (short)(sum / channels);
        }
        return samples;
    }

    /// <summary>
    /// Nibbles packed two to a byte, the first in the high half; an odd count ends with a zero nibble.
    /// </summary>
    public static byte[] Pack(byte[] nibbles)
    {
        var bytes = new byte[(nibbles.Length + 1) / 2];
        for (var i = 0; i < nibbles.Length; i++)
            bytes[i / 2] |= (byte)((i & 1) == 0 ? nibbles[i] << 4 : nibbles[i]);
        return bytes;
    }
}
