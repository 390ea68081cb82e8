/*
 * Declares a native cdecl function taking a byte pointer, a length and a mode byte.
 */
using System.Runtime.InteropServices;

public class ImploderBinding
{
    [DllImport("imploderlib.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe uint implode_bytes(byte* input, uint size, byte mode);
}
