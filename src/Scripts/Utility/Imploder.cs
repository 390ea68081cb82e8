using System.Linq;

/* Binding class for imploderlib.dll */
public static class Imploder
{
    public static unsafe byte[] Implode(byte[] bytes)
    {
        uint size = (uint)bytes.Count();
        uint result = 0;

        // The native call writes its output into this buffer, so compress a copy and keep the
        // caller's array intact on failure.
        var buffer = new byte[size];
        System.Array.Copy(bytes, buffer, bytes.Length);

        fixed (byte* buffer_ptr = buffer)
        {
            result = ImploderBinding.implode_bytes(buffer_ptr, size, 11);
        }

        // If result is larger than 0 and smaller than length of original array (i.e. compression gained us something)
        if (result > 0 && result < bytes.Length)
        {
            System.Array.Resize(ref buffer, (int)result);
            return buffer;
        }

        // A zero result, or output no smaller than the input, returns the untouched original.
        return bytes;
    }
}
