using System;

namespace FenleNo.Core.Media.Bluray
{
    /// One playable title in a BDMV disc. `PlaylistId` is the MPLS number as it
    /// appears on disc (e.g. `00020.mpls`).
    public sealed record BlurayTitleSummary(
        uint   Index,
        uint   PlaylistId,
        TimeSpan Duration,
        int    ChapterCount,
        int    AngleCount,
        bool   IsMain);

    /// One chapter mark inside a title.
    public sealed record BlurayChapter(
        int      Number,
        TimeSpan Start,
        TimeSpan Duration);

    /// One elementary stream inside a title's clip. Types use the MPEG-2 TS
    /// stream_type values (e.g. 0x1B = H.264, 0x24 = HEVC,
    /// 0x81/0x86 = AC-3/DTS, 0x90 = PGS subtitles).
    public sealed record BlurayStream(
        int    Number,
        ushort Pid,
        string Language,
        byte   CodingType);

    /// Top-level disc metadata captured when the drive opens.
    public sealed record BlurayDiscSummary(
        string? DiscName,
        string? VolumeId,
        bool    HasMenus,
        bool    UsesBdj,
        bool    BdjPlayable,
        bool    Encrypted,
        bool    EncryptionHandled,
        bool    Has3D)
    {
        /// <summary>
        /// Menus count as runnable only when the disc has them and, if they are BD-J, BD-J can
        /// play; HasMenus with UsesBdj but not BdjPlayable gives false. Encryption flags are not
        /// considered here.
        /// </summary>
        public bool MenusRunnable => HasMenus && (!UsesBdj || BdjPlayable);
    }
}
