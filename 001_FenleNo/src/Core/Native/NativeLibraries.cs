using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

namespace FenleNo.Core.Native;

/// <summary>
/// The names the app imports libbluray and libmpv by are their Windows DLL names; Linux
/// distributions serve the same libraries under their sonames, which this resolves them to.
/// </summary>
internal static class NativeLibraries
{
    private static readonly Dictionary<string, string> LinuxNames = new()
    {
        ["libbluray"] = "libbluray.so.2",
        ["libmpv-2"] = "libmpv.so.2",
    };

    /// <summary>
    /// Registered as the assembly loads, before any of its imports is first reached. The runtime
    /// asks only once its own search has failed, for a DllImport as for NativeLibrary.TryLoad by
    /// name (BlurayNative.IsAvailable); zero leaves the name unresolved.
    /// </summary>
    [ModuleInitializer]
    internal static void Register()
    {
        if (OperatingSystem.IsLinux())
        {
            AssemblyLoadContext.Default.ResolvingUnmanagedDll += (_, name) =>
                LinuxNames.TryGetValue(name, out var soname) && NativeLibrary.TryLoad(soname, out var handle)
                    ? handle
                    : IntPtr.Zero;
        }
    }
}
