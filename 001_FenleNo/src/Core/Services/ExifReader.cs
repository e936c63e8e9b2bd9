/*
 * Produces the display rows of image information for one image URL. FetchAsync gets at most
 * headBytes leading bytes, through an HTTP Range request on the shared client or by reading a
 * local file, and passes them to ReadAsync. ReadAsync copies the bytes into an in-memory stream,
 * decodes them with WIC and queries metadata one path at a time through ReadPropertyAsync. Rows
 * are appended in a fixed order, each only when its value exists and passes its range check, using
 * the conversion helpers and the ICC parser. Decode and query failures give an empty or shorter
 * list.
 */
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace FenleNo.Core.Services
{
    /// <summary>EXIF/metadata reading: Range → WIC decode → property query.</summary>
    public static partial class ExifReader
    {
        /// <summary>
        /// One static client is shared by all calls, with a 30-second limit per request.
        /// </summary>
        static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>预取用的头部字节数。</summary>
        public const int HeadBytes = 512 * 1024;

        /// <summary>用 Range 请求取文件头并解析 EXIF。file:// URL 直接读本机文件头。响应状态非成功或已取消时返回空。preferExifDimensions=true 时优先采用 EXIF 标签里的像素维度。</summary>
        public static async Task<IReadOnlyList<ExifRow>> FetchAsync(
            string url, int headBytes, CancellationToken ct, bool preferExifDimensions = false)
        {
            // A relative or malformed URL yields no rows.
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return Array.Empty<ExifRow>();

            // 本机文件:直接读头部字节,走同一条 ReadAsync。
            if (uri.IsFile)
                return await ReadHeadFromDiskAsync(uri.LocalPath, headBytes, ct, preferExifDimensions);

            using var req = new HttpRequestMessage(HttpMethod.Get, uri);
            // Range ends are inclusive, so 0..headBytes-1 asks for exactly headBytes bytes (524288
            // for HeadBytes); a server that ignores Range and answers 200 also passes the status
            // check, and its whole body is read.
            req.Headers.Range = new RangeHeaderValue(0, headBytes - 1);
            // ResponseContentRead buffers the body before returning, so the read below works on
            // memory.
            using var res = await Http.SendAsync(
                req, HttpCompletionOption.ResponseContentRead, ct);
            if (!res.IsSuccessStatusCode)
                return Array.Empty<ExifRow>();
            var bytes = await res.Content.ReadAsByteArrayAsync(ct);
            // If cancellation arrives after the body has been read, the bytes are discarded
            // instead of parsed.
            return ct.IsCancellationRequested ? Array.Empty<ExifRow>() : await ReadAsync(bytes, preferExifDimensions);
        }

        /// <summary>本机文件:读取至多 headBytes 个头部字节后走同一条 ReadAsync;任何异常都返回空。</summary>
        static async Task<IReadOnlyList<ExifRow>> ReadHeadFromDiskAsync(string path, int headBytes, CancellationToken ct, bool preferExifDimensions)
        {
            try
            {
                using var file = File.OpenRead(path);
                // The buffer is the smaller of headBytes and the file size, so a short file is
                // read whole; an empty file returns at once.
                var head = new byte[(int)Math.Min(headBytes, file.Length)];
                if (head.Length == 0) return Array.Empty<ExifRow>();
                // Cancellation or a short read throws here, and the catch turns it into an empty
                // list.
                await file.ReadExactlyAsync(head, ct);
                return ct.IsCancellationRequested ? Array.Empty<ExifRow>() : await ReadAsync(head, preferExifDimensions);
            }
            catch { return Array.Empty<ExifRow>(); }
        }

        /// <summary>解析头部字节里的图像信息与 EXIF 元数据。preferExifDimensions=false 时维度取解码器报告的像素宽高;true 时两个 EXIF 像素维度标签都为正才采用它们。解码失败返回空列表。</summary>
        public static async Task<IReadOnlyList<ExifRow>> ReadAsync(byte[] head, bool preferExifDimensions = false)
        {
            // This list is returned unchanged if decoding fails, so callers get an empty list in
            // that case.
            var rows = new List<ExifRow>();
            using var stream = new InMemoryRandomAccessStream();

            // StoreAsync commits the bytes, and DetachStream stops disposal of the writer from
            // closing the stream the decoder still needs.
            using (var writer = new DataWriter(stream))
            {
                writer.WriteBytes(head);
                await writer.StoreAsync();
                await writer.FlushAsync();
                writer.DetachStream();
            }
            // Writing left the position at the end, and the decoder must start from byte 0.
            stream.Seek(0);

            // 解码 — 头部可能截断,失败静默退出(不阻断 UI)
            BitmapDecoder decoder;
            // A truncated or unsupported head throws here, and the empty list is returned.
            try { decoder = await BitmapDecoder.CreateAsync(stream); }
            catch { return rows; }

            // 维度
            long w = decoder.PixelWidth, h = decoder.PixelHeight;
            // EXIF sizes replace the decoder's only when both are positive, and the height is
            // queried only after a positive width. EXIF 4000 and 3000 give 4000 × 3000, while 4000
            // with no height keeps the decoder's size.
            if (preferExifDimensions)
            {
                var ew = Integer(await ReadPropertyAsync(decoder.BitmapProperties,
                    "/app1/ifd/exif/{ushort=40962}")); // Pixel X Dimension
                if (ew is > 0)
                {
                    var eh = Integer(await ReadPropertyAsync(decoder.BitmapProperties,
                        "/app1/ifd/exif/{ushort=40963}")); // Pixel Y Dimension
                    if (eh is > 0) { w = ew.Value; h = eh.Value; }
                }
            }
            // The dimension row is added whenever decoding succeeds, so it always comes first.
            rows.Add(new ExifRow(ExifField.Dimensions,
                Loc.T("Exif_Dimensions"), $"{w} × {h}"));

            // 色彩模式 / 位深(从解码格式推)
            var (name, bits) = decoder.BitmapPixelFormat switch
            {
                BitmapPixelFormat.Gray8 => ("Gray", 8),
                BitmapPixelFormat.Gray16 => ("Gray", 16),
                BitmapPixelFormat.Rgba16 => ("RGB", 16),
                BitmapPixelFormat.Bgra8 or BitmapPixelFormat.Rgba8 => ("RGB", 8),
                _ => ("", 0),
            };
            // Pixel formats outside the four mapped ones add neither a color model row nor a bit
            // depth row.
            if (name.Length > 0)
            {
                rows.Add(new ExifRow(ExifField.ColorModel,
                    Loc.T("Exif_ColorModel"), name));
                rows.Add(new ExifRow(ExifField.BitDepth,
                    Loc.T("Exif_BitDepth"), bits.ToString(CultureInfo.CurrentCulture)));
            }

            // 色彩配置文件(JPEG 内嵌 ICC profile 的描述名)
            var iccProfile = IccProfileName(head);
            // The profile name comes from the raw bytes rather than WIC, so only JPEG heads with
            // ICC_PROFILE segments produce it.
            if (iccProfile is not null)
                rows.Add(new ExifRow(ExifField.ColorProfile, Loc.T("Exif_ColorProfile"), iccProfile));

            // Each later query is a separate awaited call on the decoder's root metadata view.
            var props = decoder.BitmapProperties;

            // 方向
            if (Integer(await ReadPropertyAsync(props, "/app1/ifd/{ushort=274}")) is { } orientation &&
                OrientationKey(orientation) is { } orientKey)
                rows.Add(new ExifRow(ExifField.Orientation, Loc.T("Exif_Orientation"), Loc.T(orientKey)));

            // 分辨率(DPI)
            if (decoder.DpiX > 0)
                rows.Add(new ExifRow(ExifField.Resolution,
                    Loc.T("Exif_Resolution"),
                    Math.Abs(decoder.DpiX - decoder.DpiY) < 0.5
                        ? $"{decoder.DpiX:F0} DPI"
                        : $"{decoder.DpiX:F0} × {decoder.DpiY:F0} DPI"));

            // 相机厂商/型号、软件、作者、版权、镜头
            await AddStringAsync(rows, props, "/app1/ifd/{ushort=271}",
                ExifField.CameraMake, "Exif_CameraMake");
            await AddStringAsync(rows, props, "/app1/ifd/{ushort=272}",
                ExifField.CameraModel, "Exif_CameraModel");
            await AddStringAsync(rows, props, "/app1/ifd/{ushort=305}",
                ExifField.Software, "Exif_Software");
            await AddStringAsync(rows, props, "/app1/ifd/{ushort=315}",
                ExifField.Artist, "Exif_Artist");
            await AddStringAsync(rows, props, "/app1/ifd/{ushort=33432}",
                ExifField.Copyright, "Exif_Copyright");
            // Paths under /app1/ifd address the main image directory, and /app1/ifd/exif its EXIF
            // sub-directory, where the lens tags sit.
            await AddStringAsync(rows, props, "/app1/ifd/exif/{ushort=42035}",
                ExifField.LensMake, "Exif_LensMake");
            await AddStringAsync(rows, props, "/app1/ifd/exif/{ushort=42036}",
                ExifField.LensModel, "Exif_LensModel");

            // 焦距
            if (Rational(await ReadPropertyAsync(props, "/app1/ifd/exif/{ushort=37386}")) is { } focal &&
                focal > 0 && focal < 10000)
                rows.Add(new ExifRow(ExifField.FocalLength,
                    Loc.T("Exif_FocalLength"),
                    $"{focal:F1}mm"));

            // This is an integer tag, so it prints without decimals, unlike the rational focal
            // length; both accept only values strictly between 0 and 10000.
            if (Integer(await ReadPropertyAsync(props, "/app1/ifd/exif/{ushort=41989}")) is { } focal35 &&
                focal35 > 0 && focal35 < 10000)
                rows.Add(new ExifRow(ExifField.FocalLength35,
                    Loc.T("Exif_FocalLength35"),
                    $"{focal35}mm"));

            // 光圈
            if (Rational(await ReadPropertyAsync(props, "/app1/ifd/exif/{ushort=33437}")) is { } aperture &&
                aperture > 0 && aperture < 100)
                rows.Add(new ExifRow(ExifField.Aperture,
                    Loc.T("Exif_Aperture"),
                    $"f/{aperture:F1}"));

            // 快门:不足 1 秒显示为 1/x,否则显示秒数。
            if (Rational(await ReadPropertyAsync(props, "/app1/ifd/exif/{ushort=33434}")) is { } shutter &&
                shutter > 0 && shutter <= 3600)
                rows.Add(new ExifRow(ExifField.ShutterSpeed,
                    Loc.T("Exif_ShutterSpeed"),
                    shutter < 1 ? $"1/{Math.Round(1 / shutter):F0}s" : $"{shutter:F1}s"));

            // 曝光补偿(带正负号,如 +0.5 EV;为 0 时不显示)
            if (Rational(await ReadPropertyAsync(props, "/app1/ifd/exif/{ushort=37380}")) is { } ev &&
                Math.Abs(ev) > 0.001)
                rows.Add(new ExifRow(ExifField.ExposureBias,
                    Loc.T("Exif_ExposureBias"),
                    ev.ToString("+0.0;-0.0", CultureInfo.CurrentCulture) + " EV"));

            // ISO 感光度
            if (Integer(await ReadPropertyAsync(props,
                    "/app1/ifd/exif/{ushort=34855}")) is { } iso
                && iso > 0)
                rows.Add(new ExifRow(ExifField.Iso,
                    Loc.T("Exif_Iso"),
                    iso.ToString(CultureInfo.CurrentCulture)));

            // 闪光灯:取 EXIF 值的最低位,1=闪光 0=未闪光。
            if (Integer(await ReadPropertyAsync(props, "/app1/ifd/exif/{ushort=37385}")) is { } flash)
                rows.Add(new ExifRow(ExifField.Flash,
                    Loc.T("Exif_Flash"),
                    Loc.T((flash & 0x1) == 1 ? "Exif_On" : "Exif_Off")));

            // 白平衡:0=自动,其他=手动
            if (Integer(await ReadPropertyAsync(props, "/app1/ifd/exif/{ushort=41987}")) is { } wb)
                rows.Add(new ExifRow(ExifField.WhiteBalance,
                    Loc.T("Exif_WhiteBalance"),
                    Loc.T(wb == 0 ? "Exif_Auto" : "Exif_Manual")));

            // 测光模式:1~6 转文字,其他值不显示。
            if (Integer(await ReadPropertyAsync(props, "/app1/ifd/exif/{ushort=37383}")) is { } meter)
                if (MeteringKey(meter) is { } mk)
                    rows.Add(new ExifRow(ExifField.MeteringMode,
                        Loc.T("Exif_MeteringMode"),
                        Loc.T(mk)));

            // 拍摄时间
            var taken = await ReadPropertyAsync(props, "/app1/ifd/exif/{ushort=36867}") as string;
            // taken stays null when the tag is absent or not a string; it is kept for the
            // digitized-time comparison that follows.
            if (!string.IsNullOrWhiteSpace(taken))
                rows.Add(new ExifRow(ExifField.DateTaken,
                    Loc.T("Exif_DateTaken"),
                    taken.Trim()));

            // 数字化时间(与拍摄时间相同时不重复显示)
            if (await ReadPropertyAsync(props, "/app1/ifd/exif/{ushort=36868}") is string digitized &&
                !string.IsNullOrWhiteSpace(digitized))
                if (digitized.Trim() != taken?.Trim())
                    rows.Add(new ExifRow(ExifField.DateDigitized,
                        Loc.T("Exif_DateDigitized"),
                        digitized.Trim()));

            // GPS
            var latDegrees = Coordinate(await ReadPropertyAsync(props, "/app1/ifd/gps/{ushort=2}"));
            // If either coordinate fails to convert, no GPS row is added; the degrees stay
            // unsigned and the hemisphere appears as a letter.
            var lonDegrees = Coordinate(await ReadPropertyAsync(props, "/app1/ifd/gps/{ushort=4}"));
            if (latDegrees is { } lat && lonDegrees is { } lon)
            {
                // A missing reference falls back to N or E, so 31.51 with ref S prints
                // 31.510000°S.
                var latRef = await ReadPropertyAsync(props, "/app1/ifd/gps/{ushort=1}") is string r1 ? r1 : "N";
                var lonRef = await ReadPropertyAsync(props, "/app1/ifd/gps/{ushort=3}") is string r2 ? r2 : "E";
                rows.Add(new ExifRow(ExifField.GpsCoordinates,
                    Loc.T("Exif_Gps"),
                    $"{lat:F6}°{latRef.Trim()}, {lon:F6}°{lonRef.Trim()}"));
            }

            // GPS 海拔
            if (Rational(await ReadPropertyAsync(props, "/app1/ifd/gps/{ushort=6}")) is { } alt)
                rows.Add(new ExifRow(ExifField.Altitude,
                    Loc.T("Exif_Altitude"),
                    $"{alt:F1}m"));

            // Rows come back in the order they were added, dimensions first.
            return rows;
        }

        /// <summary>读单个元数据查询的值;查询失败或不存在时返回 null。</summary>
        static async Task<object?> ReadPropertyAsync(BitmapPropertiesView view, string query)
        {
            // Any failure, such as a path this format lacks, is swallowed so one missing tag never
            // stops the remaining rows.
            try
            {
                var props = await view.GetPropertiesAsync(new[] { query });
                // A missing key and a null entry both give null.
                return props.TryGetValue(query, out var val) ? val?.Value : null;
            }
            catch { return null; }
        }
    }
}
