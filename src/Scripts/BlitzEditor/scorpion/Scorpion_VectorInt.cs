/*
 * Reads and writes a two-byte X, Y pair at an index the caller gives, with X first and Y in the
 * next byte.
 */
using System.Collections.Generic;

namespace CaldaZa
{
    public class Scorpion_VectorInt : BlitzType
    {
        public BlitzByte X;
        public const int X_Offset = 0;
        public BlitzByte Y;
        public const int Y_Offset = 1;
        /// <summary>
        /// A pair at offset 6 covers indices 6 and 7.
        /// </summary>
        public const int SizeOf = 2;

        public void FromByteArray(IList<byte> array, int offset)
        {
            X.FromByteArray(array, offset);
            Y.FromByteArray(array, 1 + offset);
        }

        public void ToByteArray(IList<byte> array, int offset)
        {
            X.ToByteArray(array, offset);
            Y.ToByteArray(array, 1 + offset);
        }
    }
}
