/*
 * Reads and writes an 8-byte record at an offset in a byte list: two 2-byte fields, then a 4-byte
 * DataTable field.
 */
using System.Collections.Generic;namespace CaldaZa{public class Scorpion_Panel_Bob:BlitzType{
public BlitzWord Width;public const int Width_Offset=0;public BlitzWord Height;public const int Height_Offset=2;public BlitzLong DataTable;public const int DataTable_Offset=4;
public const int SizeOf=8;public void FromByteArray(IList<byte> array,int offset){
// Each position is relative to offset, so a record at offset 16 covers bytes 16 through 23.
Width.FromByteArray(array,offset);Height.FromByteArray(array,2+offset);DataTable.FromByteArray(array,4+offset);
}public void ToByteArray(IList<byte> array,int offset){
Width.ToByteArray(array,offset);Height.ToByteArray(array,2+offset);DataTable.ToByteArray(array,4+offset);
}
}
}
