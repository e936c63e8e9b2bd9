/*
 * Table-driven checks of ArchiveFolderHelper. Archive files, in any letter case and including
 * numbered split parts, open as folders, while text files, directories and files under the archive
 * API do not. Only "/archives/" itself counts as the archive-folders container.
 */
using FenleNo.Core.Models;
using Xunit;

namespace FenleNo.Tests.Core;

public class ArchiveFolderHelperTests
{
    [Theory]
    [InlineData("/115/Books.ZIP", false, "Cloud115API", true)]
    [InlineData("/115/set.part.001", false, "Cloud115API", true)]
    [InlineData("/115/notes.txt", false, "Cloud115API", false)]
    [InlineData("/115/old.zip", true, "Cloud115API", false)]
    [InlineData("/archives/a/inner.zip", false, ArchiveFolderHelper.ApiName, false)]
    public void AnArchiveFileOutsideAnArchiveFolderOpensAsAFolder(string path, bool isDirectory, string api, bool expected)
    {
        var file = new FileItem
        {
            Path = path,
            Name = path[(path.LastIndexOf('/') + 1)..],
            IsDirectory = isDirectory,
            CloudApi = new CloudApiInfo { Name = api },
        };

        Assert.Equal(expected, ArchiveFolderHelper.CanOpenAsFolder(file));
    }

    [Theory]
    [InlineData("/archives/", true)]
    [InlineData("/archives/a", false)]
    public void OnlyATopLevelFolderOfTheArchiveApiIsTheArchiveFoldersContainer(string path, bool expected)
    {
        var folder = new FileItem { Path = path, IsDirectory = true, CloudApi = new CloudApiInfo { Name = ArchiveFolderHelper.ApiName } };

        Assert.Equal(expected, ArchiveFolderHelper.IsArchiveFoldersContainer(folder));
    }
}
