/*
 * Converts a 12-byte record of three 4-byte values to and from a byte list at a given offset.
 * Reading and writing use the same order and offsets, so the two directions mirror each other.
 */
using System.Collections.Generic;namespace CaldaZa{public class ILBM_CAMGHeader:BlitzType{
public BlitzLong CAMG;public const int CAMG_Offset=0;public BlitzLong BytesTotal;public const int BytesTotal_Offset=4;public BlitzLong Flags;public const int Flags_Offset=8;
public const int SizeOf=12;public void FromByteArray(IList<byte> array,int offset){
CAMG.FromByteArray(array,offset);BytesTotal.FromByteArray(array,4+offset);Flags.FromByteArray(array,8+offset);
}public void ToByteArray(IList<byte> array,int offset){
CAMG.ToByteArray(array,offset);BytesTotal.ToByteArray(array,4+offset);Flags.ToByteArray(array,8+offset);
}
}
}
