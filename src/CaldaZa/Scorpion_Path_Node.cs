/*
 * Reads and writes a 12-byte record at an offset in a byte list: four 2-byte fields followed by a
 * 4-byte NextNode value.
 */
using System.Collections.Generic;namespace CaldaZa{public class Scorpion_Path_Node:BlitzType{
/// <summary>
/// NextNode is copied as a raw 4-byte value, and nothing here follows it or checks that it is
/// valid.
/// </summary>
public BlitzWord X;public const int X_Offset=0;public BlitzWord Y;public const int Y_Offset=2;public BlitzWord TileX;public const int TileX_Offset=4;public BlitzWord TileY;public const int TileY_Offset=6;public BlitzLong NextNode;public const int NextNode_Offset=8;
public const int SizeOf=12;public void FromByteArray(IList<byte> array,int offset){
X.FromByteArray(array,offset);Y.FromByteArray(array,2+offset);TileX.FromByteArray(array,4+offset);TileY.FromByteArray(array,6+offset);NextNode.FromByteArray(array,8+offset);
}public void ToByteArray(IList<byte> array,int offset){
X.ToByteArray(array,offset);Y.ToByteArray(array,2+offset);TileX.ToByteArray(array,4+offset);TileY.ToByteArray(array,6+offset);NextNode.ToByteArray(array,8+offset);
}
}
}
