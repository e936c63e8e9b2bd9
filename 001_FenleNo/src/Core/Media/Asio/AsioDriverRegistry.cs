/*
 * Builds the list of ASIO drivers registered on the machine. It reads each subkey under HKLM
 * SOFTWARE\ASIO, follows its CLSID to the InprocServer32 DLL, and reads that DLL's header to learn
 * its architecture. An entry is loadable only when it has a CLSID, a DLL that exists, and an
 * architecture matching this process. LogInventory writes that list to the media log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using FenleNo.Core.Media.Diagnostics;

namespace FenleNo.Core.Media.Asio;

/// <summary>
/// One driver the ASIO registry knows about. The architecture is read from the
/// DLL's own header.
/// </summary>
public sealed record AsioDriverEntry(
    string Name,
    Guid? Clsid,
    string? DllPath,
    AsioDllMachine Machine)
{
    /// <summary>Architecture of the process evaluating the entry.</summary>
    public static AsioDllMachine ProcessMachine =>
        System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture switch
        {
            System.Runtime.InteropServices.Architecture.Arm64 => AsioDllMachine.Arm64,
            System.Runtime.InteropServices.Architecture.X64 => AsioDllMachine.X64,
            System.Runtime.InteropServices.Architecture.X86 => AsioDllMachine.X86,
            _ => AsioDllMachine.Unknown,
        };

    /// <summary>Loadable without crossing a bitness boundary in this process.</summary>
    public bool IsLoadable => Clsid is not null && DllPath is not null && Machine == ProcessMachine;
}

public static class AsioDriverRegistry
{
    private const string SoftwareAsio = @"SOFTWARE\ASIO";

    public static IReadOnlyList<AsioDriverEntry> Enumerate()
    {
        var drivers = new List<AsioDriverEntry>();
        try
        {
            // The 64-bit registry view is used whatever this process's bitness. A missing ASIO key
            // yields an empty list.
            using var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                .OpenSubKey(SoftwareAsio);
            if (root is null)
                return drivers;

            foreach (var subKeyName in root.GetSubKeyNames())
            {
                using var key = root.OpenSubKey(subKeyName);
                if (key is null)
                    continue;

                // A CLSID value that is absent, not a string, or unparsable gives null. The entry
                // is still listed, with no DLL path and an Unknown machine, so it reports as not
                // loadable.
                Guid? clsid = Guid.TryParse(key.GetValue("CLSID") as string, out var g) ? g : null;
                var dllPath = clsid is null ? null : ResolveDllPath(g);
                var machine = dllPath is null ? AsioDllMachine.Unknown : SniffMachine(dllPath);

                // When the Description value is missing, the subkey name is used as the display
                // name.
                drivers.Add(new AsioDriverEntry(
                    Name: key.GetValue("Description") as string ?? subKeyName,
                    Clsid: clsid,
                    DllPath: dllPath,
                    Machine: machine));
            }
        }
        catch (Exception ex)
        {
            // Any exception ends the loop, and the entries gathered before it are still returned.
            MediaLog.Write($"[asio] registry enumeration failed: {ex.Message}");
        }
        return drivers;
    }

    /// <summary>Writes the registered drivers to the media log, or notes that none
    /// are registered and DSD will travel as DoP.</summary>
    public static void LogInventory()
    {
        var drivers = Enumerate();
        // An empty list also comes from a failed enumeration, so this message appears in that case
        // too.
        if (drivers.Count == 0)
        {
            MediaLog.Write("[asio] no ASIO drivers are registered; native DSD is unavailable and DSD will travel as DoP");
            return;
        }

        foreach (var entry in drivers)
        {
            MediaLog.Write(
                $"[asio] registered: {entry.Name} — {entry.Machine}, " +
                $"{(entry.IsLoadable ? "loadable" : $"NOT loadable in this {AsioDriverEntry.ProcessMachine} process")} — {entry.DllPath ?? "(no DLL)"}");
        }
    }

    /// <summary>Resolves the driver's InprocServer32 DLL from the 64-bit registry
    /// view; null when it is missing or the file does not exist.</summary>
    private static string? ResolveDllPath(Guid clsid)
    {
        try
        {
            using var key = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64)
                .OpenSubKey($@"CLSID\{clsid:B}\InprocServer32");
            var path = key?.GetValue(null) as string;
            if (string.IsNullOrWhiteSpace(path))
                return null;

            // Surrounding quotes are removed before environment variables are expanded.
            path = Environment.ExpandEnvironmentVariables(path.Trim('"'));
            // A registered path whose file is absent is treated the same as no path.
            return File.Exists(path) ? path : null;
        }
        catch
        {
            return null;
        }
    }

    private static AsioDllMachine SniffMachine(string path)
    {
        try
        {
            // FileShare.ReadWrite lets the header be read while another process holds the DLL open
            // for writing.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return AsioPortableExecutable.SniffMachine(stream);
        }
        catch
        {
            // Any failure to open or parse the file reports the machine as Unknown.
            return AsioDllMachine.Unknown;
        }
    }
}
