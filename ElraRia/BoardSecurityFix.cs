using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace ElraRia
{
    /// <summary>
    /// Windows 10 Creators Update (build 15063) and later let a desktop program reach Bluetooth LE
    /// devices only when the program has a COM AppID registration; this checks for it and writes
    /// the .reg file that adds it.
    /// </summary>
    public static class BoardSecurityFix
    {
        public static ComputerInfo SystemVersion => ComputerInfo.Current;

        private static string ExecutableName => Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);

        public static bool IsExecutableRegistryFixRequired(string appId)
        {
            if (!OperatingSystem.IsWindows() || !Environment.OSVersion.Version.IsEqualOrAboveVersion(10, 0, 15063))
            {
                return false;
            }
            using (var key = Registry.ClassesRoot.OpenSubKey(@"AppID\" + ExecutableName))
            {
                return !(key?.GetValue("AppID") is string registered && registered.Equals(appId, StringComparison.OrdinalIgnoreCase));
            }
        }

        public static string GenerateExecutableRegistryFix(string appId)
        {
            return "Windows Registry Editor Version 5.00\r\n" +
                "\r\n" +
                $"[HKEY_LOCAL_MACHINE\\SOFTWARE\\Classes\\AppID\\{appId}]\r\n" +
                $"@=\"{ExecutableName}\"\r\n" +
                "\r\n" +
                $"[HKEY_LOCAL_MACHINE\\SOFTWARE\\Classes\\AppID\\{ExecutableName}]\r\n" +
                $"\"AppID\"=\"{appId}\"\r\n";
        }
    }
}
