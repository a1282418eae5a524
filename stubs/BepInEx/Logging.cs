// Stand-in for BepInEx.Logging (BepInEx): ManualLogSource, plus the Logger.Lines / LogWritten record that tests read.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public static partial class Logger
    {
        /// Every line written by any source, as "[Level: Source] text".
        public static List<string> Lines { get; } = new List<string>();
        public static event Action<string> LogWritten;

        internal static void Write(string line)
        {
            lock (Lines) Lines.Add(line);
            Console.Out.WriteLine(line);
            LogWritten?.Invoke(line);
        }
    }

    public partial class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public string SourceName { get; }
        public void Log(LogLevel level, object data) => Logger.Write($"[{level}: {SourceName}] {data}");
        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
