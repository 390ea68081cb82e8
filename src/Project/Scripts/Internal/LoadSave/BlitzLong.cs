/*
 * Holds a signed 32-bit value stored big-endian, most significant byte first, at an offset in a
 * byte list; conversions let it pass as an int, bool, long or BlitzWord.
 */
using System;
using System.Collections.Generic;

namespace CaldaZa
{
	public struct BlitzLong : BlitzType
	{
		#region Fields
		
		public Int32      value;		// 4 bytes at address 0
		
		public const int SizeOf = 4;
		
		#endregion
		
		public void FromByteArray(IList<byte> array, int offset)
		{
			// Reverses the four stored bytes before BitConverter reads them, which matches
			// big-endian storage on a little-endian host: bytes 00 00 01 02 give 258.
			this.value        = BitConverter.ToInt32(new byte[] { array[3 + offset], array[2 + offset], array[1 + offset], array[0 + offset] }, 0);
		}
		
		public void ToByteArray(IList<byte> array, int offset)
		{
			array[offset + 0] = (byte)(this.value >> 24);
			array[1 + offset] = (byte)(this.value >> 16);
			array[2 + offset] = (byte)(this.value >>  8);
			array[3 + offset] = (byte)this.value;
		}

        public static implicit operator BlitzLong(int d) {
            return new BlitzLong() { value = d };
        }
        public static implicit operator int(BlitzLong d) {
            return d.value;
        }
        public static implicit operator BlitzLong(bool d) {
            // True becomes -1, with all bits set.
            return new BlitzLong() { value = d ? -1 : 0 };
        }
        public static implicit operator bool(BlitzLong d) {
            return (d.value != 0);
        }
        public static implicit operator BlitzLong(long d) {
            return new BlitzLong() { value = (int)d };
        }
        public static implicit operator BlitzLong(BlitzWord d) {
            return new BlitzLong() { value = d.value };
        }

    }
}
