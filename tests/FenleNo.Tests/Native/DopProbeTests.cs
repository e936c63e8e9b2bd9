/*
 * Runs the DoP probe on a short DSF built by DsdTests.BuildDsf, with 32, and checks the report for
 * a 176400 Hz sample rate and pcm_s32le carried as s32.
 */
using FenleNo.Core.Media.Diagnostics;
using FenleNo.Tests.Audio;
using Xunit;

namespace FenleNo.Tests.Native;

/// <summary>--dop-probe through libmpv (Debian's libmpv2) and its null output, as Program.Main calls it.</summary>
public class DopProbeTests
{
    [Fact]
    public void ShortDsfPlaysAsThirtyTwoBitDopWords()
    {
        // The finally block deletes the temp file whether or not the checks pass.
        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(path, DsdTests.BuildDsf(2).ToArray());

            var report = DsdSelfTest.ProbeDop(path, 32);

            Assert.Contains("audio-params/samplerate    176400", report);
            Assert.Contains("OK — pcm_s32le carried as s32", report);
        }
        finally { File.Delete(path); }
    }
}
