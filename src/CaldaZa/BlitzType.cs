/*
 * Converts fixed-size integers to and from a byte list at a given offset, and the record classes
 * build their layouts from these. Each class wraps one value and implements the two BlitzType
 * methods, while SizeOf is a method on the classes alone. Multi-byte values go through
 * BitConverter, so byte order follows the running machine (little-endian on common hardware).
 * Single-byte values read and write the list entry directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldaZa
{
    /// <summary>
    /// These marker interfaces are empty; they only group the value classes as signed or unsigned
    /// integers.
    /// </summary>
    public interface BlitzInteger : BlitzType
    {

    } 

    public interface BlitzUnsigned : BlitzInteger
    {

    }
    
    public interface BlitzSigned : BlitzInteger
    {

    }

    public class BlitzLong : BlitzUnsigned
    {
       public uint Value { get; set; }

        /// <summary>
        /// ToArray copies the whole list on each call. BitConverter then reads four bytes at offset
        /// and throws if fewer than four remain.
        /// </summary>
        public void FromByteArray(IList<Byte> array, int offset)
        {
            Value = BitConverter.ToUInt32(array.ToArray(), offset);
        }

        public int SizeOf()
        {
            return sizeof(uint);
        }

        /// <summary>
        /// Existing positions are overwritten and the rest are appended. When offset is past Count,
        /// bytes land at the current end rather than at offset, so fields must be written in
        /// ascending order, starting no further than the end.
        /// </summary>
        public void ToByteArray(IList<Byte> array, int offset)
        {
            byte[] bytes = BitConverter.GetBytes(Value);
            for (int i = 0; i < bytes.Length; i++)
                if (offset + i < array.Count) array[offset + i] = bytes[i]; else array.Add(bytes[i]);
        }
    }

    public class BlitzQuick : BlitzSigned
    {
        public int Value { get; set; }

        public void FromByteArray(IList<Byte> array, int offset)
        {
            Value = BitConverter.ToInt32(array.ToArray(), offset);
        }

        public int SizeOf()
        {
            return sizeof(int);
        }

        public void ToByteArray(IList<Byte> array, int offset)
        {
            byte[] bytes = BitConverter.GetBytes(Value);
            for (int i = 0; i < bytes.Length; i++)
                if (offset + i < array.Count) array[offset + i] = bytes[i]; else array.Add(bytes[i]);
        }
    }

    /// <summary>
    /// On a little-endian machine, Value 258 is stored as byte 2 followed by byte 1.
    /// </summary>
    public class BlitzWord : BlitzUnsigned
    {
        public ushort Value { get; set; }

        public void FromByteArray(IList<Byte> array, int offset)
        {
            Value = BitConverter.ToUInt16(array.ToArray(), offset);
        }

        public int SizeOf()
        {
            return sizeof(ushort);
        }

        public void ToByteArray(IList<Byte> array, int offset)
        {
            byte[] bytes = BitConverter.GetBytes(Value);
            for (int i = 0; i < bytes.Length; i++)
                if (offset + i < array.Count) array[offset + i] = bytes[i]; else array.Add(bytes[i]);
        }
    }

    public class BlitzShort : BlitzSigned
    {
        public short Value { get; set; }

        public void FromByteArray(IList<Byte> array, int offset)
        {
            Value = BitConverter.ToInt16(array.ToArray(), offset);
        }

        public int SizeOf()
        {
            return sizeof(short);
        }

        public void ToByteArray(IList<Byte> array, int offset)
        {
            byte[] bytes = BitConverter.GetBytes(Value);
            for (int i = 0; i < bytes.Length; i++)
                if (offset + i < array.Count) array[offset + i] = bytes[i]; else array.Add(bytes[i]);
        }
    }

    public class BlitzByte : BlitzUnsigned
    {
        public byte Value { get; set; }

        public void FromByteArray(IList<Byte> array, int offset)
        {
            // This indexes the list directly, so reading past the end throws from the list's
            // indexer.
            Value = array[offset];
        }

        public int SizeOf()
        {
            return sizeof(byte);
        }

        public void ToByteArray(IList<Byte> array, int offset)
        {
            if (offset < array.Count) array[offset] = Value; else array.Add(Value);
        }
    }

    public class BlitzByteSigned : BlitzSigned
    {
        public sbyte Value { get; set; }

        public void FromByteArray(IList<Byte> array, int offset)
        {
            // In the default unchecked context the cast keeps the bit pattern, so byte 200 reads
            // as -56. The cast in ToByteArray writes -56 back as 200.
            Value = (sbyte)array[offset];
        }

        public int SizeOf()
        {
            return sizeof(byte);
        }

        public void ToByteArray(IList<Byte> array, int offset)
        {
            if (offset < array.Count) array[offset] = (byte)Value; else array.Add((byte)Value);
        }
    }
    /// <summary>
    /// FromByteArray fills the object from bytes starting at offset, and ToByteArray writes it back
    /// at the same offset.
    /// </summary>
    public interface BlitzType
    {
        void FromByteArray(IList<Byte> array, int offset);
        void ToByteArray(IList<Byte> array, int offset);
    }
}
