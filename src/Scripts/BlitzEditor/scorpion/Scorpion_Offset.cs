/*
 * Maps an eight-byte record to and from a byte list, one field per byte in declaration order:
 * width and height, four edge values, then a center point. Reading and writing use the same
 * indices, so a record read from one position and written back to that position lands on the same
 * bytes.
 */
using System.Collections.Generic;

namespace CaldaZa
{
    public class Scorpion_Offset : BlitzType
    {
        public BlitzByte Width;
        public const int Width_Offset = 0;
        public BlitzByte Height;
        public const int Height_Offset = 1;
        public BlitzByte Left;
        public const int Left_Offset = 2;
        public BlitzByte Up;
        public const int Up_Offset = 3;
        public BlitzByte Right;
        public const int Right_Offset = 4;
        public BlitzByte Down;
        public const int Down_Offset = 5;
        public BlitzByte CenterX;
        public const int CenterX_Offset = 6;
        public BlitzByte CenterY;
        public const int CenterY_Offset = 7;
        public const int SizeOf = 8;

        public void FromByteArray(IList<byte> array, int offset)
        {
            // Each literal added to offset repeats the matching _Offset constant, so changing the
            // layout means editing both places and SizeOf. A record at offset 16 covers indices 16
            // through 23.
            Width.FromByteArray(array, offset);
            Height.FromByteArray(array, 1 + offset);
            Left.FromByteArray(array, 2 + offset);
            Up.FromByteArray(array, 3 + offset);
            Right.FromByteArray(array, 4 + offset);
            Down.FromByteArray(array, 5 + offset);
            CenterX.FromByteArray(array, 6 + offset);
            CenterY.FromByteArray(array, 7 + offset);
        }

        public void ToByteArray(IList<byte> array, int offset)
        {
            Width.ToByteArray(array, offset);
            Height.ToByteArray(array, 1 + offset);
            Left.ToByteArray(array, 2 + offset);
            Up.ToByteArray(array, 3 + offset);
            Right.ToByteArray(array, 4 + offset);
            Down.ToByteArray(array, 5 + offset);
            CenterX.ToByteArray(array, 6 + offset);
            CenterY.ToByteArray(array, 7 + offset);
        }
    }
}
