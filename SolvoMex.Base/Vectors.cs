/*
 * Small value types for the board's 3D data. Vector3f carries float triples such as accelerations
 * and field directions, with length, normalization, negation and a direction test all built on
 * Dot. Quaternionf carries a rotation's four components and does no arithmetic. The sequential
 * one-byte packing lays Vector3f out as three floats back to back for marshalling.
 */
using System;
using System.Runtime.InteropServices;

namespace SolvoMex.Base
{
   /// <summary>
   /// Three-component vector, marshalled as three floats.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Pack = 1)]
   public struct Vector3f : IEquatable<Vector3f>
   {
      public static Vector3f Zero = new Vector3f(0f, 0f, 0f);

      public float X;
      public float Y;
      public float Z;

      public Vector3f(float x, float y, float z)
      {
         X = x;
         Y = y;
         Z = z;
      }

      public static float Dot(Vector3f a, Vector3f b)
      {
         return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
      }

      /// <summary>
      /// Square root of the vector dotted with itself, so (3, 4, 0) gives 5.
      /// </summary>
      public float Length => (float)Math.Sqrt(Dot(this, this));

      /// <summary>
      /// The vector scaled to length 1; the zero vector stays zero.
      /// </summary>
      public Vector3f Normalized()
      {
         float length = Length;
         // Scales by 1/length, so (3, 4, 0) becomes (0.6, 0.8, 0); the length test keeps a zero
         // vector from dividing by zero.
         return length > 0f ? this * (1f / length) : Zero;
      }

      public Vector3f Negated()
      {
         return this * -1f;
      }

      /// <summary>
      /// True when the two vectors point in opposite directions.
      /// </summary>
      public bool IsOpposite(Vector3f other)
      {
         // A negative dot product means the angle between the vectors exceeds 90 degrees, so (1,
         // 0, 0) and (-1, 1, 0) count. Perpendicular vectors, or a zero vector, give false.
         return Dot(this, other) < 0f;
      }

      public static Vector3f operator *(Vector3f v, float factor)
      {
         return new Vector3f(v.X * factor, v.Y * factor, v.Z * factor);
      }

      public bool Equals(Vector3f other)
      {
         // Compares components exactly, with no tolerance; ==, != and GetHashCode all follow this
         // comparison.
         return X == other.X && Y == other.Y && Z == other.Z;
      }

      public override bool Equals(object obj)
      {
         return obj is Vector3f other && Equals(other);
      }

      public override int GetHashCode()
      {
         return HashCode.Combine(X, Y, Z);
      }

      public static bool operator ==(Vector3f lhs, Vector3f rhs)
      {
         return lhs.Equals(rhs);
      }

      public static bool operator !=(Vector3f lhs, Vector3f rhs)
      {
         return !lhs.Equals(rhs);
      }

      public override string ToString()
      {
         return $"({X}, {Y}, {Z})";
      }
   }

   /// <summary>
   /// Rotation quaternion.
   /// </summary>
   public struct Quaternionf
   {
      public float X;
      public float Y;
      public float Z;
      /// <summary>
      /// Scalar part: BoardPeripheralStub.QuaternionAt puts the cosine of the half angle here.
      /// </summary>
      public float W;

      public Quaternionf(float x, float y, float z, float w)
      {
         X = x;
         Y = y;
         Z = z;
         W = w;
      }

      public override string ToString()
      {
         return $"({X}, {Y}, {Z}, {W})";
      }
   }
}
