using System.Collections.ObjectModel;
using FenleNo.Core.Media;
using FenleNo.Core.Media.Asio;
using FenleNo.Core.Media.Audio;
using FenleNo.Core.Media.Dsd;
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Core.Media.Sacd;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Globalization;

namespace FenleNo.Media;

/// <summary>
/// WinUI playback engine.
/// </summary>
public sealed partial class PlayerEngine : ObservableObject, IDisposable
{
    /// <summary>
    /// These fields generate public properties that raise change notifications. Position and
    /// Duration hold seconds, as set from the session's PositionSeconds and DurationSeconds.
    /// </summary>
    [ObservableProperty] private double _position;
    [ObservableProperty] private double _duration;
    [ObservableProperty] private double _bufferedTo;
    /// <summary>
    /// Starts paused. A successful load clears it when playback begins.
    /// </summary>
    [ObservableProperty] private bool _isPaused = true;
    /// <summary>
    /// 1.0 is normal playback rate.
    /// </summary>
    [ObservableProperty] private double _speed = 1.0;
    [ObservableProperty] private double _volume = 100.0;
    [ObservableProperty] private bool _isMuted;
    [ObservableProperty] private bool _isSeeking;
    [ObservableProperty] private bool _isBuffering;
    /// <summary>
    /// A new load and every native seek reset this. A native file that reaches its end sets it,
    /// unless it is looping.
    /// </summary>
    [ObservableProperty] private bool _hasEnded;
    [ObservableProperty] private string? _title;
    [ObservableProperty] private long _videoWidth;
    [ObservableProperty] private long _videoHeight;
    [ObservableProperty] private double _containerFps;
    [ObservableProperty] private double _pictureFps;
    [ObservableProperty] private string _videoCodec = "";
    [ObservableProperty] private string _audioCodec = "";
    [ObservableProperty] private string _audioOutFormat = "";
    [ObservableProperty] private string _decoderName = "";
    [ObservableProperty] private string? _hdrFormat;
    [ObservableProperty] private bool _videoIsHdr;
    [ObservableProperty] private bool _videoParamsKnown;
    [ObservableProperty] private long _videoBitrate;
    [ObservableProperty] private long _audioBitrate;
    [ObservableProperty] private long _droppedFrames;
    /// <summary>DSD carrier rate on a ladder rung ("22.4 MHz") or "PCM"; empty off-ladder.</summary>
    [ObservableProperty] private string _audioFormatLabel = "";

    /// <summary>
    /// The badge strip under the numbers: one per lit fact (DSD rate, shape,
    /// channel count, Standard), so stacked flags can never be misread as a
    /// muddled version of one.
    /// </summary>
    public ObservableCollection<AudioBadge> AudioBadges { get; } = [];
}
