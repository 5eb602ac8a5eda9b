/*
 * Converts arrays to and from semicolon-separated text, so Encode of {1, -2} gives "1;-2".
 */
using System;
using System.Linq;

namespace ElraRia {
    public static class ArrayEncoder {
        public static string Encode<T>(this T[] data) {
            string result = "";
            int i = 0;
            foreach(T val in data) {
                if(i != 0) {
                    result += ";";
                }
                result += val.ToString();
                i++;
            }

            return result;
        }

        public static short[] ParseShort(string value) {
            // An empty or non-numeric piece makes Int16.Parse throw, so empty input fails.
            return value.Split(';').Select(x => Int16.Parse(x)).ToArray();
        }
    }
}
