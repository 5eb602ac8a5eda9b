/*
 * Read-only view of a board's identity, status, power, firmware and sensor settings;
 * INotifyPropertyChanged lets bindings learn when these values change. Sensor descriptors are
 * looked up by index rather than exposed as a single property.
 */
using System.ComponentModel;

namespace SolvoMex.Base
{
   public interface IBoardInfo : INotifyPropertyChanged
   {
      string Id { get; }
      string Name { get; }
      BoardStatus Status { get; }
      SensorDescriptor SensorDescriptor(int index);
      bool MagnetometerState { get; }
      StreamTimeslots StreamTimeslots { get; }
      int BatteryLevel { get; }
      string FirmwareVersion { get; }
      string SerialNumber { get; }
      float Temperature { get; }
      BoardColor IndicatorColor { get; }
      float BatteryVoltage { get; }
      byte[] UserInfo { get; }
      bool EmulationState { get; }
      EmulationModes EmulationModes { get; }
   }
}
