using BepInEx.Logging;

namespace RaldaDor;

/// <summary>One set of reports, routed through BepInEx so they land in its log file.</summary>
internal static class Log
{
    private static ManualLogSource _source;

    public static void Init(ManualLogSource source) => _source = source;

    public static void Info(string message) => _source?.LogInfo(message);
    public static void Warning(string message) => _source?.LogWarning(message);
}
