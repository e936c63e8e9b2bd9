using FenleNo.Dialogs;
using Xunit;

namespace FenleNo.Tests.Dialogs;

public class MountPointPathTests
{
    // The mount dialog joins a parent folder and a name into the mount path; a bare drive
    // letter is the mount point itself, and an empty part leaves the parent as it is.
    [Theory]
    [InlineData("C:\\Mounts\\", "Work", "C:\\Mounts/Work")]
    [InlineData("D:", "Docs", "D:")]
    [InlineData("", "Docs", "")]
    public void The_mount_path_joins_parent_and_name(string parent, string name, string expected)
    {
        Assert.Equal(expected, AddEditMountDialog.CalculateMountPoint(parent, name));
    }

    // Editing splits the stored path back into the two fields so joining them gives it again.
    [Theory]
    [InlineData("C:/Foo", "", "C:/", "Foo")]
    [InlineData("E:\\", "", "E:", "FenleNo")]
    [InlineData("/mnt/cloud/", "", "/mnt", "cloud")]
    public void A_stored_mount_path_splits_into_parent_and_name(string path, string stored, string parent, string name)
    {
        Assert.Equal((parent, name), AddEditMountDialog.SplitMountPoint(path, stored));
    }
}
