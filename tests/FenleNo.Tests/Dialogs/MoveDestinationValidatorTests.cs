/*
 * Checks MoveDestinationValidator.Validate, which returns null for an allowed destination or else
 * the reason it refuses. It catches a destination equal to the source, a destination inside the
 * source, a destination that is the source's current parent, a disallowed root and an empty source
 * list.
 */
using FenleNo.Dialogs;
using Xunit;

namespace FenleNo.Tests.Dialogs;

public class MoveDestinationValidatorTests
{
    [Theory]
    [InlineData("/a/b", "/c", null)]
    [InlineData("/a/b", "/a/bc", null)]
    [InlineData("/a/b", "/a/b", "SameAsSource")]
    [InlineData("/a/b", "/a/b/c", "InsideSource")]
    [InlineData("/a/b", "/a", "AlreadyInParent")]
    [InlineData("/x", "/", "AlreadyInParent")]
    public void A_destination_is_refused_for_the_rule_it_breaks(string source, string destination, string? expected)
    {
        Assert.Equal(expected, MoveDestinationValidator.Validate(new[] { source }, destination)?.ToString());
    }

    [Fact]
    public void The_root_is_refused_when_disabled_even_without_sources()
    {
        // The root is refused even with no sources, so the root check is made before the
        // empty-source check.
        Assert.Equal(MoveDestinationValidator.Reason.RootDisallowed, MoveDestinationValidator.Validate([], "/", disableRoot: true));
        Assert.Equal(MoveDestinationValidator.Reason.NoSources, MoveDestinationValidator.Validate([], "/c"));
    }
}
