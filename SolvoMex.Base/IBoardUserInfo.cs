/*
 * Groups a board's position, orientation and sensor assembly, and can be compared for equality
 * with other IBoardUserInfo instances.
 */
using System;
namespace SolvoMex.Base
{
   public interface IBoardUserInfo : IEquatable<IBoardUserInfo>
   {
      BoardPosition Position { get; }
      BoardOrientation Orientation { get; }
      ExternalSensorAssembly SensorAssembly { get; }
   }
}
