using FenleNo.Core.Models;
using FenleNoSrv.Protos;

namespace FenleNo.Core.Services;

/// <summary>A backup's run times between the service's TimeSchedule and the app's model.</summary>
internal static class TimeScheduleCodec
{
    public static BackupSchedule ToModel(TimeSchedule t) => new()
    {
        IsEnabled = t.IsEnabled,
        Hour = t.Hour,
        Minute = t.Minute,
        Second = t.Second,
        Days = t.DaysOfWeek?.DaysOfWeek_.ToList() ?? [],
    };
}
