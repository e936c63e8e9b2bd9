/*
 * Blu-ray failure categories: navigation, encryption, or BD-J unavailable.
 */
using System.Buffers.Binary;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FenleNo.Core.Media.Bluray;

public enum BlurayFailure
{
    Navigation,
    Encrypted,
    BdjUnavailable,
}
