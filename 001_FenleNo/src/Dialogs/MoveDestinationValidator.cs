namespace FenleNo.Dialogs;

/// <summary>
/// Pure validation helpers for the Move-to destination picker.
/// </summary>
internal static class MoveDestinationValidator
{
    internal enum Reason
    {
        /// <summary>No source paths were supplied.</summary>
        NoSources,

        /// <summary>Chosen destination is one of the source folders themselves.</summary>
        SameAsSource,

        /// <summary>Chosen destination is a descendant of one of the source folders.</summary>
        InsideSource,

        /// <summary>Chosen destination is the sources' current parent folder.
        /// Moving would be a no-op.</summary>
        AlreadyInParent,

        /// <summary>Chosen destination is the cloud root ("/") and the caller asked
        /// us to reject that.</summary>
        RootDisallowed,

        /// <summary>Chosen destination is a read-only Protected Folder.</summary>
        ReadOnlyDestination,
    }

    /// <summary>
    /// Returns <c>null</c> if the destination is acceptable, otherwise the rule that
    /// blocks it. Cheap; safe to call on every selection change.
    /// </summary>
    internal static Reason? Validate(
        IReadOnlyList<string> sourcePaths,
        string destination,
        bool disableRoot = false)
    {
        // The root rule runs before the source checks, so it wins even when no sources are given.
        // An empty destination counts as root.
        if (disableRoot)
        {
            if (destination == "/" || destination.Length == 0)
                return Reason.RootDisallowed;
        }

        if (sourcePaths.Count == 0) return Reason.NoSources;

        // The first source that breaks a rule decides the result. For each source, self and
        // descendant checks come before the parent check.
        foreach (string source in sourcePaths)
        {
            if (destination == source) return Reason.SameAsSource;

            // The separator check after the prefix keeps siblings that share a prefix apart:
            // "/a/bc" is not inside "/a", but "/a/b" is. Comparison is ordinal, so it is
            // case-sensitive.
            if (destination.Length > source.Length
                && destination.StartsWith(source, StringComparison.Ordinal)
                && destination[source.Length] == '/')
            {
                return Reason.InsideSource;
            }

            // Compute the source's parent for the no-op check: everything up to
            // the last '/', with the root as parent of top-level items.
            int lastSlash = source.LastIndexOf('/');
            if (lastSlash >= 0)
            {
                // "/x" gives parent "/", and "/a/b" gives "/a". A path with no '/' gets no parent
                // check.
                string parent = lastSlash == 0 ? "/" : source[..lastSlash];
                if (destination == parent) return Reason.AlreadyInParent;
            }
        }

        return null;
    }

    /// <summary>
    /// Localized one-line warning text for a rule that blocked the move.
    /// </summary>
    internal static string LocalizedWarning(Reason reason) => reason switch
    {
        Reason.AlreadyInParent => Core.Services.Loc.T("Files_SameLocation"),
        Reason.RootDisallowed => Core.Services.Loc.T("Files_CannotMoveToRoot"),
        Reason.ReadOnlyDestination => Core.Services.Loc.T("Files_CannotMoveToReadOnly"),
        _ => Core.Services.Loc.T("Files_CannotMoveIntoSelf"),
    };
}
