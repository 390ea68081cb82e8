/*
 * Stores a signed 16-bit value big-endian in two bytes at an offset, with int and bool
 * conversions; true maps to -1.
 */
using System;
using System.Collections.Generic;

namespace CaldaZa
{
	public struct BlitzWord : BlitzType
	{
		#region Fields

		public Int16      value;		// 2 bytes at address 0
        public UInt16     unsignedValue;
		
		public const int SizeOf = 2;
		
		#endregion
		
		public void FromByteArray(IList<byte> array, int offset)
		{
			this.value        = BitConverter.ToInt16(new byte[] { array[1 + offset], array[0 + offset] }, 0);
            // Decodes the same two bytes again as unsigned, so FF FE gives value -2 and
            // unsignedValue 65534.
            this.unsignedValue = BitConverter.ToUInt16(new byte[] { array[1 + offset], array[0 + offset] }, 0);
        }
		
		public void ToByteArray(IList<byte> array, int offset)
		{
			// High byte first: -2 is written as FF FE.
			array[offset + 0] = (byte)(this.value >> 8);
			array[1 + offset] = (byte)this.value;
		}

        public static implicit operator BlitzWord(int d) {
            return new BlitzWord() { value = (short)d };
        }
        public static implicit operator int(BlitzWord d) {
            return d.value;
        }
        public static implicit operator BlitzWord(bool d) {
            return new BlitzWord() { value = d ? (short)-1 : (short)0 };
        }
        public static implicit operator bool(BlitzWord d) {
            return (d.value != 0);
        }

    }
}
