/*
 * Contract for a Blu-ray menu engine. Next pulls items, the input methods forward keys, mouse,
 * menu, seek and rate changes, and Overlay delivers drawing updates.
 */
namespace FenleNo.Core.Media.Bluray;

internal interface IBlurayMenuEngine : IDisposable
{
    BlurayItem Next();

    bool Starting { get; }

    /// <summary>Fires once per Init…Flush group.</summary>
    event Action<BlurayOverlayMessage> Overlay;

    void SendKey(uint key); // BD_VK_*
    void MoveMouse(int x, int y);
    void ClickMouse(int x, int y);
    void SkipStill();

    void CallTopMenu();
    void SeekTime(ulong tick);
    void SetRate(bool playing);

    string Description { get; }
}
