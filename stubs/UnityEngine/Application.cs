// Stand-in for UnityEngine.Application, RuntimePlatform, Debug and LogType (Unity engine). Quit only raises the
// host's QuitRequested flag; Debug writes to standard error.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// This only ever gives a Windows, macOS or Linux player value, never an editor or mobile
        /// platform as Unity can.
        /// </summary>
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer
            : RuntimePlatform.LinuxPlayer;

        public static void Quit() => EngineHost.QuitRequested = true;
    }

    public enum LogType
    {
        Error,
        Exception
    }

    public static class Debug
    {
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        static void Write(LogType type, object message) => Console.Error.WriteLine($"[{type}] {message}");
    }
}
