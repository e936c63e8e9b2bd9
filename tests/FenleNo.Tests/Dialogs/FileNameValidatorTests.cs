using FenleNo.Dialogs;
using Xunit;

namespace FenleNo.Tests.Dialogs;

public class FileNameValidatorTests
{
    // A new folder's name is refused for a forbidden character before its edges are looked at,
    // and an empty name is invalid without any reason shown.
    [Theory]
    [InlineData("Photos 2024", null, true)]
    [InlineData("a:b", "Files_NameInvalidChars", false)]
    [InlineData(" a?", "Files_NameInvalidChars", false)]
    [InlineData(".hidden", "Files_NameInvalidEdges", false)]
    [InlineData("name ", "Files_NameInvalidEdges", false)]
    [InlineData("", null, false)]
    public void A_name_gets_the_first_rule_it_breaks(string name, string? problem, bool valid)
    {
        Assert.Equal(problem, FileNameValidator.Problem(name));
        Assert.Equal(valid, FileNameValidator.IsValid(name));
    }
}
