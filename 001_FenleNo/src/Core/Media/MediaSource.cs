/*
 * Media source kinds, from images to disc and SACD ISO sources, and the subtitle auto-load
 * strategies.
 */
using System.Runtime.CompilerServices;

namespace FenleNo.Core.Media;

public enum MediaSourceKind { Image, Video, Audio, BlurayDisc, DvdDisc, SacdIso }

public enum SubtitleAutoLoad
{
    Off,

    Exact,

    /// <summary>在 <see cref="Exact"/> 的基础上，附带与视频共享连续前缀或后缀的字幕。</summary>
    Fuzzy,

    /// <summary>加载目录下所有字幕文件。</summary>
    All,
}
