/*
 * Lets the user edit backup queue watermarks, the number of concurrent backup walkers and the
 * two-way sync pause on a SystemSettings object. The constructor fills the controls from the
 * settings, using defaults where a field is absent or zero. Result writes the controls back into
 * that same instance and returns it. A high watermark of 0 stands for "no queue limit".
 * ServerSupportsTwoWay must be set before Result is read, because the two-way row's visibility
 * decides whether TwoWaySyncPaused is written.
 */
using FenleNo.Core.Services;
using FenleNoSrv.Protos;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace FenleNo.Dialogs;

public sealed partial class BackupResourceLimitsDialog : ContentDialog {
    private const double DefaultHighWater = 10000;
    private const double DefaultLowWater = 5000;

    private readonly SystemSettings _settings;

    public BackupResourceLimitsDialog(XamlRoot xamlRoot, SystemSettings settings) {
        InitializeComponent();
        XamlRoot = xamlRoot;
        RequestedTheme = ThemeService.Effective;
        Title = Loc.T("BackupLimits_Title");
        _settings = settings;

        // An absent field counts as 0, so a missing high watermark leaves the limit switch off.
        var high = settings.HasBackupQueueHighWater ? settings.BackupQueueHighWater : 0UL;
        var low = settings.HasBackupQueueLowWater ? settings.BackupQueueLowWater : 0UL;
        LimitQueueSwitch.IsOn = high != 0;
        // The boxes still get defaults while the limit is off, so switching it on shows usable
        // values.
        HighWaterBox.Value = high > 0 ? high : DefaultHighWater;
        LowWaterBox.Value = low > 0 ? low : DefaultLowWater;
        WalkersBox.Value = settings.HasMaxConcurrentBackupWalkers
            ? Math.Max(1U, settings.MaxConcurrentBackupWalkers) : 1;
        TwoWayPausedSwitch.IsOn = settings.HasTwoWaySyncPaused && settings.TwoWaySyncPaused;

        // Makes the watermark panel's visibility match the switch state loaded above.
        ApplyToggle();
    }

    /// <summary>Shows the two-way pause switch when the server supports
    /// it — hidden otherwise.</summary>
    public bool ServerSupportsTwoWay {
        set => TwoWayPausedRow.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    private void LimitQueue_Toggled(object sender, RoutedEventArgs e) => ApplyToggle();

    private void ApplyToggle()
        => WaterMarks.Visibility = LimitQueueSwitch.IsOn ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Applies the dialog to the settings; read on confirm.</summary>
    public SystemSettings Result {
        get {
            if (LimitQueueSwitch.IsOn) {
                var high = (ulong)Math.Max(1, HighWaterBox.Value);
                var low = (ulong)Math.Max(1, LowWaterBox.Value);
                // A low mark at or above the high mark is replaced by half the high mark. For
                // example, high 100 and low 150 give low 50. High 1 gives 1/2 = 0, which is raised
                // back to 1, so low can equal high only in that case.
                if (low >= high) low = Math.Max(1UL, high / 2);
                _settings.BackupQueueHighWater = high;
                _settings.BackupQueueLowWater = low;
            } else {
                _settings.BackupQueueHighWater = 0;
                _settings.BackupQueueLowWater = 0;
            }
            _settings.MaxConcurrentBackupWalkers = (uint)Math.Max(1, WalkersBox.Value);
            // When the row is hidden, TwoWaySyncPaused keeps whatever value it came in with.
            if (TwoWayPausedRow.Visibility == Visibility.Visible)
                _settings.TwoWaySyncPaused = TwoWayPausedSwitch.IsOn;
            return _settings;
        }
    }
}
