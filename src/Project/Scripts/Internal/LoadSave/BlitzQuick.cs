/*
 * Stores a double as a big-endian 16.16 fixed-point Int32 in four bytes: the value is scaled by
 * 65536 on write and divided back on read.
 */
using System;
using System.Collections.Generic;

namespace CaldaZa
{
	public struct BlitzQuick : BlitzType
	{
		public const double ConversionMultiplier = 65536.0;

        #region Fields

        public double     value;		// 4 bytes at address 0
		
		public const int SizeOf = 4;
		#endregion
		

		public void FromByteArray(IList<byte> array, int offset)
		{
			this.value        = BitConverter.ToInt32(new byte[] { array[3 + offset], array[2 + offset], array[1 + offset], array[0 + offset] }, 0)
				/ ConversionMultiplier;
		}
		
		public void ToByteArray(IList<byte> array, int offset)
		{
			// Example: 1.5 becomes 98304, written as 00 01 80 00; the int cast drops the fraction
			// toward zero, so magnitudes below 1/65536 are written as 0.
			int temp = (int)(this.value * ConversionMultiplier);
			array[offset + 0] = (byte)(temp >> 24);
			array[1 + offset] = (byte)(temp >> 16);
			array[2 + offset] = (byte)(temp >>  8);
			array[3 + offset] = (byte)temp;
		}

        public static implicit operator BlitzQuick(double d) {
            return new BlitzQuick() { value = d };
        }
        public static implicit operator double(BlitzQuick d) {
            return d.value;
        }
        public static implicit operator BlitzQuick(bool d) {
            // True is stored as -1.
            return new BlitzQuick() { value = d ? (double)-1 : (double)0 };
        }
        public static implicit operator bool(BlitzQuick d) {
            return (d.value != 0);
        }

    }
}
