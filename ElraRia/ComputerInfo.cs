/*
 * Reads the Windows version numbers from the local machine's registry into a plain value struct,
 * and compares them against a required version. Current opens the CurrentVersion key under HKLM on
 * every access. It fills Major and Minor from the dotted CurrentVersion string, Build from
 * CurrentBuild, and Release from ReleaseId. A value that is missing or cannot be parsed, or any
 * exception while reading, leaves that field at zero.
 */
using System;
using Microsoft.Win32;

namespace ElraRia {
    public struct ComputerInfo {

        /// <summary>
        /// Builds a fresh instance on each get; nothing is cached between reads.
        /// </summary>
        public static ComputerInfo Current {
            get {
                var info = new ComputerInfo();

                try {
                    using var registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");

                    if(registryKey != null) {
                        var versionString = registryKey.GetValue("CurrentVersion") as string;
                        var buildString = registryKey.GetValue("CurrentBuild") as string;
                        var releaseString = registryKey.GetValue("ReleaseId") as string;

                        if(versionString != null) {
                            // For example "6.3" splits into Major 6 and Minor 3.
                            var versionParts = versionString.Split('.');

                            int.TryParse(versionParts[0], out info.Major);
                            int.TryParse(versionParts[1], out info.Minor);
                        }

                        if(buildString != null) {
                            int.TryParse(buildString, out info.Build);
                        }

                        if(releaseString != null) {
                            int.TryParse(releaseString, out info.Release);
                        }
                    }
                }
                catch {
                    //nothing to process there - just trying to get info
                }

                return info;
            }
        }

        public int Major;
        public int Minor;
        public int Build;
        public int Release;

        /// <summary>
        /// Compares in order: major first, then minor, and build only when both tie. For example
        /// 10.0.15063 gives true for (10, 0, 15063) and false for (10, 1, 0); Release plays no
        /// part.
        /// </summary>
        public bool IsEqualOrAboveVersion(int major, int minor, int build) {
            if(Major > major) {
                return true;
            }
            if(Major < major) {
                return false;
            }

            if(Minor > minor) {
                return true;
            }
            if(Minor < minor) {
                return false;
            }

            return Build >= build;
        }

        public override string ToString() {
            return $"{Major}.{Minor}.{Build} ({Release})";
        }
    }
}
