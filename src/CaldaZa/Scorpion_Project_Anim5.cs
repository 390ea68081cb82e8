/*
 * Converts a 792-byte record: a 2-byte FrameDelay, an embedded Scorpion_Interface starting at byte
 * 2, and two padding bytes at 790. The interface reads and writes its own bytes.
 */
using System.Collections.Generic;namespace CaldaZa{public class Scorpion_Project_Anim5:BlitzType{
/// <summary>
/// Putting Padding at 790 leaves bytes 2 through 789 (788 bytes) for the interface. If the
/// interface's size changes, this offset and SizeOf must change with it.
/// </summary>
public BlitzWord FrameDelay;public const int FrameDelay_Offset=0;public Scorpion_Interface Interface=new Scorpion_Interface();public const int Interface_Offset=2;public BlitzByte[]Padding=new BlitzByte[2];public const int Padding_Offset=790;
public const int SizeOf=792;public void FromByteArray(IList<byte> array,int offset){
FrameDelay.FromByteArray(array,offset);Interface.FromByteArray(array,2+offset);Padding[0].FromByteArray(array,Padding_Offset+offset);Padding[1].FromByteArray(array,Padding_Offset+1+offset);
}public void ToByteArray(IList<byte> array,int offset){
FrameDelay.ToByteArray(array,offset);Interface.ToByteArray(array,2+offset);Padding[0].ToByteArray(array,Padding_Offset+offset);Padding[1].ToByteArray(array,Padding_Offset+1+offset);
}
}
}
