/*
 * Item kinds a Blu-ray engine yields: none, data, event, ended.
 */
namespace FenleNo.Core.Media.Bluray;

internal enum BlurayItemKind : byte
{
    None,
    Data,
    Event,
    Ended,
}
