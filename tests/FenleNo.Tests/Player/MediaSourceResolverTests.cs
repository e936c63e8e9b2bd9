/*
 * Runs the resolver against the test backend through a connected gRPC client. The tests upload
 * files and folders with the raw gRPC service, then check how a playlist becomes a play queue and
 * which sibling subtitles are found. Local files are classified by name alone, and the queue is
 * filtered down to the opened file's family. Upload follows the backend's call order: create,
 * stream one write, complete the stream, then close the handle.
 */
using System.Text;
using FenleNo.Core.Media;
using FenleNo.Core.Models;
using FenleNo.Core.Services;
using FenleNo.Tests.Backend;
using FenleNoSrv.Protos;
using Google.Protobuf;
using Grpc.Core;
using Xunit;

namespace FenleNo.Tests.Player;

[Collection("Backend")]
public class MediaSourceResolverTests(BackendFixture fx)
{
    private Metadata Auth => new() { { "authorization", "Bearer " + fx.Token } };

    /// <summary>
    /// Gives the resolver its own client connected to the fixture's HTTP port with the fixture's
    /// token; the client is returned for listing folders.
    /// </summary>
    private MediaSourceResolver Resolver(out GrpcClientService grpc)
    {
        grpc = new GrpcClientService();
        grpc.Connect($"http://localhost:{fx.Backend.EffectiveHttpPort}");
        grpc.SetToken(fx.Token);
        return new MediaSourceResolver(grpc, fx.Backend);
    }

    // An .m3u opened on its own plays its entries found in the drive as the queue, titled
    // from #EXTINF; a missing entry and a nested playlist are left out.
    [Fact]
    public async Task A_playlist_plays_the_entries_it_finds()
    {
        var folder = "/m3u" + Guid.NewGuid().ToString("N")[..8];
        await Folder("/", folder[1..]);
        await Folder(folder, "sub");
        await Upload(folder, "01 One.mp3", [1, 2, 3]);
        await Upload(folder + "/sub", "02 Two.flac", [4, 5, 6]);
        await Upload(folder, "nested.m3u", Encoding.UTF8.GetBytes("01 One.mp3\n"));
        // Of the four locations, missing.mp3 does not exist in the drive and nested.m3u is a
        // playlist, so only the first two should reach the queue.
        await Upload(folder, "mix.m3u", Encoding.UTF8.GetBytes(
            "#EXTM3U\n#EXTINF:100,Band - One\n01 One.mp3\nsub/02 Two.flac\nmissing.mp3\nnested.m3u\n"));
        var resolver = Resolver(out var grpc);
        var mix = await Find(grpc, folder, "mix.m3u");

        var (source, error) = await resolver.ResolveAsync(mix);

        Assert.Null(error);
        Assert.NotNull(source);
        Assert.Equal(["01 One.mp3", "02 Two.flac"], source.Siblings.Select(f => f.Name));
        Assert.Equal(0, source.SiblingIndex);
        Assert.Equal(MediaSourceKind.Audio, source.Kind);
        // The name is the file name without ".m3u". There is one title per queued entry, and the
        // first comes from "#EXTINF:100,Band - One".
        Assert.Equal("mix", source.PlaylistName);
        Assert.Equal(2, source.PlaylistTitles.Count);
        Assert.Contains("One", source.PlaylistTitles[0]);
        Assert.StartsWith("http://", source.Url);
    }

    // The subtitles beside a video that carry its name are found with a URL to stream them;
    // another video's subtitle is not.
    [Fact]
    public async Task Sibling_subtitles_are_those_named_after_the_video()
    {
        var folder = "/subs" + Guid.NewGuid().ToString("N")[..8];
        await Folder("/", folder[1..]);
        await Upload(folder, "Film.mkv", [1]);
        await Upload(folder, "Film.en.srt", Encoding.UTF8.GetBytes("1\n00:00:01,000 --> 00:00:02,000\nHi\n"));
        await Upload(folder, "Other.srt", [2]);
        var resolver = Resolver(out _);

        var found = await resolver.FindSiblingSubtitlesAsync(folder + "/Film.mkv");

        // Other.srt does not carry the video's name, so only Film.en.srt is expected.
        var subtitle = Assert.Single(found);
        Assert.Contains("Film.en.srt", subtitle.ToString());
    }

    // Kind by name: a disc folder's index.bdmv plays the disc from its root; everything else by extension.
    [Theory]
    [InlineData("/v/Film.mkv", MediaSourceKind.Video, "/v/Film.mkv")]
    [InlineData("/v/Song.flac", MediaSourceKind.Audio, "/v/Song.flac")]
    [InlineData("/v/Photo.jpg", MediaSourceKind.Image, "/v/Photo.jpg")]
    [InlineData("/v/Disc/BDMV/index.bdmv", MediaSourceKind.BlurayDisc, "/v/Disc")]
    public void A_local_file_is_classified_by_its_name(string path, MediaSourceKind kind, string target)
    {
        Assert.Equal(kind, MediaSourceResolver.ClassifyLocalFile(path));
        // Separators are normalized so that the expected path matches on both Windows and Unix.
        Assert.Equal(target, MediaSourceResolver.LocalPlaybackTarget(path).Replace('\\', '/'));
    }

    // The queue is the opened file's family from its folder: no images beside a video, no
    // playlists; the cue sheet stands in the queue for the audio it describes.
    [Fact]
    public async Task The_queue_keeps_the_opened_files_family()
    {
        // Setting LocalPath makes these files local, which the result reports through IsLocalPath.
        FileItem Local(string name) => new() { Name = name, Path = "/v/" + name, LocalPath = "/local/v/" + name };
        var opened = Local("B.mkv");
        var siblings = new[] { Local("A.mp4"), Local("Cover.jpg"), opened, Local("Album.flac"), Local("Album.cue"), Local("list.m3u"), Local("C.mp3") };

        // The client is never connected; the siblings are passed in, so no listing is fetched.
        var (source, _) = await new MediaSourceResolver(new GrpcClientService(), fx.Backend).ResolveAsync(opened, siblings);

        Assert.NotNull(source);
        Assert.True(source.IsLocalPath);
        // Cover.jpg is an image next to a video, list.m3u is a playlist and Album.flac is
        // represented by Album.cue, so those three drop out. The order is kept and B.mkv lands at
        // index 1.
        Assert.Equal(["A.mp4", "B.mkv", "Album.cue", "C.mp3"], source.Siblings.Select(f => f.Name));
        Assert.Equal(1, source.SiblingIndex);
    }

    private static async Task<FileItem> Find(GrpcClientService grpc, string folder, string name)
    {
        await foreach (var f in grpc.GetSubFilesAsync(folder))
            if (f.Name == name) return f;
        throw new InvalidOperationException(name + " not listed");
    }

    private async Task Folder(string parent, string name) =>
        Assert.True((await fx.Grpc.CreateFolderAsync(new CreateFolderRequest { ParentPath = parent, FolderName = name }, Auth)).Result.Success);

    private async Task Upload(string folder, string name, byte[] bytes)
    {
        var handle = (await fx.Grpc.CreateFileAsync(new CreateFileRequest { ParentPath = folder, FileName = name }, Auth)).FileHandle;
        using (var write = fx.Grpc.WriteToFileStream(Auth))
        {
            // The whole buffer goes in one request at position 0.
            await write.RequestStream.WriteAsync(new WriteFileRequest
            {
                FileHandle = handle, StartPos = 0, Length = (ulong)bytes.Length, Buffer = ByteString.CopyFrom(bytes),
            });
            // Completing the request stream and awaiting the response makes sure the write is done
            // before the handle is closed.
            await write.RequestStream.CompleteAsync();
            await write.ResponseAsync;
        }
        await fx.Grpc.CloseFileAsync(new CloseFileRequest { FileHandle = handle }, Auth);
    }
}
