/*
 * Checks how FileItem.FromProto maps a service reply, which kind ClassifyExtension gives each
 * extension, and that a directory's kind is Folder even with a video name. Extensions match in any
 * letter case and with or without a leading dot, and empty or unknown ones give Other.
 */
using FenleNo.Core.Models;
using FenleNoSrv.Protos;
using Google.Protobuf.WellKnownTypes;
using Xunit;

namespace FenleNo.Tests.Core;

public class FileItemTests
{
    [Fact]
    public void AListedFileIsBuiltFromTheServiceReply()
    {
        var reply = new FenleNoFile
        {
            Name = "Clip.MKV",
            FullPathName = "/115/films/Clip.MKV",
            Size = 42,
            CreateTime = Timestamp.FromDateTime(DateTime.UnixEpoch),
            WriteTime = Timestamp.FromDateTime(new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc)),
        };
        // The hash is stored under key 2 and must be read back from FileHashes by that same key.
        reply.FileHashes.Add(2, "d41d8cd9");

        var item = FileItem.FromProto(reply);

        Assert.Equal("/115/films/Clip.MKV", item.Path);
        Assert.Equal(FileKind.Video, item.Kind);
        Assert.Equal(new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc), item.ModifiedTime);
        // CreateTime is the Unix epoch, which FromProto maps to null; WriteTime, a real date,
        // comes through as ModifiedTime.
        Assert.Null(item.CreateTime); // a 1970 time is "unset"
        Assert.Equal("d41d8cd9", item.FileHashes[2]);
        Assert.Null(item.CloudApi);
        Assert.False(item.DiskCacheEnabled);
        // DiskCacheEnabled follows FileBufferDiskCacheEnabled, so the first reply, which leaves
        // that flag unset, gives false.
        Assert.True(FileItem.FromProto(new FenleNoFile { FileBufferDiskCacheEnabled = true }).DiskCacheEnabled);
    }

    [Theory]
    [InlineData(".MP4", FileKind.Video)]
    [InlineData("cr3", FileKind.Image)]
    [InlineData("dsf", FileKind.Audio)]
    [InlineData("PDF", FileKind.Pdf)]
    [InlineData("azw3", FileKind.Book)]
    [InlineData("iso", FileKind.Archive)]
    [InlineData("xyz", FileKind.Other)]
    [InlineData("", FileKind.Other)]
    public void ExtensionsGiveTheirKind(string extension, FileKind kind)
        => Assert.Equal(kind, FileItem.ClassifyExtension(extension));

    [Fact]
    public void AFolderIsAFolderWhateverItsName()
        => Assert.Equal(FileKind.Folder, new FileItem { Name = "season.mp4", IsDirectory = true }.Kind);
}
