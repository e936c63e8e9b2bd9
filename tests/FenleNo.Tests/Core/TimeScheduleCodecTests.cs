/*
 * Checks that TimeScheduleCodec.ToModel copies hour, minute, second, the enabled flag and the days
 * from the protobuf schedule, and that a schedule without days gives an empty list.
 */
using FenleNo.Core.Services;
using FenleNoSrv.Protos;
using Xunit;

namespace FenleNo.Tests.Core;

public class TimeScheduleCodecTests
{
    [Fact]
    public void AScheduleKeepsItsTimeAndDays()
    {
        var days = new DaysOfWeek();
        days.DaysOfWeek_.Add([0, 6]);

        var model = TimeScheduleCodec.ToModel(new TimeSchedule { Hour = 23, Minute = 5, Second = 9, IsEnabled = false, DaysOfWeek = days });

        Assert.Equal((23u, 5u, 9u, false), (model.Hour, model.Minute, model.Second, model.IsEnabled));
        Assert.Equal([0, 6], model.Days);
        // DaysOfWeek is left unset here, and Days must come back empty, not null.
        Assert.Empty(TimeScheduleCodec.ToModel(new TimeSchedule { Hour = 1 }).Days);
    }
}
