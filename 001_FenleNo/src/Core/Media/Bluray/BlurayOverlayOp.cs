/*
 * Byte-coded Blu-ray overlay operations, valued 0 for Init through 6 for Flush.
 */
using System.Buffers.Binary;
using System.Text.Json;

namespace FenleNo.Core.Media.Bluray;

internal enum BlurayOverlayOp : byte
{
    Init = 0,
    Close = 1,
    Clear = 2,
    Wipe = 3,
    Draw = 4,
    Hide = 5,
    Flush = 6,
}
