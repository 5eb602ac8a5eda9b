/*
 * Converts key sets of 16-bit values to and from ';'-separated text.
 */
using System;
using System.Linq;
using SolvoMex.Base;

namespace ElraRia {
    public static class KeySetEncoder {
        public static string Encode(short[] value) {
            string result = "";
            for(int i = 0; i < value.Length; ++i) {
                if(i != 0) {
                    result += ";";
                }
                result += value[i].ToString();
            }

            return result;
        }

        public static short[] Parse(string value) {
            var result = new short[KeyTrigger.KeysCount];
            char[] separatorKeys = {' ', ')', '(', '\r', '\t', '\n'};
            // StringManipulator.Replace strips these characters, so "(1; 2)" becomes "1;2".
            string[] components = value.Replace(separatorKeys, "").Split(';');
            // Extra components are ignored and missing ones stay 0, giving KeysCount entries;
            // empty ones throw.
            for(int i = 0; i < Math.Min(result.Length, components.Length); ++i) {
                result[i] = Int16.Parse(components[i]);
            }

            return result;
        }
    }
}
