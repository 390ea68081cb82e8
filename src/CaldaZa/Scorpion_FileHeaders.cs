/*
 * Defines a six-byte record of three two-byte unsigned fields at offsets 0, 2 and 4. They are read
 * and written in that order through the same field-by-field delegation as the other records.
 */
using System;
using System.Collections.Generic;

namespace CaldaZa
{
    public class VariableOverride : BlitzType
    {
        public const int VariableOffset_Offset = 0;
        public BlitzWord VariableOffset;

        public const int CharOffset_Offset = 2;
        public BlitzWord CharOffset;

        public const int OverrideType_Offset = 4;
        public BlitzWord OverrideType;

        /// <summary>
        /// Each field is two bytes, so in a packed sequence of these records the nth one starts at
        /// offset n × 6.
        /// </summary>
        public const int SizeOf = 6;

        public void FromByteArray(IList<Byte> array, int offset)
        {
            VariableOffset.FromByteArray(array, offset);
            CharOffset.FromByteArray(array, CharOffset_Offset + offset);
            OverrideType.FromByteArray(array, OverrideType_Offset + offset);
        }

        public void ToByteArray(IList<Byte> array, int offset)
        {
            VariableOffset.ToByteArray(array, offset);
            CharOffset.ToByteArray(array, CharOffset_Offset + offset);
            OverrideType.ToByteArray(array, OverrideType_Offset + offset);
        }
    }
}
