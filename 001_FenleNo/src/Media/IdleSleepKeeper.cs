using System.Runtime.InteropServices;

namespace FenleNo.Media;

/// <summary>
/// Keeps Windows from sleeping, and from blanking the display, while something
/// plays. Every open player holds at most one <see cref="Hold"/>; the strongest
/// one held decides what is asked of the system.
/// </summary>
internal sealed class IdleSleepKeeper
{
    public enum Hold
    {
        /// <summary>Audio: the system stays awake, the display may turn off.</summary>
        SystemOnly,

        /// <summary>Video: the system and the display stay on.</summary>
        SystemAndDisplay,
    }

    private const uint EsContinuous = 0x80000000;
    private const uint EsSystemRequired = 0x00000001;
    private const uint EsDisplayRequired = 0x00000002;

    public static IdleSleepKeeper Instance { get; } = new();

    private readonly object _gate = new();
    private int _system;
    private int _display;

    private IdleSleepKeeper() { }

    public void Acquire(Hold hold)
    {
        lock (_gate)
        {
            if (hold == Hold.SystemAndDisplay) _display++;
            else _system++;
            Apply();
        }
    }

    public void Release(Hold hold)
    {
        lock (_gate)
        {
            if (hold == Hold.SystemAndDisplay) _display = Math.Max(0, _display - 1);
            else _system = Math.Max(0, _system - 1);
            Apply();
        }
    }

    private void Apply()
    {
        var flags = EsContinuous;
        if (_system + _display > 0) flags |= EsSystemRequired;
        if (_display > 0) flags |= EsDisplayRequired;
        SetThreadExecutionState(flags);
    }

    [DllImport("kernel32.dll")]
    private static extern uint SetThreadExecutionState(uint flags);
}
