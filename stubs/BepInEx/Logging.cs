// Stand-in for BepInEx.Logging (BepInEx): ManualLogSource, plus the Logger.Lines record that tests read.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { Error = 2, Warning = 4, Info = 16, Debug = 32 }

    public static partial class Logger
    {
        /// Every line written by any source, as "[Level: Source] text".
        public static List<string> Lines { get; } = new List<string>();

        internal static void Write(string line)
        {
            lock (Lines) Lines.Add(line);
            Console.Out.WriteLine(line);
        }
    }

    public partial class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public string SourceName { get; }
        public void Log(LogLevel level, object data) => Logger.Write($"[{level}: {SourceName}] {data}");
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
