namespace FenleNo.Core.Media.Bluray;

/// <summary>
/// One overlay message: a plane, an operation, a rectangle and, for a
/// <b>Draw</b>, the decoded pixels of that rectangle.
/// </summary>
internal readonly record struct BlurayOverlayMessage(byte Plane, BlurayOverlayOp Op, short X, short Y, ushort W, ushort H, uint[] Pixels);
