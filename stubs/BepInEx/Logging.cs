// Stand-in for BepInEx's logging (ManualLogSource), written for this project; not the real loader.
using System;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    /// <summary>A named log: prints "[Level:Name] text" to Console.Out and raises Logged.</summary>
    public class ManualLogSource
    {
        /// <summary>Every line logged by any source: (level, source name, text). For tests.</summary>
        public static event Action<LogLevel, string, string> Logged;

        /// <summary>False stops the console printing (Logged is still raised).</summary>
        public static bool WriteToConsole { get; set; } = true;

        public ManualLogSource(string sourceName) { SourceName = sourceName ?? ""; }

        public string SourceName { get; }

        public void Log(LogLevel level, object data)
        {
            string text = data?.ToString() ?? "null";
            if (WriteToConsole) Console.Out.WriteLine($"[{level}:{SourceName}] {text}");
            Logged?.Invoke(level, SourceName, text);
        }

        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
