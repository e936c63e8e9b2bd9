/*
 * Bridges to a native library through P/Invoke: it creates, cancels and closes handles, and
 * exchanges request bytes for a response. Call pins the request, copies the native buffer into a
 * managed array, then returns the buffer to the native free function.
 */
using System.Runtime.InteropServices;

namespace FenleNo.Core.Native;

internal static unsafe class BookNative
{
    private const string Lib = "cloudapi";

    [DllImport(Lib)]
    internal static extern ulong cdbook_new();

    [DllImport(Lib)]
    private static extern Buffer cdbook_call(ulong handle, byte* request, nuint len);

    [DllImport(Lib)]
    internal static extern void cdbook_cancel(ulong handle);

    [DllImport(Lib)]
    internal static extern void cdbook_close(ulong handle);

    [DllImport(Lib)]
    private static extern void cdbook_free(Buffer buffer);

    internal static byte[] Call(ulong handle, byte[] request)
    {
        Buffer b;
        // Pinning keeps the pointer valid during the native call. An empty array yields a null
        // pointer with length zero.
        fixed (byte* p = request)
        {
            b = cdbook_call(handle, p, (nuint)request.Length);
        }
        try
        {
            // The checked cast throws OverflowException for lengths above int.MaxValue. The
            // finally block still frees the buffer.
            var response = new byte[checked((int)b.Len)];
            if (response.Length != 0)
            {
                Marshal.Copy(b.Data, response, 0, response.Length);
            }
            return response;
        }
        finally
        {
            cdbook_free(b);
        }
    }

    internal struct Buffer
    {
        public nint Data;
        public nuint Len;
    }
}
