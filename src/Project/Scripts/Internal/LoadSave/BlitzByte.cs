/*
 * Wraps one byte for the load/save byte-array layout: ToByteArray and FromByteArray copy it at the
 * given offset, and implicit conversions let it stand in for an int or a bool.
 */
using System.Collections.Generic;

namespace CaldaZa
{
	public struct BlitzByte : BlitzType
	{
		#region Fields
		
		public byte       value;		// 1 bytes at address 0
		
		public const int SizeOf = 1;
		#endregion
		
		public void ToByteArray(IList<byte> array, int offset)
		{
			array[offset + 0] = this.value;
		}
		
		public void FromByteArray(IList<byte> array, int offset)
		{
			this.value        = array[offset + 0];
		}

        public static implicit operator BlitzByte(int d) {
            return new BlitzByte() { value = (byte)d };
        }
        public static implicit operator int(BlitzByte d) {
            return d.value;
        }
        public static implicit operator BlitzByte(bool d) {
            // True is stored as 0xFF rather than 1; on the way back, any nonzero byte counts as
            // true.
            return new BlitzByte() { value = d ? (byte)0xFF : (byte)0 };
        }
        public static implicit operator bool(BlitzByte d) {
            return (d.value != 0);
        }
        public static explicit operator BlitzByte(System.Enum d) {
            return new BlitzByte() { value = (byte)System.Convert.ToInt64(d) };
        }
    }
}
