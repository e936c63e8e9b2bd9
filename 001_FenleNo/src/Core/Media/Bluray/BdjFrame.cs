using System.Buffers.Binary;
using System.IO.Pipes;

namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// Codes below 0x80 and codes from 0x81 up form separate groups, so a new value belongs in the
/// matching range.
/// </summary>
internal enum BdjFrame : byte
{
    Open = 0x01,
    Key = 0x02,
    MouseMove = 0x03,
    MouseClick = 0x04,
    SkipStill = 0x05,
    TopMenu = 0x06,
    Rate = 0x07,
    Stop = 0x08,
    SeekTime = 0x09,
    Ready = 0x81,
    Data = 0x82,
    Event = 0x83,
    Overlay = 0x84,
    Log = 0x85,
    Idle = 0x86,
    Ended = 0x87,
}
