/*
 * Checks that each FolderPickerRowKind turns on exactly one of the row's four Is*Row flags, and
 * that IsFolderRow is true only for the Folder kind.
 */
using FenleNo.Dialogs;
using Xunit;

namespace FenleNo.Tests.Dialogs;

public class FolderPickerRowTests
{
    [Theory]
    [InlineData(FolderPickerRowKind.Parent)]
    [InlineData(FolderPickerRowKind.Folder)]
    [InlineData(FolderPickerRowKind.Create)]
    [InlineData(FolderPickerRowKind.File)]
    public void Exactly_one_row_flag_follows_the_kind(FolderPickerRowKind kind)
    {
        var row = new FolderPickerRow { Kind = kind };
        bool[] flags = [row.IsParentRow, row.IsFolderRow, row.IsCreateRow, row.IsFileRow];
        Assert.Single(flags, f => f);
        Assert.Equal(kind == FolderPickerRowKind.Folder, row.IsFolderRow);
    }
}
