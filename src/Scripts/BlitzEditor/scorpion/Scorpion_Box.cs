/*
 * Maps a four-byte record of Width, Height, X and Y to and from a byte list at a start index the
 * caller gives. Both methods use one layout, so a record read and then written back to the same
 * index keeps its bytes in place.
 */
using System.Collections.Generic;

namespace CaldaZa
{
    public class Scorpion_Box : BlitzType
    {
        public BlitzByte Width;
        public const int Width_Offset = 0;
        public BlitzByte Height;
        public const int Height_Offset = 1;
        public BlitzByte X;
        public const int X_Offset = 2;
        public BlitzByte Y;
        public const int Y_Offset = 3;
        public const int SizeOf = 4;

        public void FromByteArray(IList<byte> array, int offset)
        {
            // The literal added to offset for each field must match that field's _Offset constant.
            // With offset 10, Width, Height, X and Y land at 10, 11, 12 and 13.
            Width.FromByteArray(array, offset);
            Height.FromByteArray(array, 1 + offset);
            X.FromByteArray(array, 2 + offset);
            Y.FromByteArray(array, 3 + offset);
        }

        public void ToByteArray(IList<byte> array, int offset)
        {
            Width.ToByteArray(array, offset);
            Height.ToByteArray(array, 1 + offset);
            X.ToByteArray(array, 2 + offset);
            Y.ToByteArray(array, 3 + offset);
        }
    }
}
