/*
 * Describes the board's peripheral states and its data streams. BoardStreamType numbers each
 * stream by its slot index in StreamTimeslots, with alias names that share those numbers.
 * StreamTimeslots holds one timeslot byte per slot, and its Get and Set map a stream type onto the
 * field that carries it. Each sample reaches listeners as a BoardStreamEventArgs subclass holding
 * its value, which FingerSetupModel and InputAxisSetupModel pick out by stream type and subclass.
 */
using System;

namespace SolvoMex.Base
{
   /// <summary>
   /// Connection state of a board peripheral. A new peripheral is Unavailable until it is started.
   /// </summary>
   public enum BoardStatus
   {
      /// <summary>
      /// Unavailable has the value 0, so a default-initialized status reads as Unavailable.
      /// </summary>
      Unavailable,
      Paused,
      Disconnected,
      Connected,
      NotInit
   }

   /// <summary>
   /// Streams a board can send. Each value is the index of the stream's slot in the wire order of
   /// StreamTimeslots; the aliases name the same streams as the program's listeners see them.
   /// </summary>
   public enum BoardStreamType : byte
   {
      /// <summary>
      /// Slots 0 to 2 of StreamTimeslots belong to Mouse, Keyboard and Joystick, which no stream
      /// type names, so Get and Set throw for the values 0 to 2.
      /// </summary>
      TaredQuaternion = 3,
      AbsoluteAltitude = 4,
      LinearAcceleration = 5,
      FingerSensorsState = 6,
      RawAccelerationStream = 7,
      RawMagneticFieldStream = 8,
      GyroRateStream = 9,
      TaredAltitude = 10,
      Pressure = 11,
      /// <summary>
      /// 13 lies past the last slot; Get and Set route it to the GyroRate slot, which it shares
      /// with GyroRateStream.
      /// </summary>
      GyroRateShortStream = 13,

      /// <summary>
      /// Each alias has its base member's number, so a switch case on the base member also matches
      /// the alias: Get(BoardStreamType.Sensors) returns SensorsState.
      /// </summary>
      Quaternion = TaredQuaternion,
      Motion = TaredQuaternion,
      FloatSequence = FingerSensorsState,
      Sensors = FingerSensorsState,
      Acceleration = LinearAcceleration,
      Barometer = TaredAltitude,
      Compass = RawMagneticFieldStream
   }

   /// <summary>
   /// Timeslots given to each stream, in wire order.
   /// </summary>
   public struct StreamTimeslots
   {
      /// <summary>
      /// The board's slot budget shared out between the streams.
      /// </summary>
      public const int MaxTimeslots = 30;

      public static StreamTimeslots Zero = new StreamTimeslots();

      public byte Mouse;
      public byte Keyboard;
      public byte Joystick;
      public byte TaredQuaternion;
      public byte AbsoluteAltitude;
      public byte LinearAcceleration;
      public byte SensorsState;
      public byte RawAcceleration;
      public byte CalibratedMagnetism;
      public byte GyroRate;
      public byte TaredAltitude;
      public byte Pressure;
      public byte RawMagnetism;

      /// <summary>
      /// Timeslots of the slot that carries the stream.
      /// </summary>
      public int Get(BoardStreamType streamType)
      {
         // Each case is a distinct number, so the aliases need no cases of their own; numbers
         // without a case, such as 0 or 12, throw ArgumentOutOfRangeException.
         switch (streamType)
         {
            case BoardStreamType.TaredQuaternion: return TaredQuaternion;
            case BoardStreamType.AbsoluteAltitude: return AbsoluteAltitude;
            case BoardStreamType.LinearAcceleration: return LinearAcceleration;
            case BoardStreamType.FingerSensorsState: return SensorsState;
            case BoardStreamType.RawAccelerationStream: return RawAcceleration;
            case BoardStreamType.RawMagneticFieldStream: return CalibratedMagnetism;
            case BoardStreamType.GyroRateStream:
            case BoardStreamType.GyroRateShortStream: return GyroRate;
            case BoardStreamType.TaredAltitude: return TaredAltitude;
            case BoardStreamType.Pressure: return Pressure;
            default: throw new ArgumentOutOfRangeException(nameof(streamType));
         }
      }

      public void Set(int value, BoardStreamType streamType)
      {
         // In the default unchecked context the cast keeps the low eight bits: 300 becomes 44, and
         // -1 becomes 255.
         byte slot = (byte)value;
         switch (streamType)
         {
            case BoardStreamType.TaredQuaternion: TaredQuaternion = slot; break;
            case BoardStreamType.AbsoluteAltitude: AbsoluteAltitude = slot; break;
            case BoardStreamType.LinearAcceleration: LinearAcceleration = slot; break;
            case BoardStreamType.FingerSensorsState: SensorsState = slot; break;
            case BoardStreamType.RawAccelerationStream: RawAcceleration = slot; break;
            case BoardStreamType.RawMagneticFieldStream: CalibratedMagnetism = slot; break;
            case BoardStreamType.GyroRateStream:
            case BoardStreamType.GyroRateShortStream: GyroRate = slot; break;
            case BoardStreamType.TaredAltitude: TaredAltitude = slot; break;
            case BoardStreamType.Pressure: Pressure = slot; break;
            default: throw new ArgumentOutOfRangeException(nameof(streamType));
         }
      }

      public override string ToString()
      {
         return $"(Mouse = {Mouse}, Keyboard = {Keyboard}, Joystick = {Joystick}, TaredQuaternion = {TaredQuaternion}, " +
            $"AbsoluteAltitude = {AbsoluteAltitude}, LinearAcceleration = {LinearAcceleration}, SensorsState = {SensorsState}, " +
            $"RawAcceleration = {RawAcceleration}, CalibratedMagnetism = {CalibratedMagnetism}, GyroRate = {GyroRate}, " +
            $"TaredAltitude = {TaredAltitude}, Pressure = {Pressure}, RawMagnetism = {RawMagnetism})";
      }
   }

   public delegate void BoardStreamEventHandler(object sender, BoardStreamEventArgs e);

   /// <summary>
   /// One streamed sample; the subclasses carry its value.
   /// </summary>
   public class BoardStreamEventArgs : EventArgs
   {
      public BoardStreamType StreamType { get; }

      public BoardStreamEventArgs(BoardStreamType streamType)
      {
         StreamType = streamType;
      }
   }

   public class BoardQuaternionEventArgs : BoardStreamEventArgs
   {
      /// <summary>
      /// InputAxisSetupModel reads this from Motion samples and turns it into degrees of tilt about
      /// the selected axis.
      /// </summary>
      public Quaternionf Value { get; }

      public BoardQuaternionEventArgs(BoardStreamType streamType, Quaternionf value) : base(streamType)
      {
         Value = value;
      }
   }

   public class BoardFloatValueEventArgs : BoardStreamEventArgs
   {
      public float Value { get; }

      public BoardFloatValueEventArgs(BoardStreamType streamType, float value) : base(streamType)
      {
         Value = value;
      }
   }

   public class BoardFloatVectorEventArgs : BoardStreamEventArgs
   {
      public Vector3f Value { get; }

      public BoardFloatVectorEventArgs(BoardStreamType streamType, Vector3f value) : base(streamType)
      {
         Value = value;
      }
   }

   public class BoardFloatSequenceEventArgs : BoardStreamEventArgs
   {
      /// <summary>
      /// Keeps the array it is given, so the sender and every listener share one instance;
      /// FingerSetupModel reads it from Sensors samples, one value per sensor slot up to its
      /// setup's count.
      /// </summary>
      public float[] Value { get; }

      public BoardFloatSequenceEventArgs(BoardStreamType streamType, float[] value) : base(streamType)
      {
         Value = value;
      }
   }
}
