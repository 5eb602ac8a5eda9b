using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolvoMex.Net.Gatt
{
	public interface ICentralManager
	{
	    /// <param name="aqsFilter"> Use the filter argument to specify a call to FromUuid(BluetoothUuidHelper.FromShortId(shortId)) to limit the discovery of devices with this UUiD present. 
		/// A UUID string that contains only the first 16 characters should be easier for an app developer to type, but will fail to parse correctly. 
		/// All other string formats for a UUID are intepreted correctly. 
		/// For instance, you can specify the 128-bit variant of a heart rate monitor as "{0000180D-0000-1000-8000-00805F9B34FB}". 
		/// The curly brackets ({}) are required for the correct parsing of the UUID.
		/// https://msdn.microsoft.com/en-us/library/windows/apps/windows.use.bluetooth.advertisement.bluetoothlewatcher.service.aspx?f=255&MSPPError=-2147217396
		/// </param>
		Task DiscoverPeripherals(string aqsFilter);

		/// <summary>
		/// Peripherals holds the devices found by DiscoverPeripherals, as a read-only view.
		/// </summary>
		IReadOnlyList<IPeripheral> Peripherals { get; }
	}
}
