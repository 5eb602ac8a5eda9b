/*
 * Builds an absolute file Uri for a named video in a Videos folder next to the running executable.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ElraRia {

    internal sealed class Video {
        private static string FileName(string videoName) {
            var module = Process.GetCurrentProcess().MainModule;
            var path = Path.GetDirectoryName(module.FileName);
            // Joins the parts with backslashes, giving a Windows-style path.
            return path + "\\Videos\\" + videoName;
        }

        public static Uri FileUri(string videoName) {
            return new Uri(FileName(videoName));
        }
    }
}
