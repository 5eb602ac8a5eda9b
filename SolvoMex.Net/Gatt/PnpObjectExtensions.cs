/*
 * Reports a PnpObject's connection state by parsing its "System.Devices.Connected" property,
 * returning false when that property is missing or won't parse.
 */
using Windows.Devices.Enumeration.Pnp;

namespace SolvoMex.Net.Gatt {
	public static class PnpObjectExtensions
    {
        public static bool IsConnected(this PnpObject obj) {
            obj.Properties.TryGetValue("System.Devices.Connected", out var val);
			bool isConnected;
			bool.TryParse(val?.ToString(), out isConnected);
			return isConnected;
        }

    }
}
