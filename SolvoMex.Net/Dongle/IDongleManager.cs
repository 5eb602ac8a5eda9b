/*
 * Lists discovered dongle peripherals and bootloaders, each kind found by its own asynchronous
 * discovery call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolvoMex.Net.Dongle
{
	public interface IDongleManager
	{
		IEnumerable<IDonglePeripheral> Peripherals { get; }

		IEnumerable<IDongleBootloader> Bootloaders { get; }

		Task DiscoverPeripheralsAsync();
		
		Task DiscoverBootloadersAsync();
	
	}
}
