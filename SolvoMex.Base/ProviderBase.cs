/*
 * Declares two serializable enumerations: sensor configuration choices and six axis-aligned vector
 * directions.
 */
using System;

namespace SolvoMex.Base
{
   [Serializable]
   public enum SensorConfiguration
   {
      Fast,
      Balanced,
      Smooth,
      Keyboard,
      Reset
   }

   [Serializable]
   public enum VectorDirection
   {
      Forward,
      Backward,
      Left,
      Right,
      Down,
      Up
   }
}
