using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FenleNo.Core.Models;
using Microsoft.UI.Xaml;

namespace FenleNo.Core.Services
{
    // One storage component: what it holds and how much disk it takes.
    public sealed class CacheComponent
    {
        public CacheComponent(string titleKey, long size, bool hasOwnClearButton, int glyph)
        {
            TitleKey = titleKey;
            Size = size;
            HasOwnClearButton = hasOwnClearButton;
            // The glyph is a single UTF-16 code unit, so values above 0xFFFF would be truncated by
            // the cast.
            Glyph = ((char)glyph).ToString();
        }

        public string TitleKey { get; }
        public long Size { get; }
        public bool HasOwnClearButton { get; }
        public string Title => Loc.T(TitleKey);
        public string SizeFormatted => ByteFormatter.Format(Size);
        public string Glyph { get; }
        public string OwnButtonNote => HasOwnClearButton ? Loc.T("Storage_OwnButton") : "";
        public Visibility OwnButtonVisibility => HasOwnClearButton ? Visibility.Visible : Visibility.Collapsed;
        public string AccessibleName => Title + ", " + SizeFormatted +
            (HasOwnClearButton ? ", " + OwnButtonNote : "");
    }

    // The app-owned disk caches the Storage page lists and clears.
    public static class AppCacheInventory
    {
        // Scratch directories the app owns in the temp folder.
        private const string ScratchPrefix = "FenleNoThumb-";

        public static async Task<List<CacheComponent>> MeasureAsync(VideoThumbnailService thumbnails)
        {
            // A missing thumbnail service counts as an empty cache rather than failing the page.
            var previews = thumbnails?.CacheSizeBytes() ?? 0L;
            // Both disk walks run off the UI thread together; the seek thumbnail size below is
            // measured on the calling thread.
            var (images, scratch) = await Task.Run(() =>
                (MediaClient.MediaImageCache.DiskUsage(), ScratchSize()));
            return new List<CacheComponent>
            {
                new("Storage_ComponentImages", images, false, 0xE91B),            // Picture
                new("Storage_ComponentPreviews", previews, true, 0xE714),         // Video
                new("Storage_ComponentSeekThumbnails", SeekThumbnailSize(), true, 0xE7C4),
                new("Storage_ComponentTempFiles", scratch, false, 0xE81C),
            };
        }

        // Everything cleared here is regenerable, so clearing is safe at any time. Removal
        // runs off the UI thread; in-flight readers keep working on their open handles.
        public static async Task ClearAsync()
        {
            // The image cache is cleared on the calling thread before scratch removal starts; seek
            // and preview caches are not cleared here, matching their own clear buttons.
            MediaClient.MediaImageCache.ClearAll();
            await Task.Run(RemoveScratch);
        }

        private static long SeekThumbnailSize() => SeekThumbnailService.MeasureCache();

        private static System.Collections.Generic.IEnumerable<DirectoryInfo> StaleScratch()
        {
            DirectoryInfo[] dirs;
            // A temp folder that cannot be listed yields no directories instead of failing
            // measurement or clearing.
            try { dirs = new DirectoryInfo(Path.GetTempPath()).GetDirectories(ScratchPrefix + "*"); }
            catch { yield break; }
            // Only scratch directories that have gone quiet are cache: a younger one is
            // still in use (another window, or a sibling instance on the same host).
            var cutoff = System.DateTime.UtcNow - ScratchGrace;
            foreach (var d in dirs)
            {
                // A directory whose timestamp cannot be read counts as not stale and is left
                // alone.
                bool stale = false; try { stale = d.LastWriteTimeUtc < cutoff; } catch { }
                if (stale) yield return d;
            }
        }
        // A scratch directory with recent writes could belong to another live window or a
        // sibling instance; only count/remove directories that have gone quiet.
        private static readonly System.TimeSpan ScratchGrace = System.TimeSpan.FromMinutes(5);

        private static long ScratchSize()
        {
            long total = 0;
            foreach (var d in StaleScratch())
            {
                try
                {
                    // A directory deleted or locked mid-walk contributes nothing, rather than a
                    // partial sum that throws.
                    total += d.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
                }
                catch { /* removed underneath us: skip */ }
            }
            return total;
        }

        private static void RemoveScratch()
        {
            // Each directory is deleted independently, so one failure leaves the others to be
            // removed.
            foreach (var d in StaleScratch())
                try { d.Delete(recursive: true); } catch { }
        }
    }
}
