/*
 * Translates keys between WPF's Key enumeration and the board library's KeyboardHidKey
 * enumeration, with one switch for each direction. GetHidKey turns a WPF key into its HID
 * counterpart and GetKey goes the other way, so a key pressed in the UI can be held as a HID key
 * and later shown again as a WPF key. Both methods are pure lookups with no shared state. Any
 * value without a case maps to the other enumeration's None member. The two tables mirror each
 * other, except that two WPF keys share one HID key.
 */
using System.Windows.Input;

using SolvoMex.Net.Board;

namespace ElraRia.Pages
{
  /// <summary>
  /// These are extension methods, so callers can write key.GetHidKey() or hidKey.GetKey() directly
  /// on either enumeration value.
  /// </summary>
  public static class KeyboardHidKeyExtensions
  {
    /// <summary>
    /// Maps a WPF Key to the KeyboardHidKey for the same physical key. Only letters, top-row
    /// digits, F1 to F12, the main editing, navigation and punctuation keys and the eight modifiers
    /// are handled, so NumPad5 or F13, for example, return None.
    /// </summary>
    public static KeyboardHidKey GetHidKey(this Key key)
    {
      switch (key)
      {
        case Key.A:
          return KeyboardHidKey.A;

        case Key.B:
          return KeyboardHidKey.B;

        case Key.C:
          return KeyboardHidKey.C;

        case Key.D:
          return KeyboardHidKey.D;

        case Key.E:
          return KeyboardHidKey.E;

        case Key.F:
          return KeyboardHidKey.F;

        case Key.G:
          return KeyboardHidKey.G;

        case Key.H:
          return KeyboardHidKey.H;

        case Key.I:
          return KeyboardHidKey.I;

        case Key.J:
          return KeyboardHidKey.J;

        case Key.K:
          return KeyboardHidKey.K;

        case Key.L:
          return KeyboardHidKey.L;

        case Key.M:
          return KeyboardHidKey.M;

        case Key.N:
          return KeyboardHidKey.N;

        case Key.O:
          return KeyboardHidKey.O;

        case Key.P:
          return KeyboardHidKey.P;

        case Key.Q:
          return KeyboardHidKey.Q;

        case Key.R:
          return KeyboardHidKey.R;

        case Key.S:
          return KeyboardHidKey.S;

        case Key.T:
          return KeyboardHidKey.T;

        case Key.U:
          return KeyboardHidKey.U;

        case Key.V:
          return KeyboardHidKey.V;

        case Key.W:
          return KeyboardHidKey.W;

        case Key.X:
          return KeyboardHidKey.X;

        case Key.Y:
          return KeyboardHidKey.Y;

        case Key.Z:
          return KeyboardHidKey.Z;

        // D0 to D9 are the digit keys above the letters; the numeric keypad keys are separate Key
        // members and have no case here.
        case Key.D1:
          return KeyboardHidKey.D1;

        case Key.D2:
          return KeyboardHidKey.D2;

        case Key.D3:
          return KeyboardHidKey.D3;

        case Key.D4:
          return KeyboardHidKey.D4;

        case Key.D5:
          return KeyboardHidKey.D5;

        case Key.D6:
          return KeyboardHidKey.D6;

        case Key.D7:
          return KeyboardHidKey.D7;

        case Key.D8:
          return KeyboardHidKey.D8;

        case Key.D9:
          return KeyboardHidKey.D9;

        case Key.D0:
          return KeyboardHidKey.D0;

        // Key.Return has the same value as Key.Enter in WPF, so this case covers the Enter key
        // too.
        case Key.Return:
          return KeyboardHidKey.Return;

        case Key.Escape:
          return KeyboardHidKey.Escape;

        // Back is WPF's name for Backspace.
        case Key.Back:
          return KeyboardHidKey.Backspace;

        case Key.Tab:
          return KeyboardHidKey.Tab;

        case Key.Space:
          return KeyboardHidKey.Space;

        case Key.OemMinus:
          return KeyboardHidKey.Minus;

        // OemPlus is the key labelled = and + on a US layout, which HID names after its unshifted
        // character, hence Equal.
        case Key.OemPlus:
          return KeyboardHidKey.Equal;

        // Oem4 and Oem6 are the same values as WPF's OemOpenBrackets and OemCloseBrackets, the
        // square bracket keys.
        case Key.Oem4:
          return KeyboardHidKey.LeftSquareBracket;

        case Key.Oem6:
          return KeyboardHidKey.RightSquareBracket;

        // Oem102 is the extra key next to left Shift on ISO keyboards; Oem5 further down also maps
        // to NonUs, so both land on one HID key.
        case Key.Oem102:
          return KeyboardHidKey.NonUs;

        // Oem3 is WPF's OemTilde, the grave/tilde key left of 1 on US layouts.
        case Key.Oem3:
          return KeyboardHidKey.Tilde;

        // Oem1, Oem7 and Oem2 share values with WPF's OemSemicolon, OemQuotes and OemQuestion.
        case Key.Oem1:
          return KeyboardHidKey.Semicolon;

        case Key.Oem7:
          return KeyboardHidKey.Quote;

        case Key.OemComma:
          return KeyboardHidKey.Comma;

        case Key.OemPeriod:
          return KeyboardHidKey.Period;

        case Key.Oem2:
          return KeyboardHidKey.ForwardSlash;

        // Capital is WPF's name for CapsLock.
        case Key.Capital:
          return KeyboardHidKey.CapsLock;

        case Key.F1:
          return KeyboardHidKey.F1;

        case Key.F2:
          return KeyboardHidKey.F2;

        case Key.F3:
          return KeyboardHidKey.F3;

        case Key.F4:
          return KeyboardHidKey.F4;

        case Key.F5:
          return KeyboardHidKey.F5;

        case Key.F6:
          return KeyboardHidKey.F6;

        case Key.F7:
          return KeyboardHidKey.F7;

        case Key.F8:
          return KeyboardHidKey.F8;

        case Key.F9:
          return KeyboardHidKey.F9;

        case Key.F10:
          return KeyboardHidKey.F10;

        case Key.F11:
          return KeyboardHidKey.F11;

        case Key.F12:
          return KeyboardHidKey.F12;

        // Snapshot is WPF's name for PrintScreen, and Scroll is its name for ScrollLock.
        case Key.Snapshot:
          return KeyboardHidKey.PrintScreen;

        case Key.Scroll:
          return KeyboardHidKey.ScrollLock;

        case Key.Pause:
          return KeyboardHidKey.Pause;

        case Key.Insert:
          return KeyboardHidKey.Insert;

        case Key.Home:
          return KeyboardHidKey.Home;

        // Prior and PageUp are the same WPF value.
        case Key.Prior:
          return KeyboardHidKey.PageUp;

        case Key.Delete:
          return KeyboardHidKey.Delete;

        case Key.End:
          return KeyboardHidKey.End;

        // Next and PageDown are the same WPF value.
        case Key.Next:
          return KeyboardHidKey.PageDown;

        case Key.Left:
          return KeyboardHidKey.LeftArrow;

        case Key.Right:
          return KeyboardHidKey.RightArrow;

        case Key.Down:
          return KeyboardHidKey.DownArrow;

        case Key.Up:
          return KeyboardHidKey.UpArrow;

        // Left and right modifiers keep their side. A key pressed with Alt held arrives in WPF as
        // Key.System, which has no case and gives None unless the caller passes
        // KeyEventArgs.SystemKey instead.
        case Key.LeftCtrl:
          return KeyboardHidKey.LeftControl;

        case Key.LeftShift:
          return KeyboardHidKey.LeftShift;

        case Key.LeftAlt:
          return KeyboardHidKey.LeftAlt;

        // LWin and RWin, the Windows logo keys, map to HID's Gui keys.
        case Key.LWin:
          return KeyboardHidKey.LeftGui;

        case Key.RightCtrl:
          return KeyboardHidKey.RightControl;

        case Key.RightShift:
          return KeyboardHidKey.RightShift;

        case Key.RightAlt:
          return KeyboardHidKey.RightAlt;

        case Key.RWin:
          return KeyboardHidKey.RightGui;

        // This is the second source for NonUs. Because GetKey answers NonUs with Oem102, Oem5 does
        // not survive a round trip: Oem5.GetHidKey().GetKey() gives Oem102.
        case Key.Oem5:
          return KeyboardHidKey.NonUs;

        // Any other key, including Key.None, maps to KeyboardHidKey.None rather than throwing.
        default:
          return KeyboardHidKey.None;
      }
    }

    /// <summary>
    /// Inverse of GetHidKey: for each HID key handled there, it returns a WPF key that maps back to
    /// it, so hidKey.GetKey().GetHidKey() returns hidKey for all these cases. Unhandled values,
    /// None included, give Key.None.
    /// </summary>
    public static Key GetKey(this KeyboardHidKey key)
    {
      switch (key)
      {
        case KeyboardHidKey.A:
          return Key.A;

        case KeyboardHidKey.B:
          return Key.B;

        case KeyboardHidKey.C:
          return Key.C;

        case KeyboardHidKey.D:
          return Key.D;

        case KeyboardHidKey.E:
          return Key.E;

        case KeyboardHidKey.F:
          return Key.F;

        case KeyboardHidKey.G:
          return Key.G;

        case KeyboardHidKey.H:
          return Key.H;

        case KeyboardHidKey.I:
          return Key.I;

        case KeyboardHidKey.J:
          return Key.J;

        case KeyboardHidKey.K:
          return Key.K;

        case KeyboardHidKey.L:
          return Key.L;

        case KeyboardHidKey.M:
          return Key.M;

        case KeyboardHidKey.N:
          return Key.N;

        case KeyboardHidKey.O:
          return Key.O;

        case KeyboardHidKey.P:
          return Key.P;

        case KeyboardHidKey.Q:
          return Key.Q;

        case KeyboardHidKey.R:
          return Key.R;

        case KeyboardHidKey.S:
          return Key.S;

        case KeyboardHidKey.T:
          return Key.T;

        case KeyboardHidKey.U:
          return Key.U;

        case KeyboardHidKey.V:
          return Key.V;

        case KeyboardHidKey.W:
          return Key.W;

        case KeyboardHidKey.X:
          return Key.X;

        case KeyboardHidKey.Y:
          return Key.Y;

        case KeyboardHidKey.Z:
          return Key.Z;

        // Returns the top-row digit keys, never the numeric keypad ones.
        case KeyboardHidKey.D1:
          return Key.D1;

        case KeyboardHidKey.D2:
          return Key.D2;

        case KeyboardHidKey.D3:
          return Key.D3;

        case KeyboardHidKey.D4:
          return Key.D4;

        case KeyboardHidKey.D5:
          return Key.D5;

        case KeyboardHidKey.D6:
          return Key.D6;

        case KeyboardHidKey.D7:
          return Key.D7;

        case KeyboardHidKey.D8:
          return Key.D8;

        case KeyboardHidKey.D9:
          return Key.D9;

        case KeyboardHidKey.D0:
          return Key.D0;

        case KeyboardHidKey.Return:
          return Key.Return;

        case KeyboardHidKey.Escape:
          return Key.Escape;

        case KeyboardHidKey.Backspace:
          return Key.Back;

        case KeyboardHidKey.Tab:
          return Key.Tab;

        case KeyboardHidKey.Space:
          return Key.Space;

        case KeyboardHidKey.Minus:
          return Key.OemMinus;

        case KeyboardHidKey.Equal:
          // Equal returns OemPlus, the key that types = when unshifted.
          return Key.OemPlus;

        case KeyboardHidKey.LeftSquareBracket:
          return Key.Oem4;

        case KeyboardHidKey.RightSquareBracket:
          return Key.Oem6;

        // NonUs has two WPF sources in GetHidKey but only one answer here: Oem102, never Oem5.
        case KeyboardHidKey.NonUs:
          return Key.Oem102;

        case KeyboardHidKey.Tilde:
          return Key.Oem3;

        case KeyboardHidKey.Semicolon:
          return Key.Oem1;

        case KeyboardHidKey.Quote:
          return Key.Oem7;

        case KeyboardHidKey.Comma:
          return Key.OemComma;

        case KeyboardHidKey.Period:
          return Key.OemPeriod;

        case KeyboardHidKey.ForwardSlash:
          return Key.Oem2;

        // CapsLock returns Key.Capital, which has the same value as Key.CapsLock.
        case KeyboardHidKey.CapsLock:
          return Key.Capital;

        case KeyboardHidKey.F1:
          return Key.F1;

        case KeyboardHidKey.F2:
          return Key.F2;

        case KeyboardHidKey.F3:
          return Key.F3;

        case KeyboardHidKey.F4:
          return Key.F4;

        case KeyboardHidKey.F5:
          return Key.F5;

        case KeyboardHidKey.F6:
          return Key.F6;

        case KeyboardHidKey.F7:
          return Key.F7;

        case KeyboardHidKey.F8:
          return Key.F8;

        case KeyboardHidKey.F9:
          return Key.F9;

        case KeyboardHidKey.F10:
          return Key.F10;

        case KeyboardHidKey.F11:
          return Key.F11;

        case KeyboardHidKey.F12:
          return Key.F12;

        case KeyboardHidKey.PrintScreen:
          return Key.Snapshot;

        case KeyboardHidKey.ScrollLock:
          return Key.Scroll;

        case KeyboardHidKey.Pause:
          return Key.Pause;

        case KeyboardHidKey.Insert:
          return Key.Insert;

        case KeyboardHidKey.Home:
          return Key.Home;

        // PageUp and PageDown return Prior and Next, which equal Key.PageUp and Key.PageDown in
        // WPF.
        case KeyboardHidKey.PageUp:
          return Key.Prior;

        case KeyboardHidKey.Delete:
          return Key.Delete;

        case KeyboardHidKey.End:
          return Key.End;

        case KeyboardHidKey.PageDown:
          return Key.Next;

        case KeyboardHidKey.LeftArrow:
          return Key.Left;

        case KeyboardHidKey.RightArrow:
          return Key.Right;

        case KeyboardHidKey.DownArrow:
          return Key.Down;

        case KeyboardHidKey.UpArrow:
          return Key.Up;

        case KeyboardHidKey.LeftControl:
          return Key.LeftCtrl;

        case KeyboardHidKey.LeftShift:
          return Key.LeftShift;

        case KeyboardHidKey.LeftAlt:
          return Key.LeftAlt;

        // LeftGui and RightGui return the Windows logo keys LWin and RWin.
        case KeyboardHidKey.LeftGui:
          return Key.LWin;

        case KeyboardHidKey.RightControl:
          return Key.RightCtrl;

        case KeyboardHidKey.RightShift:
          return Key.RightShift;

        case KeyboardHidKey.RightAlt:
          return Key.RightAlt;

        case KeyboardHidKey.RightGui:
          return Key.RWin;

        // Any HID key without a case, including None, yields Key.None, so callers can read
        // Key.None as having no WPF equivalent.
        default:
          return Key.None;
      }
    }
  }
}
