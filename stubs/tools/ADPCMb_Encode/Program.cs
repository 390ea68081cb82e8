// Stand-in for ADPCMb_Encode.exe, the ADPCM-B (delta-T) encoder of the Neo Geo's YM2610: ADPCMb_Encode -e <input.wav> <output>.
// The Neo Geo compiler hands it a 16-bit mono .wav (cartridge music, at its own rate) and reads back the raw ADPCM-B
// data: 4 bits a sample, the first sample in the high nibble. The chip decodes a nibble n by adding
// DeltaFactors[n] * step / 8 to a 16-bit accumulator (clamped), then scales step by StepFactors[n] / 64
// (kept within 127..24576); it starts at 0 with step 127. The encoder follows that decoder and picks,
// for each sample, the nibble that brings the accumulator closest to the sample.
using System;
using System.IO;

static class Program
{
    static readonly int[] DeltaFactors = { 1, 3, 5, 7, 9, 11, 13, 15, -1, -3, -5, -7, -9, -11, -13, -15 };

    static readonly int[] StepFactors = { 57, 57, 57, 57, 77, 102, 128, 153, 57, 57, 57, 57, 77, 102, 128, 153 };

    static int Main(string[] args)
    {
        if (args.Length != 3 || args[0] != "-e")
        {
            Console.Error.WriteLine("usage: ADPCMb_Encode -e <input.wav> <output>");
            return 1;
        }
        var samples = Wav.ReadMono(args[1]);
        File.WriteAllBytes(args[2], Wav.Pack(Encode(samples)));
        Console.WriteLine("ADPCM-B: " + samples.Length + " samples, " + (samples.Length + 1) / 2 + " bytes");
        return 0;
    }

    static byte[] Encode(short[] samples)
    {
        var nibbles = new byte[samples.Length];
        int accumulator = 0, step = 127;
        for (var i = 0; i < samples.Length; i++)
        {
            int best = 0, bestError = int.MaxValue;
            for (var n = 0; n < 16; n++)
            {
                var error = Math.Abs(Next(accumulator, n, step) - samples[i]);
                if (error < bestError)
                {
                    best = n;
                    bestError = error;
                }
            }
            nibbles[i] = (byte)best;
            accumulator = Next(accumulator, best, step);
            step = Math.Min(24576, Math.Max(127, step * StepFactors[best] / 64));
        }
        return nibbles;
    }

    static int Next(int accumulator, int nibble, int step)
    {
        return Math.Min(32767, Math.Max(-32768, accumulator + DeltaFactors[nibble] * step / 8));
    }
}
