// Stand-in for PicoAdp: the Sega Pico ADPCM encoder the Mega Drive compiler calls.
// The Pico plays sound on a NEC uPD7759 fed in slave mode, clocked at 1.28 MHz (twice the chip's standard 640 kHz). The exact stream the original tool writes
// is not known here; this one follows the uPD7759 format as the MAME and PicoDrive decoders read it:
// - one start byte, which the chip discards;
// - blocks of 256 nibbles (header 0x40 | (divider - 1), then 128 bytes), the last one of n nibbles
//   (header 0x80 | (divider - 1), then n - 1, then the bytes), each nibble played for divider * 4 clocks;
// - the end: a header 0x00, a short silence that stops the chip.
// A nibble moves the 9-bit sample by the step table below and the step state by the state table.
using System;
using System.Collections.Generic;

namespace PicoAdp
{
    public static class PicoAdpManager
    {
        public struct PicoDiv
        {
            /// <summary>
            /// The sample rate the chip plays at with this divider.
            /// </summary>
            public int Frequency;

            /// <summary>
            /// The divider: the chip plays a nibble every Value * 4 clocks.
            /// </summary>
            public int Value;
        }

        private const int Clock = 1280000;

        private static readonly int[,] Steps =
        {
            { 0,  0,  1,  2,  3,   5,   7,  10,  0,   0,  -1,  -2,  -3,   -5,   -7,  -10 },
            { 0,  1,  2,  3,  4,   6,   8,  13,  0,  -1,  -2,  -3,  -4,   -6,   -8,  -13 },
            { 0,  1,  2,  4,  5,   7,  10,  15,  0,  -1,  -2,  -4,  -5,   -7,  -10,  -15 },
            { 0,  1,  3,  4,  6,   9,  13,  19,  0,  -1,  -3,  -4,  -6,   -9,  -13,  -19 },
            { 0,  2,  3,  5,  8,  11,  15,  23,  0,  -2,  -3,  -5,  -8,  -11,  -15,  -23 },
            { 0,  2,  4,  7, 10,  14,  19,  29,  0,  -2,  -4,  -7, -10,  -14,  -19,  -29 },
            { 0,  3,  5,  8, 12,  16,  22,  33,  0,  -3,  -5,  -8, -12,  -16,  -22,  -33 },
            { 1,  4,  7, 10, 15,  20,  29,  43, -1,  -4,  -7, -10, -15,  -20,  -29,  -43 },
            { 1,  4,  8, 13, 18,  25,  35,  53, -1,  -4,  -8, -13, -18,  -25,  -35,  -53 },
            { 1,  6, 10, 16, 22,  31,  43,  64, -1,  -6, -10, -16, -22,  -31,  -43,  -64 },
            { 2,  7, 12, 19, 27,  37,  51,  76, -2,  -7, -12, -19, -27,  -37,  -51,  -76 },
            { 2,  9, 16, 24, 34,  46,  64,  96, -2,  -9, -16, -24, -34,  -46,  -64,  -96 },
            { 3, 11, 19, 29, 41,  57,  79, 117, -3, -11, -19, -29, -41,  -57,  -79, -117 },
            { 4, 13, 24, 36, 50,  69,  96, 143, -4, -13, -24, -36, -50,  -69,  -96, -143 },
            { 4, 16, 29, 44, 62,  85, 118, 175, -4, -16, -29, -44, -62,  -85, -118, -175 },
            { 6, 20, 36, 54, 76, 104, 144, 214, -6, -20, -36, -54, -76, -104, -144, -214 },
        };

        private static readonly int[] StateChanges = { -1, -1, 0, 0, 1, 2, 2, 3, -1, -1, 0, 0, 1, 2, 2, 3 };

        /// <summary>
        /// The divider (1 to 64) whose sample rate is nearest to the frequency.
        /// </summary>
        public static PicoDiv GetBestDiv(int frequency)
        {
            var best = new PicoDiv();
            for (var value = 1; value <= 64; value++)
            {
                var rate = Clock / (value * 4);
                if (best.Value == 0 || Math.Abs(rate - frequency) < Math.Abs(best.Frequency - frequency))
                {
                    best.Value = value;
                    best.Frequency = rate;
                }
            }
            return best;
        }

        /// <summary>
        /// Encodes 16-bit samples played at the divider's rate. Returns the stream, padded to a whole number of
        /// 16-bit words, and its length in bytes.
        /// </summary>
        public static (byte[] bytes, int realLength) Encode(short[] samples, int divValue)
        {
            var output = new List<byte> { 0xff };
            var rate = (divValue - 1) & 0x3f;
            var sample = 0;
            var state = 0;

            for (var start = 0; start < samples.Length; start += 256)
            {
                var count = Math.Min(256, samples.Length - start);
                if (count == 256)
                {
                    output.Add((byte)(0x40 | rate));
                }
                else
                {
                    output.Add((byte)(0x80 | rate));
                    output.Add((byte)(count - 1));
                }

                var data = 0;
                for (var i = 0; i < count; i++)
                {
                    var nibble = BestNibble(samples[start + i] >> 7, sample, state);
                    sample += Steps[state, nibble];
                    state = Math.Max(0, Math.Min(15, state + StateChanges[nibble]));

                    if ((i & 1) == 0)
                    {
                        data = nibble << 4;
                        if (i == count - 1)
                            output.Add((byte)data);
                    }
                    else
                    {
                        output.Add((byte)(data | nibble));
                    }
                }
            }

            output.Add(0x00);
            if ((output.Count & 1) == 1)
                output.Add(0x00);

            return (output.ToArray(), output.Count);
        }

        /// <summary>
        /// The nibble that brings the decoded sample nearest to the target.
        /// </summary>
        private static int BestNibble(int target, int sample, int state)
        {
            var best = 0;
            var bestError = int.MaxValue;
            for (var nibble = 0; nibble < 16; nibble++)
            {
                var error = Math.Abs(sample + Steps[state, nibble] - target);
                if (error < bestError)
                {
                    best = nibble;
                    bestError = error;
                }
            }
            return best;
        }
    }
}
