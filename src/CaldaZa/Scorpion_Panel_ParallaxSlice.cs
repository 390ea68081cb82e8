/*
 * Converts a 38-byte record to and from a byte list: nine 4-byte ScrollRate entries, then
 * SliceSize and one padding byte. Both directions handle the entries in index order, each 4 bytes
 * after the last.
 */
using System.Collections.Generic;namespace CaldaZa{public class Scorpion_Panel_ParallaxSlice:BlitzType{
/// <summary>
/// The nine entries fill bytes 0 to 35, which is why SliceSize starts at 36.
/// </summary>
public BlitzQuick[]ScrollRate=new BlitzQuick[9];public const int ScrollRate_Offset=0;public BlitzByte SliceSize;public const int SliceSize_Offset=36;public BlitzByte Padding;public const int Padding_Offset=37;
public const int SizeOf=38;public void FromByteArray(IList<byte> array,int offset){
// Entry i is read at offset plus 4 times i. For example, with offset 100, entry 8 is read from
// byte 132.
ScrollRate[0].FromByteArray(array,offset);ScrollRate[1].FromByteArray(array,4+offset);ScrollRate[2].FromByteArray(array,8+offset);ScrollRate[3].FromByteArray(array,12+offset);ScrollRate[4].FromByteArray(array,16+offset);ScrollRate[5].FromByteArray(array,20+offset);ScrollRate[6].FromByteArray(array,24+offset);ScrollRate[7].FromByteArray(array,28+offset);ScrollRate[8].FromByteArray(array,32+offset);SliceSize.FromByteArray(array,SliceSize_Offset+offset);Padding.FromByteArray(array,Padding_Offset+offset);
}public void ToByteArray(IList<byte> array,int offset){
// Writing repeats the reading steps one for one. To change the entry count, update the array size,
// SliceSize_Offset, Padding_Offset, SizeOf and both step-by-step sequences together.
ScrollRate[0].ToByteArray(array,offset);ScrollRate[1].ToByteArray(array,4+offset);ScrollRate[2].ToByteArray(array,8+offset);ScrollRate[3].ToByteArray(array,12+offset);ScrollRate[4].ToByteArray(array,16+offset);ScrollRate[5].ToByteArray(array,20+offset);ScrollRate[6].ToByteArray(array,24+offset);ScrollRate[7].ToByteArray(array,28+offset);ScrollRate[8].ToByteArray(array,32+offset);SliceSize.ToByteArray(array,SliceSize_Offset+offset);Padding.ToByteArray(array,Padding_Offset+offset);
}
}
}
