using System.Runtime.InteropServices;

namespace FenleNo.Core.Native;

/// <summary>
/// The in-process backend's entry points in the native library "cloudapi".
/// </summary>
internal static class CloudApiNative
{
    private const string Lib = "cloudapi";

    /// <summary>
    /// Starts the backend in <paramref name="workingDirectory"/> and returns at once; 0 on success.
    /// A null <paramref name="mountPoint"/> passes no mount point.
    /// </summary>
    [DllImport(Lib)]
    internal static extern int start_system_c(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string workingDirectory,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? mountPoint,
        int option1,
        int option2,
        int option3);

    /// <summary>1 once the backend has finished starting.</summary>
    [DllImport(Lib)]
    internal static extern int system_initialized_c();

    /// <summary>Stops the backend and unmounts its drives; returns when done.</summary>
    [DllImport(Lib)]
    internal static extern void shutdown_and_unmount_c();
}
