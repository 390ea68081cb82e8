/*
 * Packs a Scorpion_Box and a BlitzWord tag into a six-byte record, handing the first four bytes to
 * the box's own methods and the rest to the tag.
 */
using System.Collections.Generic;

namespace CaldaZa
{
    public class Scorpion_HurtBox : BlitzType
    {
        public const int Coll_Offset = 0;
        public BlitzWord Tag;
        public const int Tag_Offset = 4;
        public const int SizeOf = 6;

        public void FromByteArray(IList<byte> array, int offset)
        {
            Coll.FromByteArray(array, offset);
            // Tag starts right after the four bytes given by Scorpion_Box.SizeOf, so it spans
            // indices 4 and 5 of the record.
            Tag.FromByteArray(array, 4 + offset);
        }

        public void ToByteArray(IList<byte> array, int offset)
        {
            Coll.ToByteArray(array, offset);
            Tag.ToByteArray(array, 4 + offset);
        }

        public Scorpion_Box Coll = new Scorpion_Box();
    }
}
