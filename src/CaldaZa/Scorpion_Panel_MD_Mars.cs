/*
 * Converts a 10-byte record to and from a byte list at a given offset: two 2-byte fields, a 4-byte
 * PanelLength, then two single bytes.
 */
using System.Collections.Generic;namespace CaldaZa{public class Scorpion_Panel_MD_Mars:BlitzType{
/// <summary>
/// Padding is read and written like any other field, so whatever byte it holds comes back unchanged
/// after reading and writing.
/// </summary>
public BlitzWord PanelWidth;public const int PanelWidth_Offset=0;public BlitzWord PanelHeight;public const int PanelHeight_Offset=2;public BlitzLong PanelLength;public const int PanelLength_Offset=4;public BlitzByte PanelRenderMode;public const int PanelRenderMode_Offset=8;public BlitzByte Padding;public const int Padding_Offset=9;
/// <summary>
/// SizeOf is the sum of the field widths: 2 + 2 + 4 + 1 + 1 = 10.
/// </summary>
public const int SizeOf=10;public void FromByteArray(IList<byte> array,int offset){
PanelWidth.FromByteArray(array,offset);PanelHeight.FromByteArray(array,2+offset);PanelLength.FromByteArray(array,4+offset);PanelRenderMode.FromByteArray(array,8+offset);Padding.FromByteArray(array,9+offset);
}public void ToByteArray(IList<byte> array,int offset){
PanelWidth.ToByteArray(array,offset);PanelHeight.ToByteArray(array,2+offset);PanelLength.ToByteArray(array,4+offset);PanelRenderMode.ToByteArray(array,8+offset);Padding.ToByteArray(array,9+offset);
}
}
}
