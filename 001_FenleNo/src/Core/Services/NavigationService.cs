using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Core.Services;

/// <summary>The shell's content frame, so pages can find the page it shows.</summary>
public sealed class NavigationService
{
    /// <summary>Set by the shell when its content frame is in place.</summary>
    public Frame? Frame { get; set; }

    /// <summary>The page the content frame shows; null before the shell is up.</summary>
    public object? CurrentContent => Frame?.Content;
}
