/*
 * Adds board control commands and Read/Write pairs for settings to the IBoardInfo view. Every Read
 * and Write method returns void, so callers can only see values through the inherited IBoardInfo
 * members or the StreamReceived event.
 */
namespace SolvoMex.Base
{
   public interface IBoardPeripheral : IBoardInfo
   {
      void Start();

      void Stop();

      void RebootBoard();

      void Tare();

      void ResetFilter();

      void CalibrateGyro();
      void CalibrateBaro();

      void CommitBoard();

      void BootBoardToDFU();

      void ResetBoard();

      /// <summary>
      /// The index selects which descriptor to fetch, matching the index taken by the inherited
      /// SensorDescriptor(int) lookup.
      /// </summary>
      void SensorDescriptorRead(int index);

      void SensorDescriptorWrite(SensorDescriptor value, int index);

      void MagnetometerStateRead();

      void MagnetometerStateWrite(bool value);

      void StreamTimeslotsRead();

      void StreamTimeslotsWrite(StreamTimeslots value);

      void BatteryLevelRead();

      void FirmwareVersionRead();

      void SerialNumberRead();

      void SerialNumberWrite(string value);

      void TemperatureRead();

      void IndicatorColorRead();

      void IndicatorColorWrite(BoardColor value);

      void BatteryVoltageRead();

      void UserInfoRead();

      void UserInfoWrite(byte[] value);

      void EmulationStateRead();

      void EmulationStateWrite(bool value);

      void EmulationModesRead();

      void EmulationModesWrite(EmulationModes value);

      event BoardStreamEventHandler StreamReceived;
   }
}
