using Windows.UI;

namespace FenleNo.Components;

/// <summary>One cloud's share of the storage shown by <see cref="CDHeroStorageCard"/>.</summary>
public sealed class CDStorageSlice
{
    public string ProviderKey { get; init; } = "";

    public string DisplayName { get; init; } = "";

    public string SizeLabel { get; init; } = "";

    public Color Color { get; init; }
}
