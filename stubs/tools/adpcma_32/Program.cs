// Stand-in for adpcma_32.exe, the ADPCM-A encoder of the Neo Geo's YM2610: adpcma_32 <input.wav> <output>.
// The Neo Geo compiler hands it a 16-bit mono .wav at 18500 Hz and reads back the raw ADPCM-A data: 4 bits a sample,
// the first sample in the high nibble. The chip decodes a nibble n at step index s (0..48) by adding
// (2 * (n & 7) + 1) * Steps[s] / 8, negated when bit 3 is set, to a 12-bit accumulator that wraps around,
// then moves s by StepMoves[n & 7]. Both start at 0 for each sample. The encoder follows that decoder and picks,
// for each sample, the nibble that brings the accumulator closest to the sample's top 12 bits without wrapping.
using System;
using System.IO;

static class Program
{
    static readonly int[] Steps =
    {
        16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45, 50, 55, 60, 66, 73, 80, 88, 97, 107, 118, 130, 143, 157,
        173, 190, 209, 230, 253, 279, 307, 337, 371, 408, 449, 494, 544, 598, 658, 724, 796, 876, 963, 1060, 1166,
        1282, 1411, 1552
    };

    static readonly int[] StepMoves = { -1, -1, -1, -1, 2, 5, 7, 9 };

    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: adpcma_32 <input.wav> <output>");
            return 1;
        }
        var samples = Wav.ReadMono(args[0]);
        File.WriteAllBytes(args[1], Wav.Pack(Encode(samples)));
        Console.WriteLine("ADPCM-A: " + samples.Length + " samples, " + (samples.Length + 1) / 2 + " bytes");
        return 0;
    }

    static byte[] Encode(short[] samples)
    {
        var nibbles = new byte[samples.Length];
        int accumulator = 0, step = 0;
        for (var i = 0; i < samples.Length; i++)
        {
            var target = samples[i] >> 4;
            int best = 0, bestError = int.MaxValue;
            for (var n = 0; n < 16; n++)
            {
                var next = accumulator + Delta(n, step);
                if (next < -2048 || next > 2047)
                    continue;
                var error = Math.Abs(next - target);
                if (error < bestError)
                {
                    best = n;
                    bestError = error;
                }
            }
            nibbles[i] = (byte)best;
            accumulator += Delta(best, step);
            step = Math.Min(48, Math.Max(0, step + StepMoves[best & 7]));
        }
        return nibbles;
    }

    static int Delta(int nibble, int step)
    {
        var delta = (2 * (nibble & 7) + 1) * Steps[step] / 8;
        return (nibble & 8) != 0 ? -delta : delta;
    }
}
