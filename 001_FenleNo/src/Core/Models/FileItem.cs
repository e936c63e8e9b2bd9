/*
 * Models a file or folder for the XAML views: BuildFromProto copies a server record into a
 * FileItem, and FromProto then loads its saved reading or playback progress. Most members are
 * computed properties derived from Name, Extension, Kind, EncryptionType and the URLs, so they
 * change whenever those inputs change. The few stored image, loading, selection and progress
 * values raise PropertyChanged for themselves and for every computed property that reads them,
 * which keeps bindings current. SpaceInfo and OfflineFile are plain holders for storage totals and
 * offline-download entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Google.Protobuf.WellKnownTypes;
using FenleNoSrv.Protos;
using FenleNo.Core.ProgressSync;
using FenleNo.Core.Services;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace FenleNo.Core.Models
{
    public class FileItem : INotifyPropertyChanged
	{
		/// <summary>
		/// Image built lazily from ThumbnailSource by ThumbnailImage and cached; once set, later
		/// changes to ThumbnailUrl or PreviewUrl do not replace it.
		/// </summary>
		private BitmapImage? _thumbnail;
		private BitmapImage? _previewImage;
		private bool _isPreviewLoading;
		private bool _isSelected;
		/// <summary>
		/// Locally generated image for videos and camera raw files; when set it takes precedence
		/// over both the URL thumbnail and _previewImage.
		/// </summary>
		private BitmapImage? _generatedThumbnail;
		/// <summary>
		/// Progress from 0 to 1, or null when none is known; directories and kinds other than book,
		/// video and disc image always stay null.
		/// </summary>
		private double? _resumeFraction;
		private const int GridDecodeWidth = 200;
		public event PropertyChangedEventHandler? PropertyChanged;

		private void Notify(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		public string Id { get; set; } = "";
		public string Name { get; set; } = "";
		public string Path { get; set; } = "";
		public string LocalPath { get; set; } = "";
		public string OriginalPath { get; set; } = "";
		public long Size { get; set; }
		public bool IsDirectory { get; set; }
		public bool IsRoot { get; set; }
		public bool IsCloudRoot { get; set; }
		public bool IsCloudDirectory { get; set; }
		public bool IsLocal { get; set; }
		public bool HasLocalPath => LocalPath.Length > 0;
		public bool CanSearch { get; set; }
		public bool CanContentSearch { get; set; }
		public bool CanOfflineDownload { get; set; }
		public bool CanAddShareLink { get; set; }
		public bool SupportOfflineDownloadManagement { get; set; }
		public bool CanDeletePermanently { get; set; }
		public bool CanCreateEncryptedFolder { get; set; }
		public bool CanLock { get; set; }
		public bool ReadOnly { get; set; }
		public bool IsArchiveFolder { get; set; }
		public string? ArchiveFormat { get; set; }
		public int? ArchiveState { get; set; }
		/// <summary>
		/// True only while the item belongs to a mount whose API name is exactly
		/// "ArchiveFolderAPI"; a null CloudApi gives false.
		/// </summary>
		public bool IsInArchiveFolder => CloudApi?.Name == "ArchiveFolderAPI";
		public string ArchiveBadgeText =>
			IsArchiveFolder ? (ArchiveFormat ?? "").ToUpperInvariant() : "";
		public bool ArchiveHasProblem =>
			ArchiveState is int archiveState && archiveState > 2;
		public bool HasArchiveBadge => IsArchiveFolder;
		public FileEncryptionType EncryptionType { get; set; }
		public DateTime? CreateTime { get; set; }
		public DateTime? ModifiedTime { get; set; }
		public DateTime? AccessTime { get; set; }
		public string? ThumbnailUrl { get; set; }
		public string? PreviewUrl { get; set; }
		public string? DownloadUrl { get; set; }
		public bool IsSearchResult { get; set; }
		public bool IsSearchResultRow { get; set; }
		public bool HasDetailProperties { get; set; }
		public bool DiskCacheEnabled { get; set; }
		public CloudApiInfo? CloudApi { get; set; }

		public bool IsEncrypted => EncryptionType != FileEncryptionType.PlainText;
		public bool IsLocked => EncryptionType == FileEncryptionType.Encrypted;
		public string CloudApiName => CloudApi?.Name ?? "";
		public string CloudApiUserName => CloudApi?.UserName ?? "";
		/// <summary>
		/// Counts non-empty path segments: "/a" gives 1 and is root level, "/a/b" gives 2, and an
		/// empty path gives 0.
		/// </summary>
		public bool IsRootLevelItem => Path.Split('/', StringSplitOptions.RemoveEmptyEntries).Length == 1;

		/// <summary>
		/// Only the last extension is kept, lower-cased and without its dot: "Photo.TAR.GZ" gives
		/// "gz", and a name without a dot gives "".
		/// </summary>
		public string Extension => System.IO.Path.GetExtension(Name).TrimStart('.').ToLowerInvariant();

		/// <summary>
		/// Public so other code can test for raw formats; it is also merged into ImageExtensions,
		/// so raw files classify as Image.
		/// </summary>
		public static readonly HashSet<string> CameraRawExtensions = new(StringComparer.OrdinalIgnoreCase)
		{
			"3fr", "arw", "cr2", "cr3", "crw", "dcr", "dng", "erf", "fff", "gpr",
			"iiq", "k25", "kdc", "mef", "mos", "mrw", "nef", "nrw", "orf", "ori",
			"pef", "raf", "raw", "rw2", "rwl", "sr2", "srf", "srw", "x3f",
		};

		private static readonly HashSet<string> ImageExtensions = new HashSet<string>(new[]
		{
			"jpg", "jpeg", "png", "gif", "bmp", "webp", "heic", "heif", "tiff", "tif", "svg", "ico", "psd", "ai", "eps",
		}.Concat(CameraRawExtensions), StringComparer.OrdinalIgnoreCase);

		private static readonly HashSet<string> VideoExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"mp4", "mov", "avi", "mkv", "wmv", "flv", "webm", "m4v", "3gp", "ts", "m2ts", "mts",
			"vob", "mpg", "mpeg", "rm", "rmvb", "asf", "ogv", "divx", "f4v",
		};

		private static readonly HashSet<string> AudioExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"mp3", "wav", "aac", "flac", "m4a", "ogg", "wma", "aiff", "ape", "opus", "mid", "midi", "ra", "ac3", "dts",
			// DSD 音频
			"dsf", "dff",
			// 音频播放列表
			"cue", "m3u", "m3u8",
		};

		private static readonly HashSet<string> TextExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"txt", "md", "markdown", "rtf", "log", "ini", "cfg", "conf", "yaml", "yml", "toml", "csv", "tsv", "nfo",
		};

		public static readonly HashSet<string> BookExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"epub", "mobi", "prc", "azw", "azw3", "cbz",
			// Kindle 格式
			"kfx", "azw8", "kpf",
		};

		private static readonly HashSet<string> DocumentExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"doc", "docx", "xls", "xlsx", "ppt", "pptx", "odt", "ods", "odp", "pages", "numbers", "key",
		};

		private static readonly HashSet<string> ArchiveExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"zip", "rar", "7z", "tar", "gz", "bz2", "xz", "lz", "lzma", "z", "cab", "dmg", "pkg", "deb", "rpm", "iso",
		};

		/// <summary>
		/// Accepts either ".JPG" or "jpg" by removing leading dots and lower-casing before the
		/// lookup.
		/// </summary>
		public static FileKind ClassifyExtension(string extension)
		{
			return KindForExtension(extension.TrimStart('.').ToLowerInvariant());
		}

		/// <summary>
		/// Checks run in a fixed order and the first match wins, so an extension listed in two sets
		/// takes the earlier kind; "pdf" is matched by a literal because it has no set.
		/// </summary>
		private static FileKind KindForExtension(string extension)
		{
			if (extension.Length == 0) return FileKind.Other;
			if (ImageExtensions.Contains(extension)) return FileKind.Image;
			if (VideoExtensions.Contains(extension)) return FileKind.Video;
			if (AudioExtensions.Contains(extension)) return FileKind.Audio;
			if (extension == "pdf") return FileKind.Pdf;
			if (TextExtensions.Contains(extension)) return FileKind.Text;
			if (BookExtensions.Contains(extension)) return FileKind.Book;
			if (DocumentExtensions.Contains(extension)) return FileKind.Document;
			if (ArchiveExtensions.Contains(extension)) return FileKind.Archive;
			return FileKind.Other;
		}

		/// <summary>
		/// Folders always report Folder, whatever their name looks like.
		/// </summary>
		public FileKind Kind => IsDirectory ? FileKind.Folder : KindForExtension(Extension);
		public bool IsPlayable => Kind is FileKind.Video or FileKind.Audio;
		public bool IsVideo => Kind == FileKind.Video;
		public bool IsCameraRaw => !IsDirectory && CameraRawExtensions.Contains(Extension);
		public bool ShowsPlayOverlay => IsVideo && HasPreviewImage;
		public bool ShowsSize => !IsDirectory;

		/// <summary>
		/// 磁盘映像文件（ISO、BDMV 蓝光、VIDEO_TS 源等）。
		/// </summary>
		public bool IsDiscImage
		{
			get
			{
				var ext = Extension;
				// "iso" is also in ArchiveExtensions, so an ISO has Kind Archive while still
				// counting as a disc image here.
				return ext == "iso" || ext == "bdmv"
					|| Name.Equals("VIDEO_TS.IFO", StringComparison.OrdinalIgnoreCase);
			}
		}

		public string KindSortKey => Kind.ToString();

		public string TypeDisplay
		{
			get
			{
				if (IsDirectory) return Loc.T("FileType_Folder");
				return Extension.Length == 0 ? "—" : Extension.ToUpperInvariant();
			}
		}

		public string SizeDisplay => IsDirectory ? "—" : ByteFormatter.Format(Size);

		public string SizeFormatted => ByteFormatter.Format(Size);

		public string ModifiedDisplay => RelativeDate(ModifiedTime);

		/// <summary>修改日期详情展示：完整本地格式，如「1 December 2025」（随系统区域/语言本地化）。</summary>
		public string ModifiedDateDisplay
		{
			get
			{
				if (ModifiedTime is not DateTime value) return "";
				// Values from ToDate are UTC, as Timestamp.ToDateTime returns them, so they are
				// shifted to local time before formatting.
				var local = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
				return local.ToString("d MMMM yyyy", CultureInfo.CurrentCulture);
			}
		}

		public string Icon => GetIcon();

		public Brush IconBrush => ThemeBrush(IconBrushKey);

		/// <summary>
		/// 根卷的云盘提供商键。
		/// 先按挂载名解析，再退回根路径名；非云盘根返回 null。
		/// </summary>
		public string? ProviderKey
		{
			get
			{
				if (!IsCloudRoot) return null;
				// The mount's API name is tried first; if it does not resolve, the first path
				// segment is tried, so "/Drive/x" would look up "Drive".
				return CloudProviderInfo.ResolveCloudApiName(CloudApi?.Name)
					?? CloudProviderInfo.ResolveCloudApiName(Path.Split('/', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault());
			}
		}

		public bool HasProviderLogo => ProviderKey != null;
		/// <summary>
		/// Items without a provider fall back to the "fenleno" logo.
		/// </summary>
		public ImageSource? ProviderLogoSource => CloudProviderInfo.LogoSource(ProviderKey ?? "fenleno", 96d);
		public bool ShowsFallbackIcon => !HasThumbnail && !HasProviderLogo;

		/// <summary>类型徽章文字：按类型枚举名取本地化值。</summary>
		public string KindBadgeText => Loc.T("FileType_" + Kind).ToUpperInvariant();

		public Brush KindBadgeBrush
		{
			get
			{
				var key = Kind switch
				{
					FileKind.Image => "CDAccentGreenBrush",
					FileKind.Video => "CDAccentPurpleBrush",
					FileKind.Audio => "CDAccentPinkBrush",
					FileKind.Pdf => "CDAccentRedBrush",
					FileKind.Text or FileKind.Document or FileKind.Folder => "CDAccentBlueBrush",
					FileKind.Book => "CDAccentAmberBrush",
					_ => "CDAccentSlateBrush",
				};
				// The key must exist in the application resources, since ThemeBrush casts whatever
				// the dictionary returns.
				return ThemeBrush(key);
			}
		}

		public bool ShowKindBadge => !IsDirectory;
		public bool HasEncryptionBadge => EncryptionType != FileEncryptionType.PlainText;
		public string EncryptionGlyph => EncryptionType == FileEncryptionType.Unlocked ? "\uE785" : "\uE72E";
		public Brush EncryptionBrush => ThemeBrush(EncryptionType == FileEncryptionType.Unlocked ? "CDAccentGreenBrush" : "CDAccentOrangeBrush");
		public string PlayA11yName => string.Format(Loc.T("Files_A11y_Play"), Name);
		public string EncryptionName => Loc.T(EncryptionType == FileEncryptionType.Unlocked ? "Files_UnlockedFolder" : "Files_EncryptedFolder");

		/// <summary>
		/// A global setting read on each access; changing it does not raise PropertyChanged for the
		/// properties that depend on it.
		/// </summary>
		internal static bool VideoThumbnailsEnabled => GallerySettings.GenerateVideoPreviews;
		/// <summary>
		/// A URL alone counts for videos only while video previews are enabled; a generated image
		/// always counts.
		/// </summary>
		public bool HasThumbnail => _generatedThumbnail != null || (ThumbnailSource.Length > 0 && (Kind != FileKind.Video || VideoThumbnailsEnabled));
		public BitmapImage? GeneratedThumbnail
		{
			get { return _generatedThumbnail; }
			set
			{
				// Reference comparison skips re-notifying when the same image object is assigned
				// again.
				if (ReferenceEquals(_generatedThumbnail, value)) return;
				_generatedThumbnail = value;
				Notify(nameof(GeneratedThumbnail));
				// Every property listed below reads _generatedThumbnail directly or through
				// PreviewImage or HasThumbnail, so each must be refreshed.
				Notify(nameof(ThumbnailImage));
				Notify(nameof(PreviewImage));
				Notify(nameof(HasPreviewImage));
				Notify(nameof(ShowsPreviewCard));
				Notify(nameof(ShowsPendingIcon));
				Notify(nameof(HasThumbnail));
				Notify(nameof(ShowsFallbackIcon));
				Notify(nameof(ShowsPlayOverlay));
			}
		}
		/// <summary>
		/// Parsed as (video with previews enabled, or camera raw) and no generated image and no URL
		/// to load; only then must an image be produced locally.
		/// </summary>
		public bool NeedsGeneratedThumbnail => (Kind == FileKind.Video && VideoThumbnailsEnabled || IsCameraRaw) && _generatedThumbnail == null && ThumbnailSource.Length == 0;
		public BitmapImage? ThumbnailImage
		{
			get
			{
				if (_generatedThumbnail != null) return _generatedThumbnail;
				if (_thumbnail != null) return _thumbnail;
				var urlText = ThumbnailSource;
				// A relative or malformed URL yields null and nothing is cached, so the parse is
				// retried on the next access.
				if (urlText.Length == 0 || !Uri.TryCreate(urlText, UriKind.Absolute, out var uri)) return null;
				// Decoding at 200 pixels wide keeps grid memory low no matter how large the source
				// is.
				_thumbnail = new BitmapImage(uri) { DecodePixelWidth = GridDecodeWidth };
				return _thumbnail;
			}
		}
		/// <summary>
		/// The thumbnail URL is preferred; a null or empty one falls back to the preview URL, then
		/// to "".
		/// </summary>
		private string ThumbnailSource => string.IsNullOrEmpty(ThumbnailUrl) ? (PreviewUrl ?? "") : ThumbnailUrl;
		/// <summary>
		/// Prefers the preview URL and falls back to the thumbnail URL, the reverse of
		/// ThumbnailSource; for videos with previews disabled it is always "".
		/// </summary>
		public string PreviewSourceUrl => Kind != FileKind.Video || VideoThumbnailsEnabled
			? (string.IsNullOrEmpty(PreviewUrl) ? (ThumbnailUrl ?? "") : PreviewUrl)
			: "";
		public BitmapImage? PreviewImage
		{
			// The setter stores only _previewImage, but the getter still returns the generated
			// image first when one exists.
			get { return _generatedThumbnail ?? _previewImage; }
			set
			{
				if (ReferenceEquals(_previewImage, value)) return;
				_previewImage = value;
				Notify(nameof(PreviewImage));
				Notify(nameof(HasPreviewImage));
				Notify(nameof(ShowsPreviewCard));
				Notify(nameof(ShowsPendingIcon));
				Notify(nameof(ShowsPlayOverlay));
			}
		}
		public bool HasPreviewImage => PreviewImage != null;
		public bool IsPreviewLoading
		{
			get { return _isPreviewLoading; }
			set
			{
				if (_isPreviewLoading == value) return;
				_isPreviewLoading = value;
				Notify(nameof(IsPreviewLoading));
				Notify(nameof(ShowsPreviewCard));
				Notify(nameof(ShowsPendingIcon));
			}
		}
		/// <summary>
		/// A card is shown as soon as an image exists, is loading, has a URL, or must be generated,
		/// so the placeholder appears before any image arrives.
		/// </summary>
		public bool ShowsPreviewCard => HasPreviewImage || IsPreviewLoading || PreviewSourceUrl.Length > 0 || NeedsGeneratedThumbnail;
		/// <summary>
		/// The pending icon covers the gap between the card appearing and its image being
		/// available.
		/// </summary>
		public bool ShowsPendingIcon => ShowsPreviewCard && !HasPreviewImage;

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				if (_isSelected == value) return;
				_isSelected = value;
				Notify(nameof(IsSelected));
			}
		}

		/// <summary>
		/// 阅读/播放进度（0..1）。
		/// 书籍进度来自阅读进度，视频类进度来自播放进度；
		/// 目录不显示。
		/// </summary>
		public double? ResumeFraction
		{
			get => _resumeFraction;
			private set
			{
				// Equal values, including null to null, return early so no notifications fire.
				if (_resumeFraction == value) return;
				_resumeFraction = value;
				Notify(nameof(ResumeFraction));
				Notify("HasResumeProgress");
				Notify(nameof(ResumeFractionValue));
				Notify(nameof(AutomationName));
				Notify(nameof(ReadPercentText));
				Notify(nameof(ReadPercentSuffix));
				Notify(nameof(NameWithReadPercent));
			}
		}

		/// <summary>
		/// Binding-friendly value: null reads as 0.
		/// </summary>
		public double ResumeFractionValue => _resumeFraction ?? 0d;

		/// <summary>The progress bar shows once some of the item has been read or watched.</summary>
		public bool HasResumeProgress => _resumeFraction is > 0;

		public bool IsBook => !IsDirectory && Kind == FileKind.Book;

		// ReadPercentText/Suffix 是书籍阅读百分比显示字段；NameWithReadPercent 用于无障碍、详情等语义场景。
		public string ReadPercentText => IsBook && _resumeFraction is double p ? $"{ReadPercent(p)}%" : "";
		public string ReadPercentSuffix => ReadPercentText.Length > 0 ? $" · {ReadPercentText}" : "";
		public string NameWithReadPercent => IsBook && _resumeFraction is double p
			? Name + ", " + string.Format(Loc.T("Book_ReadPercent"), ReadPercent(p))
			: Name;

		/// <summary>
		/// Clamps to 0..1, scales to percent and floors, with 1e-9 absorbing float error: 0.29 *
		/// 100 is 28.999999999999996, which floors to 29 only after the nudge; 0.004 gives 0,
		/// raised to 1.
		/// </summary>
		private static int ReadPercent(double fraction)
			=> Math.Max(1, (int)Math.Floor(Math.Clamp(fraction, 0d, 1d) * 100d + 1e-9));

		/// <summary>
		/// Books read their fraction from reading progress and videos or disc images from playback
		/// progress, both keyed by Path; every other item and every folder gets null.
		/// </summary>
		public void RefreshResumeFraction()
			=> ResumeFraction = IsDirectory ? null
				: IsBook ? ProgressViews.BookFraction(Path)
				: IsVideo || IsDiscImage ? ProgressViews.ResumeFraction(Path) : null;
		public string AutomationName
		{
			get
			{
				// Each part is a localized display string, so the spoken name matches what the row
				// shows.
				var value = $"{Name}, {TypeDisplay}, {SizeDisplay}, {ModifiedDisplay}";
				if (HasEncryptionBadge) value += $", {EncryptionName}";
				if (IsArchiveFolder)
				{
					value += $", {Loc.T("Archive_Folder")}";
					// The state text is added only for archive folders with a problem state, i.e.
					// above 2.
					if (ArchiveHasProblem && ArchiveState is int archiveState)
					{
						value += $", {ArchiveFolderHelper.StateText(archiveState)}";
					}
				}
				if (_resumeFraction is double resume)
				{
					// 书籍写入「已读 %」，其余写入播放进度
					value = IsBook
						? value + ", " + string.Format(Loc.T("Book_ReadPercent"), ReadPercent(resume))
						: value + ", " + string.Format(Loc.T("Media_A11yProgress"), Math.Round(resume * 100));
				}
				return value;
			}
		}

		/// <summary>
		/// Progress is loaded only after BuildFromProto has set Path, Name and IsDirectory, which
		/// RefreshResumeFraction reads to pick its source.
		/// </summary>
		public static FileItem FromProto(FenleNoFile f)
		{
			var item = BuildFromProto(f);
			item.RefreshResumeFraction();
			return item;
		}

		private static FileItem BuildFromProto(FenleNoFile f)
		{
			// Object-initializer values are assigned one by one; none of the assigned properties
			// raises PropertyChanged, so no bindings fire while the item is built.
			var item = new FileItem
			{
				Id = f.Id,
				Name = f.Name,
				Path = f.FullPathName,
				Size = f.Size,
				IsDirectory = f.IsDirectory,
				IsRoot = f.IsRoot,
				IsCloudRoot = f.IsCloudRoot,
				IsCloudDirectory = f.IsCloudDirectory,
				IsLocal = f.IsLocal,
				CanSearch = f.CanSearch,
				CanContentSearch = f.CanContentSearch,
				CanOfflineDownload = f.CanOfflineDownload,
				CanAddShareLink = f.CanAddShareLink,
				SupportOfflineDownloadManagement = f.SupportOfflineDownloadManagement,
				CanDeletePermanently = f.CanDeletePermanently,
				CanCreateEncryptedFolder = f.CanCreateEncryptedFolder,
				CanLock = f.CanLock,
				ReadOnly = f.ReadOnly,
				IsArchiveFolder = f.IsArchiveFolder,
				ArchiveFormat = f.ArchiveFolderBadge?.Format,
				ArchiveState = f.ArchiveFolderBadge is null ? null : (int?)f.ArchiveFolderBadge.State,
				EncryptionType = (FileEncryptionType)f.FileEncryptionType,
				CreateTime = ToDate(f.CreateTime),
				ModifiedTime = ToDate(f.WriteTime),
				AccessTime = ToDate(f.AccessTime),
				ThumbnailUrl = f.ThumbnailUrl,
				PreviewUrl = f.PreviewUrl,
				OriginalPath = f.OriginalPath,
				IsSearchResult = f.IsSearchResult,
				FileType = System.IO.Path.GetExtension(f.Name).TrimStart('.').ToLowerInvariant(),
				HasDetailProperties = f.HasDetailProperties,
				DiskCacheEnabled = f.HasFileBufferDiskCacheEnabled && f.FileBufferDiskCacheEnabled,
				FileHashes = f.FileHashes.ToDictionary(h => h.Key, h => h.Value),
				CloudApi = f.CloudAPI == null
					? null
					: new CloudApiInfo
					{
						Name = f.CloudAPI.Name,
						UserName = f.CloudAPI.UserName,
						NickName = f.CloudAPI.NickName,
						IsLocked = f.CloudAPI.IsLocked,
						ReadOnly = f.CloudAPI.ReadOnly,
					},
			};
			return item;
		}

		/// <summary>
		/// A missing timestamp, or one falling in 1971 or earlier (such as the zero epoch), becomes
		/// null so the views show "—" rather than a placeholder date.
		/// </summary>
		private static DateTime? ToDate(Timestamp? value)
		{
			if (value == null) return null;
			var converted = value.ToDateTime();
			return converted.Year > 1971 ? converted : null;
		}

		private string GetIcon()
		{
			// Archive folders are checked before plain directories, and the container check before
			// that too, so the more specific icon wins.
			if (IsArchiveFolder) return "\uE7B8";
			if (ArchiveFolderHelper.IsArchiveFoldersContainer(this)) return "\uE8F1";
			if (IsDirectory) return "\uE8B7";
			return Kind switch
			{
				FileKind.Image => "\uEB9F",
				FileKind.Video => "\uE714",
				FileKind.Audio => "\uE8D6",
				FileKind.Pdf => "\uEA90",
				FileKind.Text => "\uE7C3",
				FileKind.Book => "\uE8F1",
				FileKind.Archive => "\uE7B8",
				_ => "\uE8A5",
			};
		}

		internal string IconBrushKey
		{
			get
			{
				// Directories are coloured only by encryption; any locked or unlocked folder is
				// orange.
				if (IsDirectory) return IsEncrypted ? "CDAccentOrangeBrush" : "CDAccentBlueBrush";
				// Disc images are checked before the extension rules, so "iso" stays slate rather
				// than taking the Archive colour.
				if (IsDiscImage) return "CDAccentSlateBrush";
				// Single extensions override the kind colour: DSD audio, cue sheets and
				// spreadsheet or presentation files each get their own colour.
				return Extension switch
				{
					"dsf" or "dff" => "CDAccentOrangeBrush",
					"cue" => "CDAccentTealBrush",
					"xls" or "xlsx" => "CDAccentGreenBrush",
					"ppt" or "pptx" => "CDAccentOrangeBrush",
					_ => Kind switch
					{
						FileKind.Image => "CDAccentGreenBrush",
						FileKind.Video => "CDAccentPurpleBrush",
						FileKind.Audio => "CDAccentPinkBrush",
						FileKind.Pdf => "CDAccentRedBrush",
						FileKind.Book => "CDAccentAmberBrush",
						FileKind.Text or FileKind.Document => "CDAccentBlueBrush",
						_ => "CDAccentSlateBrush",
					},
				};
			}
		}

		private static Brush ThemeBrush(string key)
		{
			return (Brush)Microsoft.UI.Xaml.Application.Current.Resources[key];
		}

		/// <summary>
		/// Future times and those 7 or more days old show a short local date; otherwise the largest
		/// whole unit is used: 90 minutes ago gives TotalHours 1.5, formatted as 1 hour.
		/// </summary>
		private static string RelativeDate(DateTime? value)
		{
			if (!value.HasValue) return "—";
			var local = value.Value.Kind == DateTimeKind.Utc ? value.Value.ToLocalTime() : value.Value;
			var diff = DateTime.Now - local;
			if (diff < TimeSpan.Zero || diff.TotalDays >= 7) return local.ToString("d", CultureInfo.CurrentCulture);
			if (diff.TotalMinutes < 1) return Loc.T("Files_Time_Now");
			if (diff.TotalHours < 1) return string.Format(Loc.T("Files_Time_MinutesAgo"), (int)diff.TotalMinutes);
			if (diff.TotalDays < 1) return string.Format(Loc.T("Files_Time_HoursAgo"), (int)diff.TotalHours);
			return string.Format(Loc.T("Files_Time_DaysAgo"), (int)diff.TotalDays);
		}
		public string FileType { get; set; } = "";
		/// <summary>
		/// Keys are the server's numeric hash identifiers; FromProto copies them into a new
		/// dictionary.
		/// </summary>
		public Dictionary<uint, string> FileHashes { get; set; } = new();
    }

    public class SpaceInfo
    {
        public long TotalSpace { get; set; }
        public long UsedSpace { get; set; }
        public long FreeSpace { get; set; }

        public string TotalFormatted => ByteFormatter.Format(TotalSpace);
        public string UsedFormatted => ByteFormatter.Format(UsedSpace);
        public string FreeFormatted => ByteFormatter.Format(FreeSpace);
        /// <summary>
        /// A zero or negative total gives 0 instead of dividing by it; 25 used of 100 total gives
        /// 25.
        /// </summary>
        public double UsagePercent => TotalSpace > 0 ? (double)UsedSpace / TotalSpace * 100 : 0;
    }

    public class OfflineFile
    {
        public string Name { get; set; } = "";
        public string InfoHash { get; set; } = "";
        public string Url { get; set; } = "";
        public long Size { get; set; }
        public string Status { get; set; } = "";
        public double Progress { get; set; }
    }
}
