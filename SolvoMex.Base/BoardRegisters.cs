/*
 * Defines the board's register records and the value types the setup is built from. The register
 * structs use sequential layout with Pack = 1, so their fields lie in declared order without
 * padding, and their bools are marshalled as single bytes. Most types compare by value over their
 * fields and hash over those same fields. SensorDescriptor carries a sensor's range and filter
 * presets. KeyTrigger carries a value range and six keys, which it can convert to and from a
 * twelve-byte little-endian form.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolvoMex.Base
{
   /// <summary>
   /// How a real axis drives a virtual one.
   /// </summary>
   public enum AxisMode : byte
   {
      /// <summary>
      /// Backed by a byte so it takes one byte in the packed registers; Quaternion, value 0, is
      /// what a zeroed register reads as.
      /// </summary>
      Quaternion,
      Euler,
      Twist
   }

   /// <summary>
   /// Link from a real motion axis to a virtual axis, as stored in a board register.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 1)]
   public struct BoardMotionLink : IEquatable<BoardMotionLink>
   {
      /// <summary>
      /// I1 marshals the bool as one byte; without it the marshaller uses a four-byte Win32 BOOL
      /// and every later field would shift.
      /// </summary>
      [MarshalAs(UnmanagedType.I1)]
      public bool IsEnabled;
      public Vector3f RealAxis;
      public byte VirtualAxis;
      public float Factor;
      public AxisMode AxisMode;

      public bool Equals(BoardMotionLink other)
      {
         // All five fields take part, so two links that differ only in Factor are unequal.
         return IsEnabled == other.IsEnabled && RealAxis == other.RealAxis && VirtualAxis == other.VirtualAxis &&
            Factor == other.Factor && AxisMode == other.AxisMode;
      }

      public override bool Equals(object obj)
      {
         return obj is BoardMotionLink other && Equals(other);
      }

      public override int GetHashCode()
      {
         return HashCode.Combine(IsEnabled, RealAxis, VirtualAxis, Factor, AxisMode);
      }

      public static bool operator ==(BoardMotionLink lhs, BoardMotionLink rhs)
      {
         return lhs.Equals(rhs);
      }

      public static bool operator !=(BoardMotionLink lhs, BoardMotionLink rhs)
      {
         return !lhs.Equals(rhs);
      }

      public override string ToString()
      {
         return $"(IsEnabled = {IsEnabled}, RealAxis = {RealAxis}, VirtualAxis = {VirtualAxis}, Factor = {Factor}, AxisMode = {AxisMode})";
      }
   }

   /// <summary>
   /// Input axis register.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 1)]
   public struct BoardInputAxisInfo
   {
      [MarshalAs(UnmanagedType.I1)]
      public bool IsEnabled;
      public AxisMode Mode;
      public Vector3f RealAxis;
   }

   /// <summary>
   /// Acceleration (boost) axis register.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 1)]
   public struct BoardBoostAxisInfo
   {
      [MarshalAs(UnmanagedType.I1)]
      public bool IsEnabled;
      public Vector3f RealAxis;
   }

   /// <summary>
   /// Calibration and filtering of one finger sensor, as stored in a board register. A sensor is
   /// calibrated when its range is usable (MinValue below MaxValue).
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 1)]
   public struct SensorDescriptor : IEquatable<SensorDescriptor>
   {
      public float MinValue;
      public float MaxValue;
      public float HysteresisValue;
      public float ConfidenceTime;
      public float FilterFactor;
      public byte Tag;

      /// <summary>
      /// A range with MinValue equal to MaxValue, as Reset leaves it at 0 and 0, is not calibrated.
      /// FingerSetupModel divides by MaxValue - MinValue only when this holds, so the divisor is
      /// always positive there.
      /// </summary>
      public bool IsCalibrated => MinValue < MaxValue;

      /// <summary>
      /// Applies the preset's filtering and leaves the range uncalibrated.
      /// </summary>
      public void Reset(SensorConfiguration configuration)
      {
         // Zeroing both bounds makes IsCalibrated false, which is why
         // FingerSetupModel.ApplyCalibration calls Reset before writing the detector's range; Tag
         // is left as it was.
         MinValue = 0f;
         MaxValue = 0f;
         switch (configuration)
         {
            case SensorConfiguration.Fast:
               HysteresisValue = 0.02f; ConfidenceTime = 0.01f; FilterFactor = 0.9f;
               break;
            case SensorConfiguration.Smooth:
               HysteresisValue = 0.08f; ConfidenceTime = 0.1f; FilterFactor = 0.3f;
               break;
            case SensorConfiguration.Keyboard:
               HysteresisValue = 0.1f; ConfidenceTime = 0.05f; FilterFactor = 0.5f;
               break;
            // Any configuration other than Fast, Smooth and Keyboard gets these values.
            default:
               HysteresisValue = 0.05f; ConfidenceTime = 0.05f; FilterFactor = 0.6f;
               break;
         }
      }

      public static SensorDescriptor Predefined(SensorConfiguration configuration)
      {
         // Starts from an all-zero descriptor, so Tag is 0 in addition to the preset's values.
         var descriptor = new SensorDescriptor();
         descriptor.Reset(configuration);
         return descriptor;
      }

      public bool Equals(SensorDescriptor other)
      {
         return MinValue == other.MinValue && MaxValue == other.MaxValue && HysteresisValue == other.HysteresisValue &&
            ConfidenceTime == other.ConfidenceTime && FilterFactor == other.FilterFactor && Tag == other.Tag;
      }

      public override bool Equals(object obj)
      {
         return obj is SensorDescriptor other && Equals(other);
      }

      public override int GetHashCode()
      {
         return HashCode.Combine(MinValue, MaxValue, HysteresisValue, ConfidenceTime, FilterFactor, Tag);
      }

      public static bool operator ==(SensorDescriptor lhs, SensorDescriptor rhs)
      {
         return lhs.Equals(rhs);
      }

      public static bool operator !=(SensorDescriptor lhs, SensorDescriptor rhs)
      {
         return !lhs.Equals(rhs);
      }

      public override string ToString()
      {
         return $"(Min = {MinValue}, Max = {MaxValue}, Hysteresis = {HysteresisValue}, Confidence = {ConfidenceTime}, Filter = {FilterFactor}, Tag = {Tag})";
      }
   }

   /// <summary>
   /// Keys sent when a value enters a range. RepeatDelay (seconds) is kept by the program, not
   /// written to the board, and so left out of equality.
   /// </summary>
   public struct KeyTrigger : IEquatable<KeyTrigger>
   {
      public const int KeysCount = 6;
      /// <summary>
      /// Open-ended bounds: clamped to 0..1 they give 0 and 1.
      /// </summary>
      public const float InfMinValue = float.MinValue;
      public const float InfMaxValue = float.MaxValue;

      /// <summary>
      /// Holds six zero keys; a default KeyTrigger reads the same through Keys, but keeps a null
      /// array.
      /// </summary>
      public static KeyTrigger Empty = new KeyTrigger() { Keys = new short[KeysCount] };

      public bool IsEnabled;
      public KeyTarget Target;
      public byte Limit;
      public float MinValue;
      public float MaxValue;
      public double RepeatDelay;

      private short[] keys;

      /// <summary>
      /// The six keys; a trigger without keys reads as six zeros.
      /// </summary>
      public short[] Keys
      {
         // A trigger with no array hands out a fresh zero array on each read, so writing into it
         // changes nothing; assign a whole array instead.
         get => keys ?? new short[KeysCount];
         set => keys = value;
      }

      /// <summary>
      /// The six keys as twelve little-endian bytes.
      /// </summary>
      public byte[] KeysBytes
      {
         get
         {
            // Always twelve bytes, low byte first: key 258 gives 2, 1, and key -1 gives 255, 255.
            // Keys past the sixth are ignored, and missing keys leave zeros.
            var bytes = new byte[KeysCount * 2];
            var source = Keys;
            for (int i = 0; i < KeysCount && i < source.Length; i++)
            {
               bytes[2 * i] = (byte)source[i];
               bytes[2 * i + 1] = (byte)(source[i] >> 8);
            }
            return bytes;
         }
         set
         {
            var result = new short[KeysCount];
            // Reads whole pairs only, so a five-byte value fills two keys and drops the last byte;
            // keys not reached stay zero. Bytes 255, 255 give 65535, which the short cast turns
            // into -1, so a round trip restores negative keys.
            for (int i = 0; i < KeysCount && 2 * i + 1 < value.Length; i++)
            {
               result[i] = (short)(value[2 * i] | (value[2 * i + 1] << 8));
            }
            keys = result;
         }
      }

      public bool Equals(KeyTrigger other)
      {
         // Keys compares through the getter, so a trigger whose array was never set equals one
         // with six zero keys.
         return IsEnabled == other.IsEnabled && Target == other.Target && Limit == other.Limit &&
            MinValue == other.MinValue && MaxValue == other.MaxValue &&
            Keys.SequenceEqual(other.Keys);
      }

      public override bool Equals(object obj)
      {
         return obj is KeyTrigger other && Equals(other);
      }

      public override int GetHashCode()
      {
         // Hashes only the first key; equal triggers have equal keys, so equal triggers still hash
         // alike.
         return HashCode.Combine(IsEnabled, Target, Limit, MinValue, MaxValue, Keys[0]);
      }

      public static bool operator ==(KeyTrigger lhs, KeyTrigger rhs)
      {
         return lhs.Equals(rhs);
      }

      public static bool operator !=(KeyTrigger lhs, KeyTrigger rhs)
      {
         return !lhs.Equals(rhs);
      }

      public override string ToString()
      {
         return $"(IsEnabled = {IsEnabled}, Target = {Target}, Limit = {Limit}, Min = {MinValue}, Max = {MaxValue}, Keys = {string.Join(";", Keys)})";
      }
   }

   public struct BoardColor
   {
      public byte Red;
      public byte Green;
      public byte Blue;

      public override string ToString()
      {
         return $"({Red}, {Green}, {Blue})";
      }
   }

   /// <summary>
   /// Which emulations the board runs.
   /// </summary>
   public struct EmulationModes : IEquatable<EmulationModes>
   {
      public bool Mouse;
      public bool Joystick;
      public bool Fingers;
      public bool InputAxis;
      public bool Acceleration;
      public bool Barometer;

      public bool Equals(EmulationModes other)
      {
         // Compares all six flags, the same ones GetHashCode combines.
         return Mouse == other.Mouse && Joystick == other.Joystick && Fingers == other.Fingers &&
            InputAxis == other.InputAxis && Acceleration == other.Acceleration && Barometer == other.Barometer;
      }

      public override bool Equals(object obj)
      {
         return obj is EmulationModes other && Equals(other);
      }

      public override int GetHashCode()
      {
         return HashCode.Combine(Mouse, Joystick, Fingers, InputAxis, Acceleration, Barometer);
      }

      public override string ToString()
      {
         return $"(Mouse = {Mouse}, Joystick = {Joystick}, Fingers = {Fingers}, InputAxis = {InputAxis}, Acceleration = {Acceleration}, Barometer = {Barometer})";
      }
   }
}
