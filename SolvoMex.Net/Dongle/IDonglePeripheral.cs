/*
 * Controls a dongle peripheral; the Read methods return void, so the FirmwareVersion and
 * DeviceName properties hold values, alongside writes and reboots.
 */
using System.ComponentModel;

namespace SolvoMex.Net.Dongle
{
	public interface IDonglePeripheral : IDongle, INotifyPropertyChanged
	{

		string FirmwareVersion { get; }
		
		void ReadFirmwareVersion();


		string DeviceName { get; }
		
		void ReadDeviceName();

		void WriteDeviceName(string value);
		


		void WriteSerialNumber(string value);
		
		void RebootToBootloader();
		
		void Reboot();

	}
}
