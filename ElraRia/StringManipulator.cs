/*
 * Replaces each run of the given characters with newVal and drops leading and trailing runs.
 */
using System;
using System.Linq;

namespace ElraRia {
    public static class StringManipulator {
        public static string Replace(this string s, char[] separators, string newVal) {
            return String.Join(newVal, s.Split(separators, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
