/*
 * Processor architectures a DLL can target, with Unknown as a fallback.
 */
using System.Buffers.Binary;

namespace FenleNo.Core.Media.Asio;

public enum AsioDllMachine
{
    Unknown,
    X86,
    X64,
    Arm64,
}
