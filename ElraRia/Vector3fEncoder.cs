/*
 * Writes a vector as "X;Y;Z" and reads it back after stripping spaces, parentheses and line
 * breaks.
 */
using System;
using SolvoMex.Base;

namespace ElraRia {
    public static class Vector3fEncoder {
        public static string Encode(Vector3f value) {
            return string.Format("{0};{1};{2}", value.X, value.Y, value.Z);
        }
        public static Vector3f Parse(string value) {
            char[] separatorKeys = {' ', ')', '(', '\r', '\t', '\n'};
            string[] components = value.Replace(separatorKeys, "").Split(';');
            // Any count other than three components returns Vector3f.Zero, but a non-numeric
            // component still makes float.Parse throw.
            if(components.Length == 3) {
                return new Vector3f {
                    X = float.Parse(components[0]),
                    Y = float.Parse(components[1]),
                    Z = float.Parse(components[2])
                };
            }
            return Vector3f.Zero;
        }
    }
}
