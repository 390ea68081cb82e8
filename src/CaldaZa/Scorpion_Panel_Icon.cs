/*
 * Converts a 12-byte record: two 2-byte coordinates, then an embedded Scorpion_Panel_Bob at offset
 * plus 4. The Bob reads and writes its own 8 bytes, which is why SizeOf is 4 + 8.
 */
using System.Collections.Generic;namespace CaldaZa{public class Scorpion_Panel_Icon:BlitzType{
public BlitzWord X;public const int X_Offset=0;public BlitzWord Y;public const int Y_Offset=2;public Scorpion_Panel_Bob Bob=new Scorpion_Panel_Bob();public const int Bob_Offset=4;
public const int SizeOf=12;public void FromByteArray(IList<byte> array,int offset){
X.FromByteArray(array,offset);Y.FromByteArray(array,2+offset);Bob.FromByteArray(array,4+offset);
}public void ToByteArray(IList<byte> array,int offset){
X.ToByteArray(array,offset);Y.ToByteArray(array,2+offset);Bob.ToByteArray(array,4+offset);
}
}
}
