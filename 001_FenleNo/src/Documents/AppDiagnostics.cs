namespace FenleNo.Documents;

/// <summary>Logs a caught exception with the few words that say where it was caught.</summary>
internal static class AppDiagnostics
{
    public static void Trace(Exception exception, params string[] context)
        => App.DebugLog(string.Join(" ", context) + ": " + exception);
}
