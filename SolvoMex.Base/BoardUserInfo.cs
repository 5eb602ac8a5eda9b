using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvoMex.Base
{
   /// <summary>
   /// Where a board is worn.
   /// </summary>
   public enum BoardPosition
   {
      LeftSensor,
      LeftGlove,
      RightSensor,
      RightGlove
   }

   /// <summary>
   /// How the board's plate lies.
   /// </summary>
   public enum BoardOrientation
   {
      Horizontal,
      Vertical
   }

   public static class BoardPositionExtensions
   {
      /// <summary>
      /// The user info a board at this position starts with: its ten slots hold the finger sensors
      /// in order, whatever the position (every position runs the same board).
      /// </summary>
      public static IBoardUserInfo PreferredUserInfo(this BoardPosition position)
      {
         var indexesToTags = new Dictionary<int, int>();
         for (int i = 0; i < ExternalSensorAssembly.PossibleSensors.Count; i++)
         {
            indexesToTags[i] = ExternalSensorAssembly.PossibleSensors[i].Tag;
         }
         return new BoardUserInfo(position, BoardOrientation.Horizontal, new ExternalSensorAssembly(indexesToTags));
      }
   }

   /// <summary>
   /// A sensor that can be plugged into one of the board's slots.
   /// </summary>
   public class ExternalSensor
   {
      public string Name { get; }
      public int Tag { get; }
      /// <summary>
      /// True when the sensor's value falls as the finger bends or presses.
      /// </summary>
      public bool IsValueInverted { get; }

      public ExternalSensor(string name, int tag, bool isValueInverted)
      {
         Name = name;
         Tag = tag;
         IsValueInverted = isValueInverted;
      }

      public override string ToString()
      {
         return Name;
      }
   }

   /// <summary>
   /// How a finger sensor is calibrated: by bending the finger or by pressing on the sensor.
   /// </summary>
   public enum FingerCalibrationType
   {
      Bending,
      Pressure
   }

   /// <summary>
   /// A bending or pressure sensor on one finger.
   /// </summary>
   public class FingerSensor : ExternalSensor
   {
      public FingerCalibrationType CalibrationType { get; }

      public FingerSensor(string name, int tag, FingerCalibrationType calibrationType)
         : base(name, tag, calibrationType == FingerCalibrationType.Pressure)
      {
         CalibrationType = calibrationType;
      }

      public FingerCalibrationType ToCalibrationType()
      {
         return CalibrationType;
      }

      public FingerSensor ToCalibrationSensor()
      {
         return this;
      }
   }

   /// <summary>
   /// Which sensor (by tag) sits in which of the board's slots (0..9).
   /// </summary>
   public class ExternalSensorAssembly : IEquatable<ExternalSensorAssembly>
   {
      /// <summary>
      /// The sensors that fit a slot, each with its own tag.
      /// </summary>
      public static IReadOnlyList<ExternalSensor> PossibleSensors { get; } = new ExternalSensor[]
      {
         new FingerSensor("Thumb bend", 1, FingerCalibrationType.Bending),
         new FingerSensor("Index bend", 2, FingerCalibrationType.Bending),
         new FingerSensor("Middle bend", 3, FingerCalibrationType.Bending),
         new FingerSensor("Ring bend", 4, FingerCalibrationType.Bending),
         new FingerSensor("Little bend", 5, FingerCalibrationType.Bending),
         new FingerSensor("Thumb press", 6, FingerCalibrationType.Pressure),
         new FingerSensor("Index press", 7, FingerCalibrationType.Pressure),
         new FingerSensor("Middle press", 8, FingerCalibrationType.Pressure),
         new FingerSensor("Ring press", 9, FingerCalibrationType.Pressure),
         new FingerSensor("Little press", 10, FingerCalibrationType.Pressure)
      };

      private readonly SortedDictionary<int, int> indexesToTags;

      public ExternalSensorAssembly(IDictionary<int, int> indexesToTags)
      {
         this.indexesToTags = new SortedDictionary<int, int>(indexesToTags);
      }

      public IEnumerable<int> Indexes => indexesToTags.Keys.ToArray();

      /// <summary>
      /// The tag in the slot, or Arithmetic.NotFoundIndex for an empty slot.
      /// </summary>
      public int FindTag(int index)
      {
         return indexesToTags.TryGetValue(index, out int tag) ? tag : Arithmetic.NotFoundIndex;
      }

      /// <summary>
      /// The sensor in the slot, or null for an empty slot.
      /// </summary>
      public ExternalSensor TryFindSensor(int index)
      {
         int tag = FindTag(index);
         return PossibleSensors.FirstOrDefault(x => x.Tag == tag);
      }

      /// <summary>
      /// The slot that holds the sensor, or Arithmetic.NotFoundIndex.
      /// </summary>
      public int FindIndex(ExternalSensor sensor)
      {
         foreach (var pair in indexesToTags)
         {
            if (sensor != null && pair.Value == sensor.Tag)
            {
               return pair.Key;
            }
         }
         return Arithmetic.NotFoundIndex;
      }

      public void RemoveIndex(int index)
      {
         indexesToTags.Remove(index);
      }

      public void Pair(int index, int tag)
      {
         indexesToTags[index] = tag;
      }

      /// <summary>
      /// The sensors of the filled slots, in slot order.
      /// </summary>
      public IEnumerable<ExternalSensor> Sensors => Indexes.Select(TryFindSensor).Where(x => x != null).ToArray();

      public bool Equals(ExternalSensorAssembly other)
      {
         return other != null && indexesToTags.SequenceEqual(other.indexesToTags);
      }

      public override bool Equals(object obj)
      {
         return Equals(obj as ExternalSensorAssembly);
      }

      public override int GetHashCode()
      {
         return indexesToTags.Aggregate(0, (hash, pair) => hash ^ HashCode.Combine(pair.Key, pair.Value));
      }
   }

   /// <summary>
   /// Placement of a board: position, plate orientation and the sensors in its slots.
   /// </summary>
   public class BoardUserInfo : IBoardUserInfo
   {
      public BoardPosition Position { get; }
      public BoardOrientation Orientation { get; set; }
      public ExternalSensorAssembly SensorAssembly { get; }

      public BoardUserInfo(BoardPosition position, BoardOrientation orientation, ExternalSensorAssembly sensorAssembly)
      {
         Position = position;
         Orientation = orientation;
         SensorAssembly = sensorAssembly;
      }

      /// <summary>
      /// A deep copy, so that editing it leaves the original alone.
      /// </summary>
      public BoardUserInfo(IBoardUserInfo other)
         : this(other.Position, other.Orientation,
            new ExternalSensorAssembly(other.SensorAssembly.Indexes.ToDictionary(x => x, other.SensorAssembly.FindTag)))
      {
      }

      public bool Equals(IBoardUserInfo other)
      {
         return other != null && Position == other.Position && Orientation == other.Orientation &&
            SensorAssembly.Equals(other.SensorAssembly);
      }

      public override bool Equals(object obj)
      {
         return Equals(obj as IBoardUserInfo);
      }

      public override int GetHashCode()
      {
         return HashCode.Combine(Position, Orientation, SensorAssembly);
      }
   }

   /// <summary>
   /// Encodes user info into the board's 64-byte user info register: a marker byte, the position,
   /// the orientation, one sensor tag per slot (0 for an empty slot) and zero padding.
   /// </summary>
   public class BoardUserInfoCoder
   {
      public const int Size = 64;
      private const byte Marker = 0xB1;
      private const int SlotsOffset = 3;

      public byte[] Encode(IBoardUserInfo value)
      {
         var bytes = new byte[Size];
         bytes[0] = Marker;
         bytes[1] = (byte)value.Position;
         bytes[2] = (byte)value.Orientation;
         foreach (int index in value.SensorAssembly.Indexes)
         {
            if (index >= 0 && index < BoardDescriptor.SensorsCount)
            {
               bytes[SlotsOffset + index] = (byte)value.SensorAssembly.FindTag(index);
            }
         }
         return bytes;
      }

      /// <summary>
      /// Decodes a valid block; anything else gives the position's preferred user info.
      /// </summary>
      public IBoardUserInfo DecodeOrDefault(byte[] bytes, BoardPosition position)
      {
         if (bytes == null || bytes.Length != Size || bytes[0] != Marker ||
            !Enum.IsDefined(typeof(BoardPosition), (int)bytes[1]) ||
            !Enum.IsDefined(typeof(BoardOrientation), (int)bytes[2]))
         {
            return position.PreferredUserInfo();
         }

         var indexesToTags = new Dictionary<int, int>();
         for (int i = 0; i < BoardDescriptor.SensorsCount; i++)
         {
            if (bytes[SlotsOffset + i] != 0)
            {
               indexesToTags[i] = bytes[SlotsOffset + i];
            }
         }
         return new BoardUserInfo((BoardPosition)bytes[1], (BoardOrientation)bytes[2], new ExternalSensorAssembly(indexesToTags));
      }
   }
}
