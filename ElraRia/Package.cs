using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using SolvoMex.Net.Board;
using SolvoMex.Net.Dongle;

namespace ElraRia
{
    public interface IBoardProvider
    {
        IBoardCentral GetBoardAdapter();
    }

    public interface IWiredProvider
    {
        IDongleManager GetFirmwareAdapter();
        IDongleManager GetBootloaderAdapter();
    }

    public interface ILogger
    {
        void Debug(string message);
        void Error(string message);
        void Warning(string message);
        void Info(string message);
        void Trace(string message);
    }

    public interface ILoggerProvider
    {
        ILogger GetLogger(string name);
    }

    public interface IFileManager
    {
        Uri GetVideoUri(string path);
        Uri GetLocalUri(string path);
    }

    /// <summary>
    /// The providers the application registers at start.
    /// </summary>
    public static class Package
    {
        public static IBoardProvider BoardProvider { get; set; }
        public static IWiredProvider WiredProvider { get; set; }
        public static ILoggerProvider LoggerProvider { get; set; }
        public static IFileManager FileManager { get; set; }
    }

    /// <summary>
    /// Files beside the running executable.
    /// </summary>
    public static class FileManager
    {
        private static string Directory => Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

        public static Uri GetAssetUri(string name)
        {
            return new Uri(Path.Combine(Directory, "Assets", name));
        }

        public static Uri GetVideoUri(string path)
        {
            return Video.FileUri(path);
        }

        public static Uri GetLocalUri(string path)
        {
            return new Uri(Path.Combine(Directory, path));
        }
    }

    public class AssemblyMetadata
    {
        public Version Version { get; private set; }

        /// <summary>
        /// The attributes of the running program.
        /// </summary>
        public static AssemblyMetadata GetExecutingAttributes()
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return new AssemblyMetadata { Version = assembly.GetName().Version };
        }
    }
}
