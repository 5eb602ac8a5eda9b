/*
 * Translates keys between WPF's Key enum and the board's KeyboardHidKey enum, with one switch
 * statement per direction. Letters, top-row digits, F1 to F12, and editing, navigation, arrow and
 * modifier keys map one to one. US-layout punctuation keys map by their Oem names. Any key not
 * listed becomes None rather than throwing. The mapping is not a perfect round trip: Oem102 and
 * Oem5 both become Backslash, while Backslash always converts back to Oem102.
 */
using System;
using System.Windows.Input;

namespace SolvoMex.Net.Board
{
    /// <summary>
    /// Extension methods for <see cref="KeyboardHidKey"/>.
    /// </summary>
    public static class KeyboardHidKeyExtensions
    {
        /// <summary>
        /// Convert a WPF key to a HID key.
        /// </summary>
        /// <param name="key">WPF key.</param>
        /// <returns>HID key, or <see cref="KeyboardHidKey.None"/> if there is no mapping.</returns>
        public static KeyboardHidKey GetHidKey(this Key key)
        {
            // Keys absent from this switch, such as the numeric keypad keys, F13 and up, or Num
            // Lock, fall through to KeyboardHidKey.None, so None means the key is not supported.
            switch (key)
            {
                // a-z
                case Key.A: return KeyboardHidKey.A;
                // WPF's Key carries no letter case, so each letter entry stands for both cases;
                // Shift is its own key further down.
                case Key.B: return KeyboardHidKey.B;
                case Key.C: return KeyboardHidKey.C;
                case Key.D: return KeyboardHidKey.D;
                case Key.E: return KeyboardHidKey.E;
                case Key.F: return KeyboardHidKey.F;
                case Key.G: return KeyboardHidKey.G;
                case Key.H: return KeyboardHidKey.H;
                case Key.I: return KeyboardHidKey.I;
                case Key.J: return KeyboardHidKey.J;
                case Key.K: return KeyboardHidKey.K;
                case Key.L: return KeyboardHidKey.L;
                case Key.M: return KeyboardHidKey.M;
                case Key.N: return KeyboardHidKey.N;
                case Key.O: return KeyboardHidKey.O;
                case Key.P: return KeyboardHidKey.P;
                case Key.Q: return KeyboardHidKey.Q;
                case Key.R: return KeyboardHidKey.R;
                case Key.S: return KeyboardHidKey.S;
                case Key.T: return KeyboardHidKey.T;
                case Key.U: return KeyboardHidKey.U;
                case Key.V: return KeyboardHidKey.V;
                case Key.W: return KeyboardHidKey.W;
                case Key.X: return KeyboardHidKey.X;
                case Key.Y: return KeyboardHidKey.Y;
                case Key.Z: return KeyboardHidKey.Z;

                // Numbers
                case Key.D1: return KeyboardHidKey.D1;
                // Only the top-row digit keys are mapped; NumPad0 to NumPad9 return None.
                case Key.D2: return KeyboardHidKey.D2;
                case Key.D3: return KeyboardHidKey.D3;
                case Key.D4: return KeyboardHidKey.D4;
                case Key.D5: return KeyboardHidKey.D5;
                case Key.D6: return KeyboardHidKey.D6;
                case Key.D7: return KeyboardHidKey.D7;
                case Key.D8: return KeyboardHidKey.D8;
                case Key.D9: return KeyboardHidKey.D9;
                // D0 is listed after D9; the order of case labels does not change the result.
                case Key.D0: return KeyboardHidKey.D0;

                // Common actions
                case Key.Return: return KeyboardHidKey.Enter;
                // In WPF, Key.Enter has the same value as Key.Return, so both names reach this
                // case.
                case Key.Escape: return KeyboardHidKey.Escape;
                // Back is WPF's name for Backspace.
                case Key.Back: return KeyboardHidKey.Back;
                case Key.Tab: return KeyboardHidKey.Tab;
                case Key.Space: return KeyboardHidKey.Space;

                // main panel special keys on US English keyboard
                case Key.OemMinus: return KeyboardHidKey.Minus;
                // Oem keys are matched by physical key, not by character: OemPlus is the '=' key,
                // so '=' and '+' both give Plus.
                case Key.OemPlus: return KeyboardHidKey.Plus;
                // Oem4 and Oem6 are the '[' and ']' keys on a US layout.
                case Key.Oem4: return KeyboardHidKey.LeftBrace;
                case Key.Oem6: return KeyboardHidKey.RightBrace;
                // Oem102 and, further down, Oem5 both map to Backslash.
                case Key.Oem102: return KeyboardHidKey.Backslash;

                // more special keys
                case Key.Oem3: return KeyboardHidKey.Tilde;
                // Oem3 above is the '`' key, Oem1 is the ';' key and Oem7 is the apostrophe key on
                // a US layout.
                case Key.Oem1: return KeyboardHidKey.Semicolon;
                case Key.Oem7: return KeyboardHidKey.Quotes;

                case Key.OemComma: return KeyboardHidKey.Comma;
                case Key.OemPeriod: return KeyboardHidKey.Dot;
                // Oem2 is the '/' key, which carries '?' when shifted.
                case Key.Oem2: return KeyboardHidKey.Question;

                // Capital shares its value with Key.CapsLock in WPF.
                case Key.Capital: return KeyboardHidKey.CapsLock;

                // F keys
                case Key.F1: return KeyboardHidKey.F1;
                case Key.F2: return KeyboardHidKey.F2;
                case Key.F3: return KeyboardHidKey.F3;
                case Key.F4: return KeyboardHidKey.F4;
                case Key.F5: return KeyboardHidKey.F5;
                case Key.F6: return KeyboardHidKey.F6;
                case Key.F7: return KeyboardHidKey.F7;
                case Key.F8: return KeyboardHidKey.F8;
                case Key.F9: return KeyboardHidKey.F9;
                case Key.F10: return KeyboardHidKey.F10;
                case Key.F11: return KeyboardHidKey.F11;
                case Key.F12: return KeyboardHidKey.F12;

                // Snapshot and Scroll are WPF's names for Print Screen and Scroll Lock.
                case Key.Snapshot: return KeyboardHidKey.PrintScreen;
                case Key.Scroll: return KeyboardHidKey.ScrollLock;
                case Key.Pause: return KeyboardHidKey.Pause;

                case Key.Insert: return KeyboardHidKey.Insert;
                case Key.Home: return KeyboardHidKey.Home;
                // Prior and Next share their values with Key.PageUp and Key.PageDown.
                case Key.Prior: return KeyboardHidKey.PageUp;
                case Key.Delete: return KeyboardHidKey.Delete;
                case Key.End: return KeyboardHidKey.End;
                case Key.Next: return KeyboardHidKey.PageDown;

                // Arrow keys map under the same names in both directions.
                case Key.Left: return KeyboardHidKey.Left;
                case Key.Right: return KeyboardHidKey.Right;
                case Key.Down: return KeyboardHidKey.Down;
                case Key.Up: return KeyboardHidKey.Up;

                // modifier keys
                case Key.LeftCtrl: return KeyboardHidKey.LeftCtrl;
                case Key.LeftShift: return KeyboardHidKey.LeftShift;
                case Key.LeftAlt: return KeyboardHidKey.LeftAlt;
                // The Windows keys are exposed as the HID Meta modifiers.
                case Key.LWin: return KeyboardHidKey.LeftMeta;

                case Key.RightCtrl: return KeyboardHidKey.RightCtrl;
                case Key.RightShift: return KeyboardHidKey.RightShift;
                case Key.RightAlt: return KeyboardHidKey.RightAlt;
                case Key.RWin: return KeyboardHidKey.RightMeta;

                //repeated mappings for OS variations
                case Key.Oem5: return KeyboardHidKey.Backslash;

                //Redirect to none to be safe, rather than generate an exception.
                default: return KeyboardHidKey.None;
            }
        }

        /// <summary>
        /// Convert a HID key to a WPF key.
        /// </summary>
        /// <param name="key">HID key.</param>
        /// <returns>WPF key, or <see cref="Key.None"/> if there is no mapping.</returns>
        public static Key GetKey(this KeyboardHidKey key)
        {
            // Inverse of GetHidKey; every HID value not listed, including None itself, returns
            // Key.None.
            switch (key)
            {
                // a-z
                case KeyboardHidKey.A: return Key.A;
                // Each case mirrors the matching case in GetHidKey, so a change in one direction
                // needs the same change in the other to keep round trips working.
                case KeyboardHidKey.B: return Key.B;
                case KeyboardHidKey.C: return Key.C;
                case KeyboardHidKey.D: return Key.D;
                case KeyboardHidKey.E: return Key.E;
                case KeyboardHidKey.F: return Key.F;
                case KeyboardHidKey.G: return Key.G;
                case KeyboardHidKey.H: return Key.H;
                case KeyboardHidKey.I: return Key.I;
                case KeyboardHidKey.J: return Key.J;
                case KeyboardHidKey.K: return Key.K;
                case KeyboardHidKey.L: return Key.L;
                case KeyboardHidKey.M: return Key.M;
                case KeyboardHidKey.N: return Key.N;
                case KeyboardHidKey.O: return Key.O;
                case KeyboardHidKey.P: return Key.P;
                case KeyboardHidKey.Q: return Key.Q;
                case KeyboardHidKey.R: return Key.R;
                case KeyboardHidKey.S: return Key.S;
                case KeyboardHidKey.T: return Key.T;
                case KeyboardHidKey.U: return Key.U;
                case KeyboardHidKey.V: return Key.V;
                case KeyboardHidKey.W: return Key.W;
                case KeyboardHidKey.X: return Key.X;
                case KeyboardHidKey.Y: return Key.Y;
                case KeyboardHidKey.Z: return Key.Z;

                // Numbers
                case KeyboardHidKey.D1: return Key.D1;
                case KeyboardHidKey.D2: return Key.D2;
                case KeyboardHidKey.D3: return Key.D3;
                case KeyboardHidKey.D4: return Key.D4;
                case KeyboardHidKey.D5: return Key.D5;
                case KeyboardHidKey.D6: return Key.D6;
                case KeyboardHidKey.D7: return Key.D7;
                case KeyboardHidKey.D8: return Key.D8;
                case KeyboardHidKey.D9: return Key.D9;
                case KeyboardHidKey.D0: return Key.D0;

                // Common actions
                case KeyboardHidKey.Enter: return Key.Return;
                // Returns Key.Return, which equals Key.Enter, so Enter round-trips.
                case KeyboardHidKey.Escape: return Key.Escape;
                case KeyboardHidKey.Back: return Key.Back;
                case KeyboardHidKey.Tab: return Key.Tab;
                case KeyboardHidKey.Space: return Key.Space;

                // main panel special keys on US English keyboard
                case KeyboardHidKey.Minus: return Key.OemMinus;
                // Plus returns OemPlus, the '=' key, with no Shift state attached.
                case KeyboardHidKey.Plus: return Key.OemPlus;
                case KeyboardHidKey.LeftBrace: return Key.Oem4;
                case KeyboardHidKey.RightBrace: return Key.Oem6;
                // Backslash always returns Oem102, so a key that came in as Oem5 comes back as
                // Oem102.
                case KeyboardHidKey.Backslash: return Key.Oem102;

                // more special keys
                case KeyboardHidKey.Tilde: return Key.Oem3;
                case KeyboardHidKey.Semicolon: return Key.Oem1;
                case KeyboardHidKey.Quotes: return Key.Oem7;

                case KeyboardHidKey.Comma: return Key.OemComma;
                case KeyboardHidKey.Dot: return Key.OemPeriod;
                case KeyboardHidKey.Question: return Key.Oem2;

                // CapsLock returns Capital, the same value as Key.CapsLock.
                case KeyboardHidKey.CapsLock: return Key.Capital;

                // F keys
                case KeyboardHidKey.F1: return Key.F1;
                case KeyboardHidKey.F2: return Key.F2;
                case KeyboardHidKey.F3: return Key.F3;
                case KeyboardHidKey.F4: return Key.F4;
                case KeyboardHidKey.F5: return Key.F5;
                case KeyboardHidKey.F6: return Key.F6;
                case KeyboardHidKey.F7: return Key.F7;
                case KeyboardHidKey.F8: return Key.F8;
                case KeyboardHidKey.F9: return Key.F9;
                case KeyboardHidKey.F10: return Key.F10;
                case KeyboardHidKey.F11: return Key.F11;
                case KeyboardHidKey.F12: return Key.F12;

                // PrintScreen and ScrollLock return Snapshot and Scroll, WPF's names for those
                // keys.
                case KeyboardHidKey.PrintScreen: return Key.Snapshot;
                case KeyboardHidKey.ScrollLock: return Key.Scroll;
                case KeyboardHidKey.Pause: return Key.Pause;

                case KeyboardHidKey.Insert: return Key.Insert;
                case KeyboardHidKey.Home: return Key.Home;
                // PageUp and PageDown return Prior and Next, which equal Key.PageUp and
                // Key.PageDown.
                case KeyboardHidKey.PageUp: return Key.Prior;
                case KeyboardHidKey.Delete: return Key.Delete;
                case KeyboardHidKey.End: return Key.End;
                case KeyboardHidKey.PageDown: return Key.Next;

                case KeyboardHidKey.Left: return Key.Left;
                case KeyboardHidKey.Right: return Key.Right;
                case KeyboardHidKey.Down: return Key.Down;
                case KeyboardHidKey.Up: return Key.Up;

                // modifier keys
                case KeyboardHidKey.LeftCtrl: return Key.LeftCtrl;
                case KeyboardHidKey.LeftShift: return Key.LeftShift;
                case KeyboardHidKey.LeftAlt: return Key.LeftAlt;
                // The HID Meta modifiers return the left and right Windows keys.
                case KeyboardHidKey.LeftMeta: return Key.LWin;

                case KeyboardHidKey.RightCtrl: return Key.RightCtrl;
                case KeyboardHidKey.RightShift: return Key.RightShift;
                case KeyboardHidKey.RightAlt: return Key.RightAlt;
                case KeyboardHidKey.RightMeta: return Key.RWin;

                //Redirect to none to be safe, rather than generate an exception.
                default: return Key.None;
            }
        }
    }
}
