/*
 * Holds the board's fixed capacities and a firmware version type that parses
 * "major[.minor[.patch]]" into three numbers, then orders and hashes by them. It also holds the
 * virtual axis tables of the emulated devices, the board exceptions, and small helpers for float
 * comparison, exception tracing and iteration. EnclosureFactory builds each device's axes from its
 * name list, so an axis's Value is its position in that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvoMex.Base
{
   /// <summary>
   /// Fixed capacities of a board.
   /// </summary>
   public static class BoardDescriptor
   {
      /// <summary>
      /// Sizes FingerSetupModel's States array, one entry per sensor slot.
      /// </summary>
      public const int SensorsCount = 10;
      public const int InputAxisLinksCount = 6;
      public const int BarometerTriggersCount = 6;
      public const int AccelTriggersCount = 2;
      /// <summary>
      /// Oldest firmware major version the program works with.
      /// </summary>
      public const int MinimumFirmwareVersion = 2;
   }

   /// <summary>
   /// A firmware version "major[.minor[.patch]]", ordered by its numbers.
   /// </summary>
   public class FirmwareDescriptor : IComparable<FirmwareDescriptor>, IComparable, IEquatable<FirmwareDescriptor>
   {
      private readonly int[] numbers;

      public FirmwareDescriptor(string version)
      {
         // Trimmed first, so surrounding spaces are allowed; more than three dot-separated parts
         // is rejected before any number is parsed.
         var parts = version.Trim().Split('.');
         if (parts.Length > 3)
         {
            throw new FormatException("Invalid firmware version '" + version + "'");
         }
         // Parts not given stay zero: "3" gives 3, 0, 0 and "3.2" gives 3, 2, 0; an empty part, as
         // in "2..1", makes int.Parse throw.
         numbers = new int[3];
         for (int i = 0; i < parts.Length; i++)
         {
            numbers[i] = int.Parse(parts[i]);
         }
      }

      public int Major => numbers[0];

      /// <summary>
      /// Compares major, then minor, then patch, and stops at the first difference; the comparison
      /// is numeric, so "2.10" sorts after "2.9" because 10 exceeds 9.
      /// </summary>
      public int CompareTo(FirmwareDescriptor other)
      {
         for (int i = 0; i < numbers.Length; i++)
         {
            int result = numbers[i].CompareTo(other.numbers[i]);
            if (result != 0)
            {
               return result;
            }
         }
         return 0;
      }

      public int CompareTo(string version)
      {
         return CompareTo(new FirmwareDescriptor(version));
      }

      public int CompareTo(object obj)
      {
         // A string is parsed first; any other type is cast, so an object that is neither a string
         // nor a FirmwareDescriptor throws InvalidCastException.
         return obj is string version ? CompareTo(version) : CompareTo((FirmwareDescriptor)obj);
      }

      public bool Equals(FirmwareDescriptor other)
      {
         return other != null && numbers.SequenceEqual(other.numbers);
      }

      public override bool Equals(object obj)
      {
         return Equals(obj as FirmwareDescriptor);
      }

      public override int GetHashCode()
      {
         // Hashes the same three numbers that Equals compares, so equal versions such as "2" and
         // "2.0.0" hash alike, as the HashSet in BoardItemModel needs.
         return HashCode.Combine(numbers[0], numbers[1], numbers[2]);
      }

      public override string ToString()
      {
         // Always prints all three numbers: "2" comes back as "2.0.0".
         return string.Join(".", numbers);
      }
   }

   /// <summary>
   /// A virtual axis of an emulated device; Value is its link index.
   /// </summary>
   public class Enclosure
   {
      public string Name { get; }
      public byte Value { get; }

      public Enclosure(string name, byte value)
      {
         Name = name;
         Value = value;
      }

      public override string ToString()
      {
         return Name;
      }
   }

   /// <summary>
   /// The virtual axes of the emulated mouse, joystick and gamepad.
   /// </summary>
   public static class EnclosureFactory
   {
      private class EnclosureProvider : IEnclosureProvider
      {
         public string Name { get; }
         public IEnumerable<Enclosure> Enclosures { get; }

         public EnclosureProvider(string name, params string[] axes)
         {
            Name = name;
            // Each axis takes its list position as Value: the mouse Wheel is 2 and the joystick
            // Throttle is 9.
            Enclosures = axes.Select((axis, index) => new Enclosure(axis, (byte)index)).ToArray();
         }

         public override string ToString()
         {
            return Name;
         }
      }

      /// <summary>
      /// The mouse lists six axes; the joystick and the gamepad list ten each.
      /// </summary>
      public static IEnclosureProvider MouseAxes { get; } =
         new EnclosureProvider("Mouse", "X", "Y", "Wheel", "Horizontal wheel", "Unused 1", "Unused 2");

      public static IEnclosureProvider JoystickAxes { get; } =
         new EnclosureProvider("Joystick", "X", "Y", "Z", "Rotation X", "Rotation Y", "Rotation Z", "Slider", "Dial", "Wheel", "Throttle");

      public static IEnclosureProvider GamepadAxes { get; } =
         new EnclosureProvider("Gamepad", "Left stick X", "Left stick Y", "Right stick X", "Right stick Y", "Left trigger", "Right trigger",
            "D-pad X", "D-pad Y", "Left wheel", "Right wheel");
   }

   public class BoardException : Exception
   {
      public BoardException(string message) : base(message)
      {
      }

      public BoardException(string message, Exception inner) : base(message, inner)
      {
      }
   }

   /// <summary>
   /// The board's firmware is not one the program works with.
   /// </summary>
   public class FirmwareException : BoardException
   {
      public FirmwareException(string message) : base(message)
      {
      }
   }

   public static class Arithmetic
   {
      public const int NotFoundIndex = -1;

      public static bool IsEqual(double a, double b, double tolerance)
      {
         // The bound is inclusive: IsEqual(2.0, 2.5, 0.5) is true because the difference equals
         // the tolerance.
         return Math.Abs(a - b) <= tolerance;
      }
   }

   public static class ExceptionExtensions
   {
      /// <summary>
      /// Message, type and stack trace of the exception and its inner exceptions.
      /// </summary>
      public static string TraceMessage(this Exception exception)
      {
         string result = "";
         // Walks from the outer exception inward, one entry per level; a null exception gives an
         // empty string, since an extension method may be called on null.
         for (var e = exception; e != null; e = e.InnerException)
         {
            result += $"{e.GetType().FullName}: {e.Message}{Environment.NewLine}{e.StackTrace}{Environment.NewLine}";
         }
         return result;
      }
   }

   public static class EnumerableExtensions
   {
      public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
      {
         // Runs the action on each item at once, in enumeration order.
         foreach (var item in source)
         {
            action(item);
         }
      }
   }
}
