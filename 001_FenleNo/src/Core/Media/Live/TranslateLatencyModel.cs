/*
 * Keeps a running linear estimate of how long a batch translation takes. Record feeds it measured
 * durations, and Estimate reads it back, adding a spread margin to the fixed-plus-per-unit
 * prediction. Every update is exponential smoothing, weighted 0.6 when a request ran slower than
 * predicted and 0.3 when it ran faster.
 */
namespace FenleNo.Core.Media.Live;

/// <summary>
/// 批翻译耗时的线性预测：fixed + unit * units + 散布余量。只从真实请求学习（LLM 解码时间与文本长度近似线性）。
/// units = 字数 + 行数 * 8。短请求一律喂进 fixed，长请求才拟合 unit。
/// </summary>
internal sealed class TranslateLatencyModel
{
    // 批内每条线多带 8 个字符的脚手架
    private const int CharactersPerLine = 8;
    // 短于它的请求视作"固定开销主导"，只用来更新 fixed —— 否则一次抖动会把斜率也带歪
    private const int ShortRequest = 120;
    private const double SmoothingUp = 0.6;
    private const double SmoothingDown = 0.3;

    private double _fixedSeconds = 2.0;
    private double _secondsPerUnit = 0.012;
    // 非对称：偏差变大时跟得快，变小时衰减得慢
    private double _spreadSeconds;

    private static int Units(int characters, int lines) =>
        Math.Max(0, characters) + Math.Max(0, lines) * CharactersPerLine;

    public double Estimate(int characters, int lines) =>
        LineSeconds(characters, lines) + _spreadSeconds;

    private double LineSeconds(int characters, int lines) =>
        _fixedSeconds + Units(characters, lines) * _secondsPerUnit;

    public void Record(int characters, int lines, double seconds)
    {
        int units = Units(characters, lines);
        // Empty requests, zero or negative durations and NaN are ignored, so they never move the
        // model.
        if (units <= 0 || seconds <= 0 || double.IsNaN(seconds)) return;

        double predicted = LineSeconds(characters, lines);
        double residual = Math.Abs(seconds - predicted);
        // Starting from zero spread, a 2.64 s residual lifts the spread to 2.64 × 0.6 ≈ 1.58 s. A
        // later residual of 0 decays it to 1.58 × 0.7 ≈ 1.11 s.
        _spreadSeconds = residual > _spreadSeconds
            ? _spreadSeconds * 0.4 + residual * SmoothingUp
            : _spreadSeconds * 0.7 + residual * SmoothingDown;

        double smoothing = seconds > predicted ? SmoothingUp : SmoothingDown;
        if (units < ShortRequest)
        {
            _fixedSeconds = Math.Max(0.5, _fixedSeconds * (1 - smoothing) + seconds * smoothing);
        }
        else
        {
            // Worked example with the starting values: 200 characters and 10 lines give 280 units,
            // predicted at 2.0 + 280 × 0.012 = 5.36 s. A measured 8 s is slower, so the slope (8 −
            // 2) / 280 ≈ 0.0214 is blended in at weight 0.6, giving about 0.0177 s per unit. The
            // result never goes below 0.002.
            double slope = Math.Max(0, seconds - _fixedSeconds) / units;
            _secondsPerUnit = Math.Max(0.002, _secondsPerUnit * (1 - smoothing) + slope * smoothing);
        }
    }
}
